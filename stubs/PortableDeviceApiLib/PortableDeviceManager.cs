// Stand-in for PortableDeviceApiLib.PortableDeviceManager (Windows Portable Devices API): lists
// the devices of the PORTABLEDEVICEAPI_DEVICES_FILE setting (see DeviceSource).
using System.Collections.Generic;
using System.Linq;

namespace PortableDeviceApiLib
{
    public class PortableDeviceManager
    {
        private List<DeviceEntry> _devices = DeviceSource.ReadDevices();

        /// <summary>
        /// Reads the device setting again.
        /// </summary>
        public void RefreshDeviceList()
        {
            _devices = DeviceSource.ReadDevices();
        }

        /// <summary>
        /// With a null array, only the count is returned; otherwise up to the count given are filled in.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs == null)
            {
                pcPnPDeviceIDs = (uint)_devices.Count;
                return;
            }

            uint count = (uint)System.Math.Min(System.Math.Min(pcPnPDeviceIDs, pPnPDeviceIDs.Length), _devices.Count);
            for (int i = 0; i < count; i++)
            {
                pPnPDeviceIDs[i] = _devices[i].DeviceId;
            }
            pcPnPDeviceIDs = count;
        }

        /// <summary>
        /// Gives the description as a NUL-terminated wide string. With a null buffer, only the
        /// length (with the NUL) is returned.
        /// </summary>
        public void GetDeviceDescription(string pszPnPDeviceID, ushort[] pDeviceDescription, ref uint pcchDeviceDescription)
        {
            string text = DeviceSource.Find(pszPnPDeviceID).Description;
            if (pDeviceDescription != null)
            {
                int n = System.Math.Min(text.Length, System.Math.Min(pDeviceDescription.Length, (int)pcchDeviceDescription) - 1);
                for (int i = 0; i < n; i++)
                {
                    pDeviceDescription[i] = text[i];
                }
                if (n >= 0 && n < pDeviceDescription.Length)
                {
                    pDeviceDescription[n] = 0;
                }
            }
            pcchDeviceDescription = (uint)text.Length + 1;
        }
    }
}
