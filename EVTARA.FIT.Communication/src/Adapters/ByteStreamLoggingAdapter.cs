using System;

using EVTARA.FIT.Communication;
using System.Text;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides logging functionality for communication, e.g. Tx/Rx of messages through
    /// the inner stream object.</summary>
    public class ByteStreamLoggingAdapter : StreamAdapter<byte[], byte[]>
    {

        /// <summary>
        /// Obtained once, by name, in the constructor.
        /// </summary>
        private ILogger Logger;

        /// <summary>Initializes a new instance of ByteStreamLoggingAdapter.</summary>
        /// <param name="innerStream">The stream to wrap and supply logging functionality for.</param>
        /// <param name="loggerName">The logger name to connect to the given innerStream.</param>
        public ByteStreamLoggingAdapter(IMessageStream<byte[]> innerStream, string loggerName)
        {
            // Defaults below: logging on, no length limit, UTF8 text rather than hex.
            this.AdaptProtected(innerStream);
            this.Logger = LoggingService.GetLogger(loggerName);
            this.MaxArrayLength = int.MaxValue;
            this.IsEnabled = true;
        }

        /// <summary>Responds to messages arriving from the inner stream.</summary>
        protected override void OnInnerMessageReceived(byte[] msg)
        {
            // Logging happens before handlers run, so the Rx line appears ahead of anything the
            // handlers themselves log.
            Log(true, msg);
            RaiseOuterMessageReceived(msg);
        }

        /// <summary>Logs output and sends it to our inner stream.</summary>
        public override void Send(byte[] msg)
        {
            // Tx is logged even when there is no inner stream and the message is therefore not
            // sent.
            Log(false, msg);
            if (InnerStream != null)
            {
                InnerStream.Send(msg);
            }
        }

        /// <summary>Determines whether or not logging is enabled. Set to true by default.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Turns hex formatting on. Default value is false.</summary>
        /// <remarks>When not formatting as hex, text is formatted based on UTF8 encoding.</remarks>
        public bool FormatAsHex { get; set; }

        /// <summary>Determines maximum length of text we'll emit for byte array Tx/Rx. We still transmit the entire message, but won't log anything
        /// bigger than this. Default value is int.MaxValue.</summary>
        public int MaxArrayLength { get; set; }

        /// <summary>If max byte array length is exceeded, determines whether (true) or not (false; default) we'll emit only the truncated
        /// array rather than the entire datagram.</summary>
        public bool TruncateOverlengthArrays { get; set; }

        /// <summary>Ignores arrays whose first byte is outside the range [10,125]. It's nice for ASCII operations (false; default).</summary>
        public bool FilterNonASCIIArrays { get; set; }

        /// <summary>Set characters that will be trimmed out of the output data for logging purposes.</summary>
        public char[] TrimChars { get; set; }

        /// <summary>Sets the string to prepend in front of logged entries. If this is null (default), then the inner stream's
        /// ConnectionString is appended to all messages.</summary>
        public string LoggedMessagePrefix { get; set; }

        /// <summary>Optional function to allow additional filtering control. If this is non-null, it is called to determine if specific
        /// messages should be shown/hidden; if it returns true (recommended for acceptance), then it undergoes other validation
        /// checking. The default value is null.</summary>
        public Func<byte[], bool> FilterFunction { get; set; }

        /// <summary>Performs various logging duties.</summary>
        /// <param name="isRead">True if we're logging received bytes, otherwise we're logging Tx.</param>
        private void Log(bool isRead, byte[] bytes)
        {
            // logging off?
            if (!this.IsEnabled || !Logger.IsTraceEnabled) { return; }

            // filtered?
            if (FilterFunction != null && !FilterFunction(bytes)) { return; }

            // Empty arrays and arrays over the limit are skipped unless truncation applies. An
            // empty array is never truncated, so it is never logged. This also guarantees bytes[0]
            // exists for the ASCII check.
            if (bytes.Length == 0 || bytes.Length > MaxArrayLength)
            {
                if (TruncateOverlengthArrays && bytes.Length > MaxArrayLength)
                {
                    // Example: with MaxArrayLength 16, a 100-byte message is logged as its first
                    // 16 bytes; the full message is still passed on.
                    byte[] truncated = new byte[MaxArrayLength];
                    Array.Copy(bytes, truncated, MaxArrayLength);
                    bytes = truncated;
                }
                else
                {
                    return;
                }
            }

            // Only the first byte is tested; any later byte outside the range does not suppress
            // logging.
            if (FilterNonASCIIArrays)
            {
                // having ASCIIs filtered means we should bail out if there's an obvious disparity
                // skip all portions that are less than ASCII letter a-z cooresponds with
                if (bytes[0] < 10 || bytes[0] > 125)
                {
                    return;
                }
            }

            string str = null;
            if (FormatAsHex)
            {
                str = FormatByteArray(bytes);
            }
            else
            {
                // Bytes that are not valid UTF8 decode to replacement characters; nothing is
                // thrown.
                str = Encoding.UTF8.GetString(bytes);
            }
            if (TrimChars != null && TrimChars.Length > 0)
            {
                // Applied after formatting, so in hex mode it trims characters from the hex text,
                // not from the raw bytes.
                str = str.Trim(TrimChars);
            }

            string prefix = null;
            if (LoggedMessagePrefix != null)
            {
                prefix = LoggedMessagePrefix;
            }
            else
            {
                // Without a configured prefix the inner stream's ConnectionString is used; with no
                // inner stream it is empty.
                prefix = string.Format("{0}: ", ConnectionString);
            }

            // Both tags pad to the same width ("Read:  " and "Write: "), so payloads line up in
            // the log.
            Logger.Trace(string.Format("{0}{1}{2}", prefix, isRead ? "Read:  " : "Write: ", str));
        }

        /// <summary>Takes the given array and formats it as a string encoded with the hex representation of the bytes it represents.</summary>
        private static string FormatByteArray(byte[] bytes)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // Example: bytes 0x0A 0xFF become "0A FF".
                sb.AppendFormat("{0:X2} ", bytes[i]);
            }
            return sb.ToString().TrimEnd();
        }
    }
}
