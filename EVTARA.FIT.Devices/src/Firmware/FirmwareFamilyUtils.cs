/*
 * Maps firmware families to package name strings and display names, and maps package names back to
 * families. The three arrays are in the same order, so index i in each describes one family: index
 * 1, for example, is Orca, "OLP-82" and "OLP-82x/HD4ix". GetPackageName and GetFamily invert each
 * other for the seven listed families. Any other value falls to "Unknown" or
 * FirmwareFamily.Unknown.
 */
namespace EVTARA.FIT.Devices.Firmware
{
    public static class FirmwareFamilyUtils
    {
        /// <summary>
        /// Lists the seven families that have a package, and FirmwareFamily.Unknown is not among
        /// them. The order must match PackageNames and PackageDisplayNames.
        /// </summary>
        public static readonly FirmwareFamily[] FirmwareFamilies = new FirmwareFamily[]
        {
            FirmwareFamily.P5000i,
            FirmwareFamily.Orca,
            FirmwareFamily.Sturgeon,
            FirmwareFamily.Tantor,
            FirmwareFamily.Pacu,
            FirmwareFamily.Sidewinder,
            FirmwareFamily.Cuttlefish
        };

        public static readonly string[] PackageNames = new string[]
        {
            "P5000i",
            "OLP-82",
            "FVi",
            "FiberChek",
            "FBPP-WiFi",
            "Sidewinder",
            "FVAi-2030"
        };

        public static readonly string[] PackageDisplayNames = new string[]
        {
            "P5000i",
            "OLP-82x/HD4ix",
            "FVAi/FVDi-xxxx",
            "FiberChek",
            "FBPP-WiFi",
            "Sidewinder/FVAm",
            "FVAi-2030"
        };

        /// <summary>
        /// A family outside the seven cases, Unknown included, yields "Unknown".
        /// GetFamily("Unknown") then yields Unknown again, so the round trip holds for it too.
        /// </summary>
        public static string GetPackageName( this FirmwareFamily family )
        {
            switch ( family )
            {
                case FirmwareFamily.P5000i:
                    return "P5000i";

                case FirmwareFamily.Orca:
                    return "OLP-82";

                case FirmwareFamily.Sturgeon:
                    return "FVi";

                case FirmwareFamily.Tantor:
                    return "FiberChek";

                case FirmwareFamily.Pacu:
                    return "FBPP-WiFi";

                case FirmwareFamily.Sidewinder:
                    return "Sidewinder";

                case FirmwareFamily.Cuttlefish:
                    return "FVAi-2030";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Matches the exact, case-sensitive package string, so "olp-82" or null falls to default
        /// and yields Unknown.
        /// </summary>
        public static FirmwareFamily GetFamily( string packageName )
        {
            switch ( packageName )
            {
                case "P5000i":
                    return FirmwareFamily.P5000i;

                case "OLP-82":
                    return FirmwareFamily.Orca;

                case "FVi":
                    return FirmwareFamily.Sturgeon;

                case "FiberChek":
                    return FirmwareFamily.Tantor;

                case "FBPP-WiFi":
                    return FirmwareFamily.Pacu;

                case "Sidewinder":
                    return FirmwareFamily.Sidewinder;

                case "FVAi-2030":
                    return FirmwareFamily.Cuttlefish;

                default:
                    return FirmwareFamily.Unknown;
            }
        }

        /// <summary>
        /// Takes a package name, not a family, so a caller holding a family goes through
        /// GetPackageName first. Unmatched names, null included, give "Unknown".
        /// </summary>
        public static string GetDisplayName( string packageName )
        {
            switch ( packageName )
            {
                case "P5000i":
                    return "P5000i";

                case "OLP-82":
                    return "OLP-82x/HD4ix";

                case "FVi":
                    return "FVAi/FVDi-xxxx";

                case "FiberChek":
                    return "FiberChek";

                case "FBPP-WiFi":
                    return "FBPP-WiFi";

                case "Sidewinder":
                    return "Sidewinder";

                case "FVAi-2030":
                    return "FVAi-2030";

                default:
                    return "Unknown";
            }
        }
    }
}
