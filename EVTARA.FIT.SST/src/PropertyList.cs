/*
 * A property list backed by an IList<object> that holds values in underlying form. Every write
 * passes through the converter's ToUnderlyingType and every typed read through FromUnderlyingType.
 * Enumeration turns raw nested dictionaries and lists back into IPropertyMap and IPropertyList.
 * PropertyListBase routes its typed calls into the protected hooks here, and the typed views are
 * built over the same backing list.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	public class PropertyList : PropertyListBase
	{
		protected IList<object> _list;
		protected UnderlyingTypeConverter _converter = new PureDotNetConverter();

		/// <summary>
		/// Keeps the caller's list as the backing store without copying it, so the caller and this
		/// object share later changes.
		/// </summary>
		internal PropertyList(IList<object> list)
		{
			this._list = list;
		}

		public PropertyList()
		{
			_list = new List<object>();
		}

		public override int Count
		{
			get { return _list.Count; }
		}
		public override void Clear()
		{
			_list.Clear();
		}
		public override void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}
		public override bool IsNull(int index)
		{
			return _list[index] == null;
		}
		public override void SetNull(int index)
		{
			_list[index] = null;
		}
		/// <summary>
		/// Reports the type of the raw stored value, whereas the enumerator reports the type after
		/// nested collections are converted.
		/// </summary>
		public override SSTType GetPropertyType(int index)
		{
			return SSTUtils.GetSSTType(_list[index]);
		}
		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override IEnumerator<PropertyListEntry> GetEnumerator()
		{
			return GetEnumerable().GetEnumerator();
		}

		IEnumerable<PropertyListEntry> GetEnumerable()
		{
			foreach (var entry in _list)
			{
				var value = entry;

				// Only these two raw shapes are converted; any other stored value, including null,
				// is yielded as stored.
				if (value is IDictionary<string, object>)
				{
					value = _converter.FromUnderlyingType(value, typeof(IPropertyMap));
				}
				else if (value is IList<object>)
				{
					value = _converter.FromUnderlyingType(value, typeof(IPropertyList));
				}

				yield return new PropertyListEntry(value, SSTUtils.GetSSTType(value));
			}
		}

		protected override T GetProperty<T>(int index)
		{
			var value = _list[index];
			// A null slot reads as default(T): 0 for GetInt, false for GetBool, null for
			// GetString, so callers that must tell null from zero check IsNull first.
			if (value == null)
				return default(T);
			return (T)_converter.FromUnderlyingType(value, typeof(T));
		}
		protected override void SetProperty(int index, object value)
		{
			_list[index] = _converter.ToUnderlyingType(value);
		}
		protected override void InsertProperty(int index, object value)
		{
			_list.Insert(index, _converter.ToUnderlyingType(value));
		}
		protected override void AddProperty(object value)
		{
			_list.Add(_converter.ToUnderlyingType(value));
		}
		protected override bool CanGetProperty<T>(int index)
		{
			// An out-of-range index gives false here, while GetProperty lets the backing list's
			// indexer throw instead.
			if (index < 0 || index >= _list.Count)
				return false;
			var value = _list[index];
			return _converter.CanGetFromUnderlyingType(value, typeof(T));
		}

		protected override IPropertyList NewPropertyList()
		{
			return new PropertyList();
		}
		protected override IPropertyMap NewPropertyMap()
		{
			return new PropertyMap();
		}

		internal IList<object> InternalList
		{
			get { return _list; }
		}

		public void CopyFrom(IPropertyList other)
		{
			if (other is PropertyList)
			{
				// Clearing first makes this list end with exactly the other list's items rather
				// than appending them to what was here.
				_list.Clear();

				foreach (var item in ((PropertyList)other)._list)
				{
					// Nested collections are copied at every depth, as PropertyMap.CopyFrom does.
					_list.Add(PropertyMap.CopyValue(item));
				}
				return;
			}
			// Any other IPropertyList implementation is copied through SSTUtils.Copy.
			SSTUtils.Copy(other, this);
		}

		/// <summary>
		/// These typed views wrap the raw backing list rather than going through this object's
		/// typed accessors as the base class defaults do.
		/// </summary>
		protected override IList<bool> NewWrapperBoolList(IPropertyList innerList)
		{
			return new ObjectListWrapper<bool>(_list);
		}
		protected override IList<int> NewWrapperIntList(IPropertyList innerList)
		{
			return new ObjectListWrapper<int>(_list);
		}
		protected override IList<double> NewWrapperDoubleList(IPropertyList innerList)
		{
			return new ObjectListWrapper<double>(_list);
		}
		protected override IList<long> NewWrapperLongList(IPropertyList innerList)
		{
			return new ObjectListWrapper<long>(_list);
		}
		protected override IList<string> NewWrapperStringList(IPropertyList innerList)
		{
			return new ObjectListWrapper<string>(_list);
		}
		protected override IList<byte[]> NewWrapperBinaryList(IPropertyList innerList)
		{
			return new ObjectListWrapper<byte[]>(_list);
		}
	}
}
