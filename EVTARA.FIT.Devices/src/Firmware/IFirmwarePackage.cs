/*
 * Firmware package metadata plus byte access to components; disposing releases it.
 */
using EVTARA.FIT.SST;
using System;

namespace EVTARA.FIT.Devices.Firmware
{
    public interface IFirmwarePackage : IFirmwarePackageInfo, IDisposable
    {
        bool HasComponent(string path);
        byte[] GetComponent(string path);
    }
}
