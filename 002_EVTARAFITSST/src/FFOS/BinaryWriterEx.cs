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
    }
}
