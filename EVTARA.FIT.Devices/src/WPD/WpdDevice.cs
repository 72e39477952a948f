using System;
using PortableDeviceApiLib;

namespace EVTARA.FIT.Devices.WPD
{
	/// <summary>
	/// Wrapper for a device that integrates with the Windows Portable Devices (WPD) framework.
	/// </summary>
	public class WpdDevice : IDisposable, IDiscoverable
	{
		/// <summary>
		/// Connect and Disconnect check this flag, so repeated calls do nothing.
		/// </summary>
		private bool _isConnected;
		private string _friendlyName;
		private PortableDeviceClass _device;

		/// <summary>
		/// Creates a new instance of the PortableDeviceWrapper class.
		/// </summary>
		/// <param name="deviceId">The ID of the device to wrap.</param>
		public WpdDevice( string deviceId )
		{
			_device = new PortableDeviceClass();
			DeviceId = deviceId;
		}

		/// <summary>
		/// The unique ID of this the device.
		/// </summary>
		public string DeviceId { get; private set; }

		/// <summary>
		/// Connects to the device so that you can query it.
		/// </summary>
		public void Connect()
		{
			if ( _isConnected )
			{
				return;
			}

			var values = new PortableDeviceTypesLib.PortableDeviceValues() as IPortableDeviceValues;
			_device.Open( DeviceId, values );
			_isConnected = true;
		}

		/// <summary>
		/// Disconnects the device explicitly.
		/// </summary>
		public void Disconnect()
		{
			if ( !_isConnected )
			{
				return;
			}

			_device.Close();
			_isConnected = false;
		}


		#region Helper methods

		/// <summary>
		/// Gets the device's friendly name.
		/// </summary>
		public string FriendlyName
		{
			// The name is cached after the first read, so a device that is renamed later keeps its
			// old name here. Reading the name connects to the device if needed.
			get
			{
				if ( _friendlyName != null )
				{
					return _friendlyName;
				}

				if ( !_isConnected )
				{
					Connect();
				}

				IPortableDeviceContent content;
				_device.Content( out content );

				IPortableDeviceProperties properties;
				content.Properties( out properties );

				IPortableDeviceValues values;
				properties.GetValues( "DEVICE", null, out values );

				var prop = new _tagpropertykey();
				prop.fmtid = new Guid( 0x26D4979A, 0xE643, 0x4626, 0x9E,
									   0x2B, 0x73, 0x6D, 0xC0, 0xC9, 0x2F, 0xDC );
				prop.pid = 12;
				values.GetStringValue( ref prop, out _friendlyName );

				// above routine returns an empty string for SanDisk Connect Wireless Media Drives
				// because they don't provide a name value in the appropriate properties namespace.
				if ( _friendlyName == null || _friendlyName.Trim().Length == 0 )
				{
					// GetDeviceDescription is called twice: first to get the length, then to fill
					// a buffer of that size.
					uint friendlyNameLength = 0;
					var devMan = new PortableDeviceManager();

					// get the length of the friendly name
					devMan.GetDeviceDescription( DeviceId, null, ref friendlyNameLength );

					// read the friendly name
					var friendlyNameWide = new ushort[friendlyNameLength];
					devMan.GetDeviceDescription( DeviceId, friendlyNameWide,
												 ref friendlyNameLength );

					// convert PWCHAR to string (cast ushort to char)
					var friendlyName = new char[friendlyNameLength - 1];

					for ( var i = 0; i < ( friendlyNameLength - 1 ); i++ )
					{
						friendlyName[i] = (char)friendlyNameWide[i];
					}

					_friendlyName = new string( friendlyName );

				}
				return _friendlyName;
			}
		}

		public WpdFolderInfo GetFileSystemRoot()
		{
			if ( !_isConnected )
			{
				Connect();
			}

			// The root folder's path is the friendly name, so the paths of all its descendants
			// start with it.
			return new WpdFolderInfo( "DEVICE", FriendlyName, null, _device );
		}


		#endregion


		#region IDisposable Members

		///<summary>
		///Releases all unmanaged and managed resources used by this instance.
		///This method will also automatically call Disconnect() as well as release
		///any resources still tied up to the base device object.
		///</summary>
		public void Dispose()
		{
			// After disposal _device is null, so any later member call fails.
			Disconnect();
			_device = null;
			_friendlyName = "DISPOSED!";
		}
		#endregion


	}
}
