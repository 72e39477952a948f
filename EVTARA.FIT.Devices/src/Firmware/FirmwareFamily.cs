/*
 * Names the firmware families that a package's Family string is parsed into.
 */
namespace EVTARA.FIT.Devices.Firmware
{
    public enum FirmwareFamily
    {
        Unknown,
        P5000i,
        Orca,
        Sturgeon,
        Tantor,
        Pacu,
        Sidewinder,
        Cuttlefish
    }
}
