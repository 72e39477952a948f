// Stand-in for PortableDeviceApiLib.PortableDeviceClass (Windows Portable Devices API): an opened
// device of the PORTABLEDEVICEAPI_DEVICES_FILE setting whose objects are the files and folders of its
// content folder (see DeviceSource).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    public class PortableDeviceClass
    {
        private DeviceContent _content;

        /// <summary>
        /// pClientInfo is ignored here, whereas the library's Open hands the client information on
        /// to the device.
        /// </summary>
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            DeviceEntry entry = DeviceSource.Find(pszPnPDeviceID);
            if (!Directory.Exists(entry.ContentFolder))
            {
                throw new COMException("Content folder missing: " + entry.ContentFolder, DeviceSource.E_FILE_NOT_FOUND);
            }
            _content = new DeviceContent(entry, DeviceSource.GetIdMap(entry.ContentFolder));
        }

        public void Close()
        {
            _content = null;
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            if (_content == null)
            {
                throw new COMException("Device not open", unchecked((int)0x8007001F));
            }
            ppContent = _content;
        }
    }

    internal sealed class DeviceContent : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        /// <summary>
        /// Size of the buffer suggested to callers of the transfer streams.
        /// </summary>
        private const uint TransferBufferSize = 4096;

        private static readonly Guid ObjectProperties = new Guid(0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C);
        private static readonly _tagpropertykey ObjectIdKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 2 };
        private static readonly _tagpropertykey ParentIdKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 3 };
        private static readonly _tagpropertykey NameKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 4 };
        private static readonly _tagpropertykey ContentTypeKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 7 };
        private static readonly _tagpropertykey SizeKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 11 };
        private static readonly _tagpropertykey OriginalFileNameKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 12 };
        private static readonly _tagpropertykey FriendlyNameKey = new _tagpropertykey { fmtid = new Guid(0x26D4979A, 0xE643, 0x4626, 0x9E, 0x2B, 0x73, 0x6D, 0xC0, 0xC9, 0x2F, 0xDC), pid = 12 };
        private static readonly _tagpropertykey DefaultResourceKey = new _tagpropertykey { fmtid = new Guid(0xE81E79BE, 0x34F0, 0x41BF, 0xB5, 0x3F, 0xF1, 0xA0, 0x6A, 0xE8, 0x78, 0x42), pid = 0 };
        private static readonly Guid FunctionalObjectType = new Guid(0x99ED0160, 0x17FF, 0x4C44, 0x9D, 0x98, 0x1D, 0x7A, 0x6F, 0x94, 0x19, 0x21);
        private static readonly Guid FolderType = new Guid(0x27E2E392, 0xA111, 0x48E0, 0xAB, 0x0C, 0xE1, 0x77, 0x05, 0xA0, 0x5F, 0x85);
        private static readonly Guid GenericFileType = new Guid(0x0085E0A6, 0x8D34, 0x45D7, 0xBC, 0x5C, 0x44, 0x7E, 0x59, 0xC7, 0x3D, 0x48);

        private readonly DeviceEntry _entry;
        private readonly ObjectIdMap _ids;

        public DeviceContent(DeviceEntry entry, ObjectIdMap ids)
        {
            _entry = entry;
            _ids = ids;
        }

        #region IPortableDeviceContent

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            string folder = _ids.FullPathOf(pszParentObjectID);
            if (!Directory.Exists(folder))
            {
                throw new COMException("Not a folder: " + pszParentObjectID, DeviceSource.E_FILE_NOT_FOUND);
            }
            IEnumerable<string> children = Directory.GetDirectories(folder).OrderBy(p => p, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(folder).OrderBy(p => p, StringComparer.Ordinal));
            ppenum = new ObjectIdEnumerator(children.Select(p => _ids.IdOf(_ids.RelativePathOf(p))).ToList());
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Transfer(out IPortableDeviceResources ppResources)
        {
            ppResources = this;
        }

        /// <summary>
        /// The new file is written into its parent folder when the returned stream is committed.
        /// </summary>
        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            var parentKey = ParentIdKey;
            string parentId;
            pValues.GetStringValue(ref parentKey, out parentId);
            string folder = _ids.FullPathOf(parentId);

            string name = NameFrom(pValues);
            if (name == null)
            {
                throw new COMException("No object name given", unchecked((int)0x80070057));
            }

            string target = Path.Combine(folder, Path.GetFileName(name));
            ppData = new TransferStream(target, null);
            pdwOptimalWriteBufferSize = TransferBufferSize;
            ppszCookie = _ids.RelativePathOf(target);
        }

        /// <summary>
        /// dwOptions 0 deletes without recursion, so a folder that is not empty is refused.
        /// </summary>
        public void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults)
        {
            // ppResults is never filled here, unlike the library's Delete, which returns one
            // HRESULT per object in it when asked; here the first object that fails throws, and
            // the objects after it are left in place.
            uint count = 0;
            pObjectIDs.GetCount(ref count);
            for (uint i = 0; i < count; i++)
            {
                var value = new tag_inner_PROPVARIANT();
                pObjectIDs.GetAt(i, ref value);
                string objectId = PropertyValues.ToString(value);
                if (objectId == DeviceSource.RootObjectId)
                {
                    throw new COMException("The device object can't be deleted", unchecked((int)0x80070005));
                }
                string path = _ids.FullPathOf(objectId);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, dwOptions != 0);
                }
                else
                {
                    File.Delete(path);
                }
                _ids.Removed(_ids.RelativePathOf(path));
            }
        }

        #endregion

        #region IPortableDeviceProperties

        public void GetSupportedProperties(string pszObjectID, out IPortableDeviceKeyCollection ppKeys)
        {
            ppKeys = new KeyCollection(ReadProperties(pszObjectID).Keys);
        }

        /// <summary>
        /// A null key collection asks for every property.
        /// </summary>
        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            PropertyValues all = ReadProperties(pszObjectID);
            if (pKeys == null)
            {
                ppValues = all;
                return;
            }

            var selected = new PropertyValues();
            uint count = 0;
            pKeys.GetCount(ref count);
            for (uint i = 0; i < count; i++)
            {
                var key = new _tagpropertykey();
                pKeys.GetAt(i, ref key);
                object value;
                if (all.TryGet(key, out value))
                {
                    selected.Set(key, value);
                }
            }
            ppValues = selected;
        }

        /// <summary>
        /// A new name (original file name or object name) renames the file or folder in place.
        /// </summary>
        public void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults)
        {
            // ppResults stays an empty collection and every property but a new name is silently
            // dropped, whereas the library's SetValues applies each property it is given and
            // reports a result for each in ppResults.
            ppResults = new PropertyValues();
            string path = _ids.FullPathOf(pszObjectID);
            string name = NameFrom(pValues);
            if (name == null || pszObjectID == DeviceSource.RootObjectId)
            {
                return;
            }

            string newPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(name));
            if (newPath == path)
            {
                return;
            }
            if (Directory.Exists(path))
            {
                Directory.Move(path, newPath);
            }
            else
            {
                File.Move(path, newPath);
            }
            _ids.Moved(_ids.RelativePathOf(path), _ids.RelativePathOf(newPath));
        }

        #endregion

        #region IPortableDeviceResources

        public void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            string path = _ids.FullPathOf(pszObjectID);
            if (key.fmtid != DefaultResourceKey.fmtid || key.pid != DefaultResourceKey.pid || !File.Exists(path))
            {
                throw new COMException("No such resource", DeviceSource.E_FILE_NOT_FOUND);
            }

            // dwMode is ignored: the stream is opened for reading in every case, even where the
            // library's GetStream would open the resource for writing.
            ppStream = new TransferStream(null, File.OpenRead(path));
            pdwOptimalBufferSize = TransferBufferSize;
        }

        #endregion

        private static string NameFrom(IPortableDeviceValues values)
        {
            foreach (var key in new[] { OriginalFileNameKey, NameKey })
            {
                var k = key;
                try
                {
                    string name;
                    values.GetStringValue(ref k, out name);
                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
                catch (COMException)
                {
                }
            }
            return null;
        }

        private PropertyValues ReadProperties(string objectId)
        {
            string path = _ids.FullPathOf(objectId);
            var values = new PropertyValues();
            values.Set(ObjectIdKey, objectId);

            if (objectId == DeviceSource.RootObjectId)
            {
                values.Set(ParentIdKey, "");
                values.Set(NameKey, _entry.FriendlyName);
                values.Set(ContentTypeKey, FunctionalObjectType);
                values.Set(FriendlyNameKey, _entry.FriendlyName);
                return values;
            }

            string parent = Path.GetDirectoryName(path);
            values.Set(ParentIdKey, _ids.IdOf(_ids.RelativePathOf(parent)));
            values.Set(NameKey, Path.GetFileName(path));
            values.Set(OriginalFileNameKey, Path.GetFileName(path));
            if (Directory.Exists(path))
            {
                values.Set(ContentTypeKey, FolderType);
            }
            else
            {
                values.Set(ContentTypeKey, GenericFileType);
                values.Set(SizeKey, (ulong)new FileInfo(path).Length);
            }
            return values;
        }
    }
}
