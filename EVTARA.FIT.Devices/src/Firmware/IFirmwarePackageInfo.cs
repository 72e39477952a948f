/*
 * Read-only view of package metadata; only LocalPath can be set through this interface.
 */
using EVTARA.FIT.SST;

namespace EVTARA.FIT.Devices.Firmware
{
    public interface IFirmwarePackageInfo
    {
        FirmwareFamily Family { get; }
        int Revision { get; }
        string DisplayVersion { get; }
        string LocalPath { get; set; }
        string RemotePath { get; }
        bool NeedsDownload { get; }
        double SizeMB { get; }
        bool IsLocked { get; }
    }
}
