using System;

namespace InterProcCom
{
    /// <summary>
    /// An exposure of the flags for making a SendMessageTimeout call
    /// </summary>
    [Flags]
    enum SendMessageTimeoutFlags : uint
    {
        /// <summary>
        /// Values mirror the native SMTO flags and are passed straight to SendMessageTimeout.
        /// </summary>
        SMTO_NORMAL = 0x0,
        SMTO_BLOCK = 0x1,
        SMTO_ABORTIFHUNG = 0x2,
        SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
    }
}
