using System.Collections.Generic;
using System.Management;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Common interface that must be supported by all Bluetooth based discovery implementations.
    /// </summary>
    public interface IBluetoothDiscovery : IDiscovery<IMessageStream<byte[]>>, IDiscovery<BluetoothStream>
    {
        /// <summary>
        /// Paired devices that are currently reachable.
        /// </summary>
        IEnumerable<BluetoothDeviceInfo> GetAvailablePairedDevices();
        /// <summary>
        /// Devices found in range that are not yet paired.
        /// </summary>
        IEnumerable<BluetoothDeviceInfo> GetAvailableUnpairedDevices();
        /// <summary>
        /// Every paired device, whether reachable or not.
        /// </summary>
        IEnumerable<BluetoothDeviceInfo> GetAllPairedDevices();

        /// <summary>
        /// Pairs with an unpaired device, and does not return until it's done. 
        /// Returns false if stream connection fails even if pairing succeeds.
        /// </summary>
        bool PairAndConnect(BluetoothDeviceInfo deviceInfo);

        /// <summary>
        /// Unpairs a bluetooth device.
        /// </summary>
        void UnpairDevice(BluetoothDeviceInfo deviceInfo);
    }
}
