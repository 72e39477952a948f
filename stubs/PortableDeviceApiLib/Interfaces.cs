// Stand-in for the PortableDeviceApiLib interop (Windows Portable Devices API): the interfaces
// and structs its callers use, with the members they call.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PortableDeviceTypesLib")]

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// A PROPVARIANT; this stand-in carries strings only (vt VT_LPWSTR, pwszVal a CoTaskMem string).
    /// </summary>
    public struct tag_inner_PROPVARIANT
    {
        public ushort vt;
        public IntPtr pwszVal;
    }

    /// <summary>
    /// These are plain .NET interfaces, unlike the interop library's, which are COM imports
    /// carrying ComImport and Guid attributes, so an object from the Windows Portable Devices API
    /// itself can't be cast to them.
    /// </summary>
    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void SetStringValue(ref _tagpropertykey key, string Value);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);
        void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue);
    }

    public interface IPortableDeviceKeyCollection
    {
        void GetCount(ref uint pcElems);
        void GetAt(uint dwIndex, ref _tagpropertykey pKey);
    }

    public interface IPortableDevicePropVariantCollection
    {
        void GetCount(ref uint pcElems);
        void GetAt(uint dwIndex, ref tag_inner_PROPVARIANT pValue);
        void Add(ref tag_inner_PROPVARIANT pValue);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetSupportedProperties(string pszObjectID, out IPortableDeviceKeyCollection ppKeys);
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
        void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void Transfer(out IPortableDeviceResources ppResources);
        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);
        void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults);
    }

    /// <summary>
    /// The data stream of an object; the objects handed out also implement
    /// System.Runtime.InteropServices.ComTypes.IStream.
    /// </summary>
    public interface IStream
    {
    }
}
