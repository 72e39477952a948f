/*
 * Selects how UdpBinaryAppender serializes events: .NET BinaryFormatter or FIT formatter.
 */
namespace EVTARA.FIT.Logging
{
    public enum BinaryFormat
    {
        DotNet,
        FITBinary,
    }
}
