using System.IO;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Writer of the binary format read by <see cref="BinaryReaderEx"/>.
    /// </summary>
    public class BinaryWriterEx : BinaryWriter
    {
        public BinaryWriterEx(Stream output) : base(output)
        {
        }

        /// <summary>
        /// Writes a null string as an empty one, which <see cref="BinaryReaderEx"/> reads back.
        /// </summary>
        public override void Write(string value)
        {
            base.Write(value ?? string.Empty);
        }
    }
}
