/*
 * Event argument types that carry a discovered item together with the kind of discovery event.
 */
using System;
using System.Management;

using Microsoft.Win32;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Devices
{
	[Obsolete]
	public class DiscoveryEventArgs<T> : EventArgs
	{
		public DiscoveryEventArgs(T item, DiscoveryEventType eventType)
		{
			this.Item = item;
			this.EventType = eventType;
		}

		public T Item
		{
			get;
			protected set;
		}

		public DiscoveryEventType EventType
		{
			get;
			protected set;
		}
	}

	/// <summary>
	/// Narrows the item to an IDeviceInterface.
	/// </summary>
	[Obsolete]
	public class DeviceDiscoveryEventArgs<T> : DiscoveryEventArgs<T>
		where T : IDeviceInterface
	{
		public DeviceDiscoveryEventArgs(T deviceInterface, DiscoveryEventType eventType)
			: base(deviceInterface, eventType)
		{
		}

		/// <summary>
		/// Returns the same object as Item, typed as the device interface.
		/// </summary>
		public T DeviceInterface
		{
			get
			{
				return Item;
			}
		}
	}
}
