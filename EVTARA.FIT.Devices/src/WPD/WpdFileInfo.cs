/*
 * Works on one file object on a device: it copies the file's default resource into a managed
 * stream, deletes the object, or renames it. Each method asks the shared device handle for its
 * content interface afresh and addresses the object by Id, so the device must already be open.
 */
using System;

using PortableDeviceApiLib;
using System.IO;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.Devices.WPD
{
	public class WpdFileInfo : WpdFileSystemInfo
	{
		public WpdFileInfo( string id, string name, WpdFolderInfo parent, PortableDeviceClass device )
			: base( id, name, parent, device )
		{
		}

		#region Transfer

		/// <summary>
		/// Reads 1024 bytes at a time until a read reports zero. The caller's stream is closed at
		/// the end and can't be written to afterwards. Taking the address of bytesRead needs the
		/// unsafe context.
		/// </summary>
		public unsafe void ReadToStream( Stream stream )
		{
			IPortableDeviceContent content;
			_device.Content( out content );

			IPortableDeviceResources resources;
			content.Transfer( out resources );

			IStream wpdStream;
			uint optimalTransferSize = 0;

			var key = Copy( WPD_RESOURCE_DEFAULT );

			resources.GetStream( Id, ref key, 0, ref optimalTransferSize, out wpdStream );

			var sourceStream = (System.Runtime.InteropServices.ComTypes.IStream)wpdStream;
			var buffer = new byte[1024];
			int bytesRead;

			do
			{
				sourceStream.Read( buffer, 1024, (IntPtr)( &bytesRead ) );

				// On the last pass bytesRead is 0, so this writes nothing and the loop then ends.
				stream.Write( buffer, 0, bytesRead );

			} while ( bytesRead > 0 );

			stream.Close();

			// Only a COM stream has a reference to release; a managed stand-in has none.
			if ( Marshal.IsComObject( sourceStream ) )
			{
				Marshal.ReleaseComObject( sourceStream );
				Marshal.ReleaseComObject( wpdStream );
			}
		}

		#endregion


		public void Delete()
		{
			IPortableDeviceContent content;
			_device.Content( out content );

			var objectIDValue = new tag_inner_PROPVARIANT();

			// Delete takes object IDs as PROPVARIANTs in a collection, so the string Id is
			// converted and added as the only element.
			StringToPropVariant( Id, out objectIDValue );

			var objectIDs = new PortableDeviceTypesLib.PortableDevicePropVariantCollection() as IPortableDevicePropVariantCollection;

			// Add the object ID to the PropVariantCollection
			objectIDs.Add( ref objectIDValue );

			// Delete the object
			IPortableDevicePropVariantCollection results = null;
			content.Delete( 0, objectIDs, ref results );
		}

		public void Rename( string newName )
		{
			IPortableDeviceContent content;
			_device.Content( out content );

			IPortableDeviceProperties properties;
			content.Properties( out properties );

			var objectProperties = new PortableDeviceTypesLib.PortableDeviceValuesClass() as IPortableDeviceValues;
			IPortableDeviceValues results;
			var key = Copy( WPD_OBJECT_ORIGINAL_FILE_NAME );
			objectProperties.SetStringValue( ref key, newName );

			properties.SetValues( Id, objectProperties, out results );

			// Name and Path change only once SetValues has returned, and Path is rebuilt the same
			// way as in the constructor.
			Name = newName;

			if ( Parent != null )
			{
				Path = Parent.Path + @"\" + Name;
			}
			else
			{
				Path = Name;
			}
		}


	}
}
