// Stand-in for the WPD property value store (IPortableDeviceValues) of the Windows Portable
// Devices API; PortableDeviceTypesLib's value classes use it too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    internal sealed class PropertyValues : IPortableDeviceValues
    {
        internal const ushort VT_LPWSTR = 31;
        private const int E_ELEMENT_NOT_FOUND = unchecked((int)0x80070490);

        private readonly Dictionary<Tuple<Guid, uint>, object> _values = new Dictionary<Tuple<Guid, uint>, object>();

        private static Tuple<Guid, uint> KeyOf(_tagpropertykey key)
        {
            return Tuple.Create(key.fmtid, key.pid);
        }

        internal void Set(_tagpropertykey key, object value)
        {
            _values[KeyOf(key)] = value;
        }

        internal bool TryGet(_tagpropertykey key, out object value)
        {
            return _values.TryGetValue(KeyOf(key), out value);
        }

        internal IEnumerable<_tagpropertykey> Keys
        {
            get { return _values.Keys.Select(k => new _tagpropertykey { fmtid = k.Item1, pid = k.Item2 }).ToList(); }
        }

        private T Get<T>(_tagpropertykey key)
        {
            object value;
            if (!TryGet(key, out value) || !(value is T))
            {
                throw new COMException("Property not found", E_ELEMENT_NOT_FOUND);
            }
            return (T)value;
        }

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            pValue = Get<string>(key);
        }

        public void SetStringValue(ref _tagpropertykey key, string Value)
        {
            Set(key, Value);
        }

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue)
        {
            pValue = Get<Guid>(key);
        }

        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value)
        {
            Set(key, Value);
        }

        public void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue)
        {
            // GetValue here always answers with a VT_LPWSTR string, so a key holding any other
            // type, such as a value set through SetUnsignedLargeIntegerValue, throws the not-found
            // COMException. The real IPortableDeviceValues returns a PROPVARIANT of the stored
            // type.
            pValue = new tag_inner_PROPVARIANT { vt = VT_LPWSTR, pwszVal = Marshal.StringToCoTaskMemUni(Get<string>(key)) };
        }

        internal static string ToString(tag_inner_PROPVARIANT value)
        {
            return value.vt == VT_LPWSTR ? Marshal.PtrToStringUni(value.pwszVal) : null;
        }
    }

    internal sealed class KeyCollection : IPortableDeviceKeyCollection
    {
        private readonly List<_tagpropertykey> _keys;

        internal KeyCollection(IEnumerable<_tagpropertykey> keys)
        {
            _keys = keys.ToList();
        }

        public void GetCount(ref uint pcElems)
        {
            pcElems = (uint)_keys.Count;
        }

        public void GetAt(uint dwIndex, ref _tagpropertykey pKey)
        {
            pKey = _keys[(int)dwIndex];
        }
    }

    internal sealed class ObjectIdEnumerator : IEnumPortableDeviceObjectIDs
    {
        private readonly Queue<string> _ids;

        internal ObjectIdEnumerator(IEnumerable<string> ids)
        {
            _ids = new Queue<string>(ids);
        }

        /// <summary>
        /// Hands out one ID a call; pcFetched 0 marks the end.
        /// </summary>
        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            pObjIDs = null;
            pcFetched = 0;
            if (cObjects > 0 && _ids.Count > 0)
            {
                pObjIDs = _ids.Dequeue();
                pcFetched = 1;
            }
        }
    }
}
