/*
 * Extends log4net's rolling file appender so each log file is written as plain text, through a
 * separate quiet writer, or in one of two binary layouts, and reads such files back.
 * ActivateOptions expands folder variables and fix flags before the base class opens the file.
 * Each time OpenFile creates a new file, it writes that format's header and queues ManageBackups
 * on the thread pool to gzip older backups and delete those over the count and size limits. Append
 * serializes binary events through a bitwise complement wrapper over the locked file stream. The
 * static OpenLogFile, SaveLogFile and SerializeToString use the same layouts and share one static
 * set of effective fix flags with every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Extend the <code>RollingFileAppender</code> implementation to support additional functionality.
    /// Backup files are managed when a new file is opened: stale backups are compressed and old
    /// backups are deleted by count and by total size.
    /// 
    /// Also includes support for alternate character sets (Including Unicode) and EVTARA specific file formats.
    /// To use this appender add the following line to your <code>log4net.config</code>:
    /// 
    /// XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetCallingAssembly())
    /// 
    /// Also each assembly should set an assembly flag in it's AssemblyInfo.cs file, to utilize per assembly
    /// enabling and setting of log levels:
    /// 
    /// 
    /// [assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config", Watch = true)]
    /// </summary>
    public class EVTARARollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// Path of the file most recently passed to OpenFile.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Folder after variable expansion in ActivateOptions; ManageBackups scans this folder for
        /// backups.
        /// </summary>
        private string _expandedFolderPath;
        /// <summary>
        /// Created on the first binary append and then reused, with its source swapped to the
        /// stream the locking model hands out for each event.
        /// </summary>
        private BitwiseComplementStream _bitComplStream;
        private GZipStream _gzipStream;
        /// <summary>
        /// Serializes both the Binary header dictionary and each Binary event.
        /// </summary>
        private BinaryFormatter _serializer;
        /// <summary>
        /// Header written at the start of every new Binary file.
        /// </summary>
        private IDictionary<string, object> _serialFormatProperties;
        /// <summary>
        /// _MyFix is the default set and _effectiveFix starts equal to it; FixFlagsString may
        /// replace _effectiveFix, and because both are static, one appender's setting applies to
        /// every instance and to the static helpers.
        /// </summary>
        private static FixFlags _MyFix;
        private static FixFlags _effectiveFix;
        /// <summary>
        /// Cleared after the first Append of any format, so the _ECK marker precedes only this
        /// instance's first Binary event.
        /// </summary>
        private bool _isFirstLoggingEvent = true;
        private FITBinaryFormatter _fitBinaryFormatter;
        /// <summary>
        /// Byte limit on the combined size of backups; 0 means no limit.
        /// </summary>
        private long _maxBackupTotalSize;

        /// <summary>
        /// Runs once per AppDomain: sets the default fix flags and hooks assembly resolution, and
        /// nothing here unhooks the handler.
        /// </summary>
        static EVTARARollingFileAppender()
        {
            _MyFix = FixFlags.Message | FixFlags.ThreadName | FixFlags.LocationInfo | FixFlags.Exception | FixFlags.Properties;
            _effectiveFix = _MyFix;
            AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Answers a failed assembly load by substring match on the requested name, returning this
        /// assembly or log4net's; returning null leaves the request to other handlers or to the
        /// normal failure.
        /// </summary>
        private static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("Logging.iOS") ||
                args.Name.Contains("Logging.Droid")
                )
            {
                return typeof(EVTARARollingFileAppender).Assembly;
            }

            if (args.Name.Contains("log4net.monotouch") ||
                args.Name.Contains("log4net.Android")
                )
            {
                return typeof(LoggingEvent).Assembly;
            }

            return null;
        }

        /// <summary>
        /// Builds the Binary header once per instance; its dictionary uses the StringComparer class
        /// declared below.
        /// </summary>
        public EVTARARollingFileAppender()
        {
            _serializer = new BinaryFormatter();
            _serialFormatProperties = new Dictionary<string, object>(new StringComparer());
            _serialFormatProperties["Version"] = new Version("1.0");
            _serialFormatProperties["BinaryFormat"] = "Bitwise Complement";
            _fitBinaryFormatter = new FITBinaryFormatter();
        }

        /// <summary>
        /// Only the JDSUQTW format replaces the base quiet writer; the binary paths in Append cast
        /// QuietWriter to CountingQuietTextWriter, which the base writer provides.
        /// </summary>
        protected override void SetQWForFiles(TextWriter writer)
        {
            if (Format == StreamFormat.JDSUQTW)
            {
                QuietWriter = new EVTARAQuietTextWriter(writer, ErrorHandler);
            }
            else
            {
                base.SetQWForFiles(writer);
            }
        }

        public string FileFolder { get; set; }
        public string FileName { get; set; }

        [Obsolete("Use Format property instead.")]
        public bool UseJDSUQTW { get; set; }
        public StreamFormat Format { get; set; }
        public string FileHeader { get; set; }
        public int MaxBackupCount { get; set; }
        /// <summary>
        /// Accepts log4net size strings: "10MB" becomes 10 * 1048576 = 10485760 bytes, and a value
        /// that cannot be parsed falls back to 50MB. The getter returns the byte count as an
        /// invariant-culture string.
        /// </summary>
        public string MaxBackupTotalSize
        {
            get
            {
                return _maxBackupTotalSize.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                _maxBackupTotalSize = OptionConverter.ToFileSize(value, 50 * 1048576); //Default to 50MB
            }
        }

        /// <summary>
        /// Flag names separated by '|', parsed in ActivateOptions.
        /// </summary>
        public string FixFlagsString { get; set; }

        public override void ActivateOptions()
        {
            // Expansion runs in two passes: first a single %Environment.SpecialFolder.Name% token,
            // then every remaining %NAME% as an environment variable.
            string folder = FileFolder;

            //First check for special folder variables (%Environment.SpecialFolder...%)

            Regex specialFolderRegex = new Regex(@"%Environment\.SpecialFolder\..+?%");
            // With zero matches, or with two or more, the special folder pass is skipped entirely.
            MatchCollection specialFoldermatches = specialFolderRegex.Matches(folder);

            // We only expect one match and if we don't get one the string was not in the pattern
            if (specialFoldermatches.Count == 1)
            {
                // For example %Environment.SpecialFolder.LocalApplicationData% yields
                // LocalApplicationData, and Enum.Parse turns it into the enum value whose folder
                // path replaces the token. An unknown name throws and is reported to the error
                // handler, and the token then goes through the environment-variable pass.
                string matchValue = specialFoldermatches[0].Value.Trim('%').Replace("Environment.SpecialFolder.", "");
                try
                {
                    string specialFolderPath =
                        Environment.GetFolderPath(
                            (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), matchValue));
                    folder = folder.Replace(specialFoldermatches[0].Value, specialFolderPath);

                    _expandedFolderPath = folder; //Save the expanded folder path for latter use
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error(ex.Message, ex);
                }
            }

            // The pattern is non-greedy, so %A%\%B% gives two matches. An unset variable yields
            // null, and Replace with null removes the token from the path.
            Regex regex = new Regex(@"%.+?%");
            MatchCollection matches = regex.Matches(folder);

            foreach (Match match in matches)
            {
                string variableValue = match.Value.Trim('%');

                folder = folder.Replace(match.Value, Environment.GetEnvironmentVariable(variableValue));

                _expandedFolderPath = folder; //Save the expanded folder path for latter use
            }

            _expandedFolderPath = folder;

            // File must be set before base.ActivateOptions so the base opens the expanded path.
            File = Path.Combine(folder, FileName);

            //Get the Fix Flags value
            if (FixFlagsString != null)
            {
                // For example "Message | Exception" splits into two names that are trimmed and
                // parsed. Names that don't parse are skipped, and if none parse, the previous
                // effective flags stay.
                string[] fixFlagsArray = FixFlagsString.Split(new[] { '|' });
                List<FixFlags> fixFlags = new List<FixFlags>();
                foreach (string flag in fixFlagsArray)
                {
                    FixFlags fix;
                    if (Enum.TryParse<FixFlags>(flag.Trim(), out fix))
                    {
                        fixFlags.Add(fix);
                    }
                }
                if (fixFlags.Count > 0)
                {
                    // ORs the parsed flags together; the result replaces the static set for all
                    // instances.
                    FixFlags effectiveFlags = FixFlags.None;
                    foreach (FixFlags flag in fixFlags)
                    {
                        effectiveFlags = effectiveFlags | flag;
                    }
                    _effectiveFix = effectiveFlags;
                }
            }

            // Runs last so the base sees the expanded File; opening it goes through OpenFile
            // below.
            base.ActivateOptions();
        }

        /// <summary>
        /// Binary and FITBinary skip the layout and write serialized events themselves, under the
        /// appender's lock and the locking model's lock, while other formats go through the base.
        /// Each binary path first lets the base roll the file if needed, which may open a new file
        /// and write its header.
        /// </summary>
        protected override void Append(LoggingEvent loggingEvent)
        {
            if (Format == StreamFormat.Binary)
            {
                AdjustFileBeforeAppend();

                lock (this)
                {
                    // The locking model may hand out a different stream on each acquisition, so
                    // the wrapper's source is replaced for every event rather than fixed when the
                    // wrapper is created.
                    Stream stream = LockingModel.AcquireLock();

                    if (_bitComplStream == null)
                    {
                        _bitComplStream = new BitwiseComplementStream(stream);
                    }
                    else
                    {
                        _bitComplStream.SourceStream = stream;
                    }

                    if (_isFirstLoggingEvent)
                    {
                        // The marker is UTF-16 text, 8 bytes for its 4 characters, written through
                        // the complement wrapper; SeekToNextPlaceMark scans for the same 8 bytes
                        // when a read recovers from a bad event.
                        byte[] bytes = Encoding.Unicode.GetBytes("_ECK");
                        _bitComplStream.Write(bytes, 0, bytes.Length);
                    }

                    // Setting Fix before serializing decides which volatile event data is captured
                    // in the file.
                    loggingEvent.Fix = _effectiveFix;

                    // After serializing, the counting writer's Count is set from the wrapper's
                    // reported position minus one, never below 0, so the base class's size-based
                    // rolling sees bytes written outside the text writer.
                    _serializer.Serialize(_bitComplStream, loggingEvent);
                    ((CountingQuietTextWriter)QuietWriter).Count = Math.Max(0, _bitComplStream.Position - 1);
                    LockingModel.ReleaseLock();
                }
            }
            else if (Format == StreamFormat.FITBinary)
            {
                AdjustFileBeforeAppend();

                lock (this)
                {
                    Stream stream = LockingModel.AcquireLock();

                    if (_bitComplStream == null)
                    {
                        _bitComplStream = new BitwiseComplementStream(stream);
                    }
                    else
                    {
                        _bitComplStream.SourceStream = stream;
                    }

                    loggingEvent.Fix = _effectiveFix;
                    // Unlike the Binary path, no marker is written, and the stream is flushed
                    // after each event when ImmediateFlush is set.
                    _fitBinaryFormatter.Serialize(loggingEvent, _bitComplStream);
                    ((CountingQuietTextWriter)QuietWriter).Count = Math.Max(0, _bitComplStream.Position - 1);

                    if (ImmediateFlush)
                    {
                        stream.Flush();
                    }
                    LockingModel.ReleaseLock();
                }
            }
            else
            {
                base.Append(loggingEvent);
            }

            // Set after every append, whatever the format.
            _isFirstLoggingEvent = false;
        }

        /// <summary>
        /// Only Binary skips the layout header; FITBinary and the text formats still call the base.
        /// </summary>
        protected override void WriteHeader()
        {
            if (Format != StreamFormat.Binary)
            {
                base.WriteHeader();
            }
        }

        /// <summary>
        /// The footer follows the same rule as WriteHeader.
        /// </summary>
        protected override void WriteFooter()
        {
            if (Format != StreamFormat.Binary)
            {
                base.WriteFooter();
            }
        }

        /// <summary>
        /// isNewFile is checked before the base opens the file, because opening creates it. Only a
        /// newly created file gets a format header and triggers backup management; reopening an
        /// existing file in append mode adds neither.
        /// </summary>
        protected override void OpenFile(string fileName, bool append)
        {
            _filePath = fileName;
            bool isNewFile = !System.IO.File.Exists(_filePath);

            if (Format == StreamFormat.Binary)
            {
                // Binary files give the base writer UTF-16 little-endian with no byte order mark,
                // so no preamble bytes precede the header dictionary.
                Encoding = new UnicodeEncoding(false, false);
                base.OpenFile(fileName, append);

                if (isNewFile)
                {
                    lock (this)
                    {
                        Stream stream = LockingModel.AcquireLock();
                        // The header dictionary goes to the raw stream, not the complement
                        // wrapper, which matches how OpenLogFile reads it before switching to the
                        // wrapper.
                        _serializer.Serialize(stream, _serialFormatProperties);
                        LockingModel.ReleaseLock();
                    }

                    //Start up a thread to handle managing the backup logs (deleting old and compressing stale)
                    ThreadPool.QueueUserWorkItem(ManageBackups);
                }
            }
            else if (Format == StreamFormat.FITBinary)
            {
                base.OpenFile(fileName, append);

                if (isNewFile)
                {
                    lock (this)
                    {
                        // FITBinaryFormatter writes its own file header, which OpenLogFile detects
                        // with ReadFileHeader.
                        FITBinaryFormatter.WriteFileHeader(this.LockingModel.AcquireLock());
                        this.LockingModel.ReleaseLock();
                    }

                    //Start up a thread to handle managing the backup logs (deleting old and compressing stale)
                    ThreadPool.QueueUserWorkItem(ManageBackups);
                }
            }
            else
            {
                base.OpenFile(fileName, append);

                if (isNewFile)
                {
                    // The text header is written once per new file, straight to the writer.
                    if (!String.IsNullOrEmpty(FileHeader))
                        Writer.WriteLine(FileHeader);
                    
                    //Start up a thread to handle managing the backup logs (deleting old and compressing stale)
                    ThreadPool.QueueUserWorkItem(ManageBackups);
                }
            }
        }

        /// <summary>
        /// Returning false lets the appender be configured without a layout, which the binary
        /// formats don't use.
        /// </summary>
        protected override bool RequiresLayout
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, and any exception is logged through log4net's internal log
        /// instead of escaping to the pool. Backups are the files in the expanded folder whose
        /// names match FileName followed by a dot, which excludes the active file itself.
        /// </summary>
        private void ManageBackups(object unusedParam)
        {
            try
            {
                Regex nextBackupRegex = new Regex("^" + FileName + @"\..*"); //With rolling file name will be ^File\..*

                List<FileInfo> allBackups = new List<FileInfo>();
                DirectoryInfo info = new DirectoryInfo(_expandedFolderPath);

                if (!info.Exists)
                {
                    return;
                }

                // Sorted newest first by last write time, so a backup's list index is also its age
                // rank.
                foreach (var file in info.GetFiles().OrderByDescending(f => f.LastWriteTime))
                {
                    if (nextBackupRegex.IsMatch(file.Name))
                    {
                        allBackups.Add(file);
                    }
                }

                //Start with newest backup files. First check for possible compression.
                foreach (var file in allBackups)
                {
                    // Each backup without the GZIP tag is compressed; Refresh reloads the FileInfo
                    // so the size totals below use the compressed length.
                    if (TryCompressFile(file.FullName))
                        file.Refresh(); //Refresh after compression (file size has changed)
                }
                
                long totalSizeOfAllBackups = 0; //recorded to prevent log from getting too big

                //Since start with newest, index 0 is newest backup, 1 is next most recent, etc.
                for (int index = 0; index < allBackups.Count; index++)
                {
                    FileInfo file = allBackups[index];
                    // Example: with MaxBackupCount 3, indexes 3 and up are deleted. With a 50MB
                    // limit and three 20MB backups, the total reaches 60MB at index 2, so that
                    // file and every older one are deleted, because deleted files stay counted in
                    // the total.
                    totalSizeOfAllBackups += file.Length;

                    //If exceeds MaxBackupCount (and != 0,meaning no limit), or if _maxBackupTotalSize (not 0,meaning no limit): delete
                    if ((index >= MaxBackupCount && MaxBackupCount > 0) ||
                            (totalSizeOfAllBackups > _maxBackupTotalSize && _maxBackupTotalSize > 0))
                    {
                        TryDeleteFile(file.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogLog.Error(typeof(EVTARARollingFileAppender), ex.Message, ex);
            }
        }

        /// <summary>
        /// Failures only produce a warning, so one locked backup doesn't stop the rest of the loop.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception ex)
            {
                //Just log as warning. No behavior change once logging since file still exists. 
                LogLog.Warn(typeof(EVTARARollingFileAppender), ex.Message);
            }
        }

        /// <summary>
        /// Attempts to compress the file at the given filepath to a gzip file. Returns
        /// whether or not compression was attempted (false if the file was already compressed).
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>Returns true if it had to compress, false if didn't have to compress</returns>
        private bool TryCompressFile(string filePath)
        {
            try
            {
                // File.Open without a share argument takes the file exclusively, so the open
                // throws while another handle holds the file, and the exception is logged as a
                // warning.
                using (FileStream file = System.IO.File.Open(
                    filePath,
                    FileMode.Open,
                    FileAccess.ReadWrite))
                {
                    byte[] header = new byte[4];
                    file.Read(header, 0, 4);

                    // The first four bytes decide: the ASCII tag GZIP marks a file this method has
                    // already compressed.
                    string headerTag = Encoding.ASCII.GetString(header);
                    if (headerTag == "GZIP")
                    {
                        return false;
                    }

                    // Rewinds so the whole original, including the four bytes just read, goes into
                    // the compressed copy.
                    file.Position = 0;
                    
                    using (FileStream compressedFile =
                       System.IO.File.Create(filePath + ".gzip"))
                    {
                        // The compressed file is the plain four-byte GZIP tag followed by gzip
                        // data; OpenStream checks for this tag before decompressing.
                        header = Encoding.ASCII.GetBytes("GZIP");
                        compressedFile.Write(header, 0, 4);
                        using (GZipStream stream = new GZipStream(compressedFile,
                            CompressionMode.Compress))
                        {
                            CopyStream(file, stream, 4096);
                        }
                    }
                }

                // Delete then Move puts the .gzip copy under the original name; both run after the
                // using blocks have closed the streams.
                System.IO.File.Delete(filePath);
                System.IO.File.Move(filePath + ".gzip", filePath);
            }
            catch (Exception ex)
            {
                LogLog.Warn(typeof(EVTARARollingFileAppender), ex.Message); //Log as warning. File just wont be compressed
            }
            return true;
        }

        /// <summary>
        /// Copies in bufferSize chunks until Read returns 0; neither stream is rewound or closed.
        /// </summary>
        private static void CopyStream(Stream source, Stream destination, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int numRead;
            while ((numRead = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, numRead);
            }
        }

        /// <summary>
        /// Overload that discards the metadata.
        /// </summary>
        public static bool OpenLogFile(string filePath, out IList<LoggingEvent> logEvents)
        {
            IDictionary<string, object> discard;
            return OpenLogFile(filePath, out logEvents, out discard);
        }

        /// <summary>
        /// Returns false when the file is missing or any exception escapes, and logEvents may then
        /// be null. For non-FIT files, success needs a header that names a known encoding.
        /// </summary>
        public static bool OpenLogFile(string filePath, out IList<LoggingEvent> logEvents, out IDictionary<string, object> metadata)
        {
            bool success = false;
            logEvents = null;
            metadata = null;

            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    using(Stream stream = OpenStream(filePath))
                        {
                        // The FIT check reads from the start, so the position is reset before
                        // either reader begins.
                        bool isFitBinaryFile = FITBinaryFormatter.ReadFileHeader(stream);

                        stream.Position = 0;

                        if (!isFitBinaryFile)
                        {
                            // The binder limits which types the header and the events may
                            // deserialize into; a rejected type throws SerializationException.
                            BinaryFormatter serializer = new BinaryFormatter { Binder = new LogFileBinder() };
                            List<object> logEventsList = new List<object>();
                            // A header that isn't a string-keyed dictionary gives null, so no read
                            // stream is built, success stays false and metadata is null.
                            IDictionary<string, object> headerObject = serializer.Deserialize(stream) as IDictionary<string, object>;
                            metadata = headerObject;

                            Stream readStream = null;
                            if (headerObject != null)
                            {
                                // BinaryFormat "Bitwise Complement" takes precedence over a
                                // Compression key; with neither, no events are read.
                                if (headerObject.ContainsKey("BinaryFormat") && (string)headerObject["BinaryFormat"] == "Bitwise Complement")
                                {
                                    readStream = new BitwiseComplementStream(stream);
                                }
                                else if (headerObject.ContainsKey("Compression"))
                                {
                                    readStream = new GZipStream(stream, CompressionMode.Decompress);
                                }
                            }

                            if (readStream != null)
                            {
                                // Position in the underlying stream just after the last event that
                                // deserialized, used as the restart point for recovery.
                                long lastEventStart = stream.Position;
                                // The decompressor reads ahead of the events it gives, so a compressed
                                // stream is read until an event fails at its end.
                                while (readStream is GZipStream || stream.Position < stream.Length)
                                {
                                    try
                                    {
                                        logEventsList.Add(serializer.Deserialize(readStream));
                                        lastEventStart = stream.Position;
                                    }
                                    catch (Exception ex) //On serialization failure
                                    {
                                        Console.WriteLine(ex.Message);
                                        bool foundNextPlaceMark = false;
                                        if (!(readStream is GZipStream)) //Gzip can't seek to next place mark
                                        {
                                            // Rewinds to the end of the last good event and scans
                                            // forward one byte at a time for the _ECK marker;
                                            // reading resumes right after it.
                                            readStream.Position = lastEventStart;
                                            foundNextPlaceMark = SeekToNextPlaceMark(readStream);
                                        }

                                        if (!foundNextPlaceMark) //If there are no more place marks break
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Also reached after a break, so a partly unreadable file still
                                // succeeds with the events gathered so far.
                                success = true;
                            }

                            // Any deserialized objects that aren't LoggingEvent are dropped here.
                            logEvents = new List<LoggingEvent>(logEventsList.OfType<LoggingEvent>());
                        }
                        else
                        {
                            FITBinaryFormatter fitBinaryFormatter = new FITBinaryFormatter();
                            // FIT files are parsed entirely by FITBinaryFormatter, which sets both
                            // logEvents and the result.
                            success = fitBinaryFormatter.ReadLogFile(stream, out logEvents);
                        }
                    }
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// For a GZipStream, the end is judged on the compressed base stream, so true means all
        /// compressed input was consumed, not that every decompressed event was read.
        /// </summary>
        private static bool IsAtEndOfStream(Stream stream)
        {
            if (stream is GZipStream)
            {
                stream = ((GZipStream)stream).BaseStream;
            }

            return stream.Position >= stream.Length;
        }

        /// <summary>
        /// Tests an 8-byte window at each offset, read through the given stream, so the bytes are
        /// matched in the same stream form Append wrote them through. Example: from position p with
        /// 20 bytes left, offsets p to p+12 are tried. On a match, the position is just past the
        /// marker; otherwise it is left at p+13 and false is returned.
        /// </summary>
        private static bool SeekToNextPlaceMark(Stream stream)
        {
            long currentPos = stream.Position;
            bool keepSeeking = true;
            bool foundNextLogEntry = false;

            byte[] endExceptionBytes = new byte[8];

            while (currentPos + 7 < stream.Length && keepSeeking)
            {
                stream.Read(endExceptionBytes, 0, 8);
                string eckChars = Encoding.Unicode.GetString(endExceptionBytes);

                if (eckChars == "_ECK")
                {
                    foundNextLogEntry = true;
                    keepSeeking = false;
                }
                else
                {
                    currentPos++;

                    //Seek one value at a time
                    stream.Position = currentPos;
                }
            }

            return foundNextLogEntry;
        }

        /// <summary>
        /// Attempts to open the log file either as a compressed file or uncompressed.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static Stream OpenStream(string filePath)
        {
            // FileShare.ReadWrite lets this open a file that an appender still has open for
            // writing.
            FileStream stream = System.IO.File.Open(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);

            byte[] header = new byte[4];
            stream.Read(header, 0, 4);

            string headerTag = Encoding.ASCII.GetString(header);
            if (headerTag == "GZIP")
            {
                // A tagged file is decompressed whole into memory, starting after the four tag
                // bytes already read; disposing the GZipStream also closes the FileStream beneath
                // it.
                GZipStream decompStream = new GZipStream(stream, CompressionMode.Decompress);
                MemoryStream memStream = new MemoryStream();
                CopyStream(decompStream, memStream, 4096);
                decompStream.Dispose();
                //memStream will be disposed after the memory has been read. 
                memStream.Position = 0; //Reset position to start
                //Return Memory stream as the result, for simplicity puts whole file into memory
                return memStream;
            }

            //Reset position to 0, open as bitwise complement directly from stream
            stream.Position = 0;
            // The caller owns and disposes whichever stream is returned.
            return stream;
        }

        public static string SerializeToString(LoggingEvent logEvent)
        {
            // Uses the shared effective flags, so the captured data matches what the appender
            // writes.
            LoggingEventData data = logEvent.GetLoggingEventData(_effectiveFix);
            List<string> fields = new List<string>();

            fields.Add(data.Domain);
            fields.Add(data.ExceptionString);
            fields.Add(data.Identity);
            fields.Add(data.Level.Value.ToString("X"));
            fields.Add(data.LocationInfo?.ClassName);
            fields.Add(data.LocationInfo?.FileName);
            fields.Add(data.LocationInfo?.LineNumber);
            fields.Add(data.LocationInfo?.MethodName);
            fields.Add(data.LoggerName);
            fields.Add(data.Message);
            fields.Add(data.ThreadName);
            fields.Add(data.TimeStamp.Ticks.ToString("X"));
            fields.Add(data.UserName);

            //Serialize properties
            BinaryFormatter serializer = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, data.Properties ?? new PropertiesDictionary());
            string serializedProperties = Encoding.Unicode.GetString(stream.ToArray());

            fields.Add(serializedProperties);

            return String.Join("\uECEC", fields.ToArray());
        }

        /// <summary>
        /// Writes the layout the Binary appender produces, a plain header dictionary followed by
        /// complemented events, but without the _ECK marker. Caller metadata is copied over the
        /// defaults, so it can replace Version or BinaryFormat. File.Create overwrites any existing
        /// file.
        /// </summary>
        public static void SaveLogFile(IEnumerable<LoggingEvent> logEvents, string filePath, IDictionary<string, object> metadata = null)
        {
            BinaryFormatter serializer = new BinaryFormatter();

            Dictionary<string, object> newMetadata = new Dictionary<string, object>(new StringComparer());
            newMetadata["Version"] = new Version("1.0");
            newMetadata["BinaryFormat"] = "Bitwise Complement";

            if (metadata != null)
            {
                foreach (KeyValuePair<string, object> pair in metadata)
                {
                    newMetadata[pair.Key] = pair.Value;
                }
            }

            using (FileStream fileStream = System.IO.File.Create(filePath))
            {
                
                serializer.Serialize(fileStream, newMetadata);

                using(BitwiseComplementStream bitComplStream = new BitwiseComplementStream(fileStream))
                {
                    foreach (LoggingEvent logEvent in logEvents)
                    {
                        // Each event's Fix is set to the shared flags before it is written.
                        logEvent.Fix = _effectiveFix;
                        serializer.Serialize(bitComplStream, logEvent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets a log file bring in only the types that log files hold: log4net's and this assembly's,
    /// and the header's dictionary and version.
    /// </summary>
    class LogFileBinder : SerializationBinder
    {
        /// <summary>
        /// Names that don't resolve fall through to the throw as well, since type is then null.
        /// Generic types from log4net or this assembly are refused unless they appear in the
        /// explicit list.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && (type == typeof(Dictionary<string, object>) || type == typeof(KeyValuePair<string, object>) ||
                type == EqualityComparer<string>.Default.GetType() || type == typeof(Version) ||
                (!type.IsGenericType && (type.Assembly == typeof(LoggingEvent).Assembly || type.Assembly == typeof(LogFileBinder).Assembly))))
            {
                return type;
            }
            throw new SerializationException("A log file holds no " + typeName);
        }
    }

    /// <summary>
    /// Inside this namespace, the name refers to this class, not System.StringComparer. It compares
    /// with ==, which is ordinal and case-sensitive, and hashes null as 0. Being Serializable lets
    /// it be written along with the header dictionaries.
    /// </summary>
    [Serializable()]
    class StringComparer : EqualityComparer<string>
    {
        public override bool Equals(string x, string y)
        {
            return x == y;
        }

        public override int GetHashCode(string obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
