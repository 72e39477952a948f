using System.IO;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Reader of the binary format written by <see cref="BinaryWriterEx"/>.
    /// </summary>
    public class BinaryReaderEx : BinaryReader
    {
        public BinaryReaderEx(Stream input) : base(input)
        {
        }
    }
}
