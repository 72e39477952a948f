using System;

namespace EVTARA.FIT.Communication
{
    /// <summary>Identifies the type of communication for a QSMI - USB, Bluetooth, etc. Note that these are flags-based masks.</summary>
    [Flags]
    public enum ConnectionType
    {
        /// <summary>
        /// Flags: values combine with bitwise OR.
        /// </summary>
        None = 0,
        USB = 0x1,
        IP = 0x2,
        /// <summary>
        /// TCP and UDP include the IP bit, so testing for IP matches either of them.
        /// </summary>
        TCP = 0x2 | 0x4,
        UDP = 0x2 | 0x8,
        Wifi = 0x10,
        Bluetooth = 0x20
    }
}
