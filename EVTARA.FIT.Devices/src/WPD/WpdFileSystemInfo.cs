/*
 * Base for the wrappers of objects on a WPD device, holding the object's Id, name, parent folder
 * and a path built by joining parent paths with backslashes. WrapObject reads an object's
 * properties and picks WpdFolderInfo or WpdFileInfo by content type. It passes the parent's device
 * handle down, so the whole tree shares one handle. The static keys name the WPD properties these
 * calls read and write. Each key is copied before use because it is passed by reference.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EVTARA.FIT.DotNetCommons;
using PortableDeviceApiLib;

namespace EVTARA.FIT.Devices.WPD
{
	/// <summary>
	/// Wrapper for a WPD filesystem object.
	/// </summary>
	public abstract class WpdFileSystemInfo
	{
		/// <summary>
		/// Device handle shared by the whole tree; WrapObject gives each child its parent's
		/// instance.
		/// </summary>
		protected PortableDeviceClass _device;
		
		#region Static Keys

		/// <summary>
		/// Keys for the object ID, parent ID, name, content type, size and original file name, plus
		/// the default resource that ReadToStream opens.
		/// </summary>
		protected static readonly _tagpropertykey WPD_OBJECT_ID = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 2 };
		protected static readonly _tagpropertykey WPD_OBJECT_PARENT_ID = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 3 };
		protected static readonly _tagpropertykey WPD_OBJECT_NAME = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 4 };
		protected static readonly _tagpropertykey WPD_OBJECT_CONTENT_TYPE = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 7 };
		protected static readonly _tagpropertykey WPD_OBJECT_SIZE = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 11 };
		protected static readonly _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = new _tagpropertykey { fmtid = new Guid( 0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C ), pid = 12 };
		protected static readonly _tagpropertykey WPD_RESOURCE_DEFAULT = new _tagpropertykey { fmtid = new Guid( 0xE81E79BE, 0x34F0, 0x41BF, 0xB5, 0x3F, 0xF1, 0xA0, 0x6A, 0xE8, 0x78, 0x42 ), pid = 0 };
		/// <summary>
		/// Content types that WrapObject treats as folders: plain folders and functional objects
		/// both become WpdFolderInfo.
		/// </summary>
		protected static readonly Guid WPD_CONTENT_TYPE_FOLDER = new Guid( 0x27E2E392, 0xA111, 0x48E0, 0xAB, 0x0C, 0xE1, 0x77, 0x05, 0xA0, 0x5F, 0x85);
		protected static readonly Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid(0x99ED0160, 0x17FF, 0x4C44, 0x9D, 0x98, 0x1D, 0x7A, 0x6F, 0x94, 0x19, 0x21);

		#endregion

		/// <summary>
		/// Creates an exact copy of the specified pid struct.  Used to make keys formed from constants
		/// reubusable, since you can't pass a constant by reference.
		/// </summary>
		protected static _tagpropertykey Copy( _tagpropertykey original )
		{
			// Returns a fresh struct on each call, so a COM method writing through the reference
			// leaves the static key untouched.
			return new _tagpropertykey { fmtid = original.fmtid, pid = original.pid };
		}

		/// <summary>
		/// A null id or name becomes an empty string. For a parent with Path "Cam\DCIM" and the
		/// name "img.jpg", Path is "Cam\DCIM\img.jpg". An object with no parent has its own name as
		/// Path.
		/// </summary>
		protected WpdFileSystemInfo( string id, string name, WpdFolderInfo parent, PortableDeviceClass device )
		{
			Id = id ?? "";
			Name = name ?? "";
			Parent = parent;
			_device = device;

			if ( parent != null )
			{
				Path = parent.Path + @"\" + Name;
			}
			else
			{
				Path = Name;
			}
		}



		public string Id { get; private set; }
		public string Name { get; protected set; }
		public string Path { get; protected set; }
		public WpdFolderInfo Parent { get; private set; }


		/// <summary>
		/// The parent must not be null, because its device handle is taken for the new object.
		/// Folders keep the object name. Files take their original file name instead, which is the
		/// value Rename sets and TryGetFile matches against.
		/// </summary>
		protected static WpdFileSystemInfo WrapObject( IPortableDeviceProperties properties, string objectId, WpdFolderInfo parent )
		{
			IPortableDeviceKeyCollection propertiesToRead;
			properties.GetSupportedProperties( objectId, out propertiesToRead );

			IPortableDeviceValues objectProperties;
			properties.GetValues( objectId, propertiesToRead, out objectProperties );

			string name;
			var key = Copy( WPD_OBJECT_NAME );
			objectProperties.GetStringValue( ref key, out name );

			Guid contentType;
			key = Copy( WPD_OBJECT_CONTENT_TYPE );
			objectProperties.GetGuidValue( ref key, out contentType );

			if ( contentType == WPD_CONTENT_TYPE_FOLDER || contentType == WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT )
			{
				return new WpdFolderInfo( objectId, name, parent, parent._device );
			}
			else
			{
				key = Copy( WPD_OBJECT_ORIGINAL_FILE_NAME );
				objectProperties.GetStringValue( ref key, out name );

				return new WpdFileInfo( objectId, name, parent, parent._device );
			}
		}

		/// <summary>
		/// Some COM methods do not accept System.String, so we must convert them to struct PROPVARIANT from the Portable device type library
		/// </summary>
		/// <param name="value"></param>
		/// <param name="propvarValue"></param>
		protected static void StringToPropVariant( string value, out tag_inner_PROPVARIANT propvarValue )
		{
			// pick an arbitrary valid PROPVARIANT to create
			var values = new PortableDeviceTypesLib.PortableDeviceValuesClass() as IPortableDeviceValues;
			var tempkey = Copy( WPD_OBJECT_ID );
			values.SetStringValue( ref tempkey, value );

			// extract a PROPVARIANT
			values.GetValue( ref tempkey, out propvarValue );
		}

		/// <summary>
		/// Both the original file name and the object name are set to destFileName. The parent is
		/// the target folder's ID, and the size is the byte count the caller will write, such as
		/// stream.Length in WriteFromStream.
		/// </summary>
		protected static IPortableDeviceValues GetRequiredPropertiesForContentType( ulong sourceFileSize, string destFileName, string destFolderId )
		{
			var requiredProperties = new PortableDeviceTypesLib.PortableDeviceValues() as IPortableDeviceValues;

			// Allocate a string property first
			var key = Copy( WPD_OBJECT_PARENT_ID );
			requiredProperties.SetStringValue( ref key, destFolderId );
			FileInfo fileInfo = new FileInfo( destFileName );

			// Allocate a large integer property
			key = Copy( WPD_OBJECT_SIZE );
			requiredProperties.SetUnsignedLargeIntegerValue( ref key, sourceFileSize );

			key = Copy( WPD_OBJECT_ORIGINAL_FILE_NAME );
			requiredProperties.SetStringValue( ref key, destFileName);

			key = Copy(WPD_OBJECT_NAME );
			requiredProperties.SetStringValue( ref key, destFileName );

			return requiredProperties;
		}
	}
}
