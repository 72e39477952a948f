// Stand-in for the PortableDeviceTypesLib interop (Windows Portable Devices type library): the
// value and PROPVARIANT collections callers create and hand to the PortableDeviceApiLib stand-in.
using System;
using System.Collections.Generic;
using PortableDeviceApiLib;

namespace PortableDeviceTypesLib
{
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        private readonly PropertyValues _values = new PropertyValues();

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            _values.GetStringValue(ref key, out pValue);
        }

        public void SetStringValue(ref _tagpropertykey key, string Value)
        {
            _values.SetStringValue(ref key, Value);
        }

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue)
        {
            _values.GetGuidValue(ref key, out pValue);
        }

        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value)
        {
            _values.SetUnsignedLargeIntegerValue(ref key, Value);
        }

        /// <summary>
        /// As in PropertyValues, only string values come back, as VT_LPWSTR. The real class returns
        /// the value in its stored type.
        /// </summary>
        public void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue)
        {
            _values.GetValue(ref key, out pValue);
        }
    }

    public class PortableDeviceValues : PortableDeviceValuesClass
    {
    }

    public class PortableDevicePropVariantCollection : IPortableDevicePropVariantCollection
    {
        private readonly List<tag_inner_PROPVARIANT> _items = new List<tag_inner_PROPVARIANT>();

        public void GetCount(ref uint pcElems)
        {
            pcElems = (uint)_items.Count;
        }

        public void GetAt(uint dwIndex, ref tag_inner_PROPVARIANT pValue)
        {
            pValue = _items[(int)dwIndex];
        }

        public void Add(ref tag_inner_PROPVARIANT pValue)
        {
            _items.Add(pValue);
        }
    }
}
