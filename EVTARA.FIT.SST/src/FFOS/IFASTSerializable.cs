namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// An object that writes its fields to a binary stream; it is read back through a constructor
    /// taking a <see cref="BinaryReaderEx"/> that reads them in the same order.
    /// </summary>
    public interface IFASTSerializable
    {
        void FASTSerialize(BinaryWriterEx writer);
    }
}
