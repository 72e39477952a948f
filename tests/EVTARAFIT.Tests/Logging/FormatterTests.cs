/*
 * Exercises FITBinaryFormatter and the complementing stream and writer behind the logging formats.
 * Whole log files are written and read back so events can be compared field by field. Damaged
 * bytes and short or foreign headers then show which records survive and when reading fails. The
 * 7-bit integer helpers are checked for round trips and for one exact byte sequence. The last test
 * writes through a complementing writer twice to show that a second pass restores the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARA.FIT.Logging;
using log4net.Core;
using log4net.Util;
using Xunit;

namespace EVTARAFIT.Tests.Logging
{
    public class FormatterTests
    {
        /// <summary>
        /// The logger name is "Fit." plus the message, so each event's name differs and can be
        /// compared after reading.
        /// </summary>
        private static LoggingEvent NewEvent(string message, Level level, Exception error = null)
        {
            return new LoggingEvent(typeof(FormatterTests), null, "Fit." + message, level, message, error);
        }

        [Fact]
        public void FITBinaryFormatter_WriteLogFileReadLogFile_SeveralEvents_And7BitLengthHelpers()
        {
            // The Finest level and the two custom properties check that both a non-standard level
            // and typed property values survive.
            LoggingEvent first = NewEvent("alpha", Level.Finest);
            first.Properties["ElapsedTime"] = TimeSpan.FromSeconds(1.5);
            first.Properties["IsFirstLoggingEvent"] = true;
            // The second message is much longer than the others, and the third event carries an
            // exception.
            LoggingEvent[] written = { first, NewEvent("beta " + new string('b', 300), Level.Info), NewEvent("gamma", Level.Fatal, new TimeoutException("late")) };
            MemoryStream file = new MemoryStream();

            new FITBinaryFormatter().WriteLogFile(file, written);
            file.Position = 0;
            IList<LoggingEvent> read;
            Assert.True(new FITBinaryFormatter().ReadLogFile(file, out read));

            Assert.Equal(written.Select(e => e.RenderedMessage), read.Select(e => e.RenderedMessage));
            Assert.Equal(written.Select(e => e.Level), read.Select(e => e.Level));
            Assert.Equal(written.Select(e => e.LoggerName), read.Select(e => e.LoggerName));
            Assert.Equal(written.Select(e => e.TimeStamp), read.Select(e => e.TimeStamp));
            Assert.Equal(TimeSpan.FromSeconds(1.5), read[0].Properties["ElapsedTime"]);
            Assert.Equal(true, read[0].Properties["IsFirstLoggingEvent"]);
            // A property that was never set stays absent after reading rather than coming back as
            // false.
            Assert.Null(read[1].Properties["IsFirstLoggingEvent"]);
            Assert.Contains("late", read[2].GetExceptionString());
            Assert.Equal(written.Select(e => e.LocationInformation.FullInfo), read.Select(e => e.LocationInformation.FullInfo));

            // Covers the last single-byte value (127), the first two-byte value (128), the largest
            // int and a negative value.
            foreach (int value in new[] { 0, 127, 128, 300, int.MaxValue, -1 })
            {
                MemoryStream s = new MemoryStream();
                FITBinaryFormatter.Write7BitEncodedInt(value, s);
                s.Position = 0;
                Assert.Equal(value, FITBinaryFormatter.Read7BitEncodedInt(s));
            }
            MemoryStream three = new MemoryStream();
            FITBinaryFormatter.Write7BitEncodedInt(300, three);
            // 300 is binary 1_0010_1100. Its low seven bits, 0x2C, get the continuation bit and
            // become 0xAC; the rest, 300 >> 7 = 2, is the final byte 0x02.
            Assert.Equal(new byte[] { 0xAC, 0x02 }, three.ToArray());
        }

        [Fact]
        public void FITBinaryFormatter_DamagedRecordSkipped_BadHeadersRejected()
        {
            MemoryStream file = new MemoryStream();
            new FITBinaryFormatter().WriteLogFile(file, new[] { NewEvent("one", Level.Info), NewEvent("two", Level.Info), NewEvent("three", Level.Info) });
            byte[] bytes = file.ToArray();
            // Complement of the footer "1VEL" of the second record.
            byte[] footer = FITBinaryFormatter.LoggingEventFooterBytes.Select(b => (byte)~b).ToArray();
            // Scans every 4-byte window for the complemented footer and takes the second match,
            // which is the one closing the second record.
            int second = Enumerable.Range(0, bytes.Length - 3).Where(i => bytes.Skip(i).Take(4).SequenceEqual(footer)).ElementAt(1);
            // Flipping one byte breaks that footer, so the reader must drop the second record and
            // resume at the third.
            bytes[second] ^= 0xFF;

            IList<LoggingEvent> read;
            Assert.True(new FITBinaryFormatter().ReadLogFile(new MemoryStream(bytes), out read));
            Assert.Equal(new[] { "one", "three" }, read.Select(e => e.RenderedMessage));

            // A file cut short inside the length of its last record keeps the records before it.
            file = new MemoryStream();
            new FITBinaryFormatter().WriteLogFile(file, new[] { NewEvent("one", Level.Info), NewEvent(new string('x', 200), Level.Info) });
            bytes = file.ToArray();
            byte[] header = FITBinaryFormatter.LoggingEventHeaderBytes.Select(b => (byte)~b).ToArray();
            // Last finds the header of the final record. Keeping last + 5 bytes leaves that header
            // plus one byte after it.
            int last = Enumerable.Range(0, bytes.Length - 3).Last(i => bytes.Skip(i).Take(4).SequenceEqual(header));
            // Reading still succeeds and returns only the complete first record.
            Assert.True(new FITBinaryFormatter().ReadLogFile(new MemoryStream(bytes, 0, last + 5), out read));
            Assert.Equal(new[] { "one" }, read.Select(e => e.RenderedMessage));

            // Not a log file, and a reserved block larger than what follows.
            Assert.False(new FITBinaryFormatter().ReadLogFile(new MemoryStream(new byte[] { 1, 2, 3, 4, 0 }), out read));
            MemoryStream tooLong = new MemoryStream();
            FITBinaryFormatter.WriteFileHeader(tooLong, new byte[] { 9, 9, 9 });
            // Dropping the final byte leaves the declared 3-byte reserved block one byte short, so
            // the header is rejected.
            tooLong.SetLength(tooLong.Length - 1);
            tooLong.Position = 0;
            Assert.False(FITBinaryFormatter.ReadFileHeader(tooLong));
            MemoryStream reserved = new MemoryStream();
            FITBinaryFormatter.WriteFileHeader(reserved, new byte[] { 9, 8, 7 });
            reserved.Position = 0;
            byte[] block;
            // The out overload returns the reserved block exactly as it was written.
            Assert.True(FITBinaryFormatter.ReadFileHeader(reserved, out block));
            Assert.Equal(new byte[] { 9, 8, 7 }, block);
        }

        [Fact]
        public void BitwiseComplementStream_AndComplementedTextWriter_ReadBackThroughSecondComplement()
        {
            byte[] data = { 0x00, 0x0F, 0xA5, 0xFF, 0x41 };
            MemoryStream inner = new MemoryStream();
            // Only the five bytes from offset 2 are written, and each arrives complemented.
            new BitwiseComplementStream(inner).Write(new byte[] { 7, 7 }.Concat(data).ToArray(), 2, data.Length);
            Assert.Equal(data.Select(b => (byte)~b), inner.ToArray());
            inner.Position = 0;
            byte[] back = new byte[data.Length + 1];
            // Reading through a second complementing stream into offset 1 restores the original
            // bytes and returns the count read.
            Assert.Equal(data.Length, new BitwiseComplementStream(inner).Read(back, 1, data.Length));
            Assert.Equal(data, back.Skip(1));

            // The writer used by the JDSUQTW format: every character but line ends is complemented.
            Type writerType = typeof(BitwiseComplementStream).Assembly.GetType("EVTARA.FIT.Logging.EVTARAQuietTextWriter");
            Func<TextWriter, CountingQuietTextWriter> newWriter = w =>
                (CountingQuietTextWriter)Activator.CreateInstance(writerType, w, new OnlyOnceErrorHandler());
            StringWriter once = new StringWriter();
            CountingQuietTextWriter writer = newWriter(once);
            writer.Write("Hello\r\n");
            writer.Write('Z');
            // Only the given range of a character array is written, and complemented once.
            char[] parts = "ab".ToCharArray();
            writer.Write(parts, 0, 1);
            writer.Write(parts, 1, 1);
            // The caller's array is left as it was, so writing it again gives the same text.
            writer.Write(parts);
            writer.WriteLine("ü€");
            string text = once.ToString();
            // "Hello" fills positions 0 to 4, so the line end at positions 5 and 6 passes through
            // unchanged.
            Assert.Equal('\r', text[5]);
            Assert.Equal('\n', text[6]);
            Assert.DoesNotContain("Hello", text);

            StringWriter twice = new StringWriter();
            // Writing the complemented text through a new writer complements it back. The result
            // is the plain sequence of all the writes, with WriteLine's newline last.
            newWriter(twice).Write(text);
            Assert.Equal("Hello\r\nZababü€" + Environment.NewLine, twice.ToString());
        }
    }
}
