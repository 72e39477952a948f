using System;
using System.Text;

using EVTARA.FIT.Communication.Adapters;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides conversion between strings and byte arrays for sending and receiving data.</summary>
    public class StringStream : ConverterAdapter<string, byte[]>
    {
        /// <summary>
        /// Per-instance settings read on every conversion, so changes apply to the next message.
        /// </summary>
        private Encoding _encoding = Encoding.UTF8;
        private char[] _lineBreakChars = new char[] { '\r', '\n' };

        /// <summary>Initializes a new instance of StringStream.</summary>
        /// <param name="inner">The inner stream to wrap.</param>
        public StringStream(IMessageStream<byte[]> inner)
            : base(inner)
        { }

        /// <summary>Gets/sets the encoding that will be used to convert strings to byte arrays (e.g. tx) and vice
        /// versa (rx). The default value is Encoding.UTF8.</summary>
        /// <exception cref="ArgumentNullException">If passed a null value.</exception>
        public Encoding Encoding
        {
            get { return _encoding; }
            set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                _encoding = value;
            }
        }

        /// <summary>Turns on string auto trim before send and after receive operations. Auto trim removes whitespace,
        /// control characters and the like to ensure that string data is minimal.</summary>
        public bool AutoTrim { get; set; }

        /// <summary>Turns on automatic break up of input strings into multiple "sub strings" when data is received. Line break is specified in
        /// the LineBreakChars array. Default is false.</summary>
        public bool SplitRxOnLineBreaks { get; set; }

        /// <summary>Gets/sets character set delimiting what is considered a line break. Default is { '\r', '\n' }. Pass null to reset
        /// to default.</summary>
        public char[] LineBreakChars
        {
            get { return _lineBreakChars; }
            set
            {
                // Null or empty restores the default set, so Split always has at least one
                // delimiter.
                if (value == null || value.Length == 0) { _lineBreakChars = new char[] { '\r', '\n' }; return; }
                _lineBreakChars = value;
            }
        }

        /// <summary>Characters appended to outgoing strings that don't already end with them. Default is null (nothing
        /// appended).</summary>
        public string EndingTxChars { get; set; }

        #region Conversion Functions

        protected override byte[][] ConvertOuterToInner(string msg)
        {
            if (AutoTrim)
            {
                // Trimming happens before the ending is added, so the terminator itself is never
                // trimmed away.
                msg = msg.Trim();
            }
            if (EndingTxChars != null)
            {
                // Example: with EndingTxChars "\r\n", "RUN" becomes "RUN\r\n" and "RUN\r\n" is
                // left unchanged.
                if (!msg.EndsWith(EndingTxChars))
                {
                    msg += EndingTxChars;
                }
            }
            // Exactly one packet is produced per outgoing string.
            return new byte[][] { this.Encoding.GetBytes(msg) };
        }

        protected override string[] ConvertInnerToOuter(byte[] msg)
        {
            string str = this.Encoding.GetString(msg);
            if (!SplitRxOnLineBreaks)
            {
                if (AutoTrim)
                {
                    str = str.Trim();
                }
                return new string[] { str };
            }

            // Empty entries are kept: "A\r\nB" with delimiters '\r' and '\n' gives "A", "", "B",
            // and each one is raised.
            string[] parts = str.Split(_lineBreakChars);
            if (AutoTrim)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = parts[i].Trim();
                }
            }
            return parts;
        }

        #endregion
    }
}
