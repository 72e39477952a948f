/*
 * An abstract base that turns the typed IPropertyList surface into a small set of protected hooks.
 * Each GetX, SetX, InsertX, AddX and CanGetX forwards to GetProperty<T>, SetProperty,
 * InsertProperty, AddProperty or CanGetProperty<T> with the matching type, so a subclass supplies
 * only storage and conversion. Nested containers come from the NewPropertyList and NewPropertyMap
 * factories and are stored through the same hooks. The AsXList methods expose typed IList views
 * built by overridable NewWrapper factories.
 */
using System;
using System.Collections.Generic;


namespace EVTARA.FIT.SST
{
	public abstract class PropertyListBase : IPropertyList
	{
		/// <summary>
		/// These fields hold the views once AsBoolList, AsIntList, AsDoubleList and AsLongList have
		/// built them, so later calls to those methods return the same view object.
		/// </summary>
		protected IList<bool> _boolList;
		protected IList<int> _intList;
		protected IList<double> _doubleList;
		protected IList<long> _longList;
		protected IList<byte[]> _binaryList;
		protected IList<string> _stringList;
		protected IList<DateTime> _dateList;

		public abstract int Count
		{
			get;
		}
		public abstract void Clear();
		public abstract void RemoveAt(int index);
		public abstract bool IsNull(int index);
		public abstract void SetNull(int index);
		public abstract SSTType GetPropertyType(int index);
		public abstract bool IsReadOnly
		{
			get;
		}

		/// <summary>
		/// Reads are generic so the subclass can convert to the exact requested type, while the
		/// write hooks below take object and receive value-type arguments boxed.
		/// </summary>
		protected abstract T GetProperty<T>(int index);
		protected abstract void SetProperty(int index, object value);
		protected abstract void InsertProperty(int index, object value);
		protected abstract void AddProperty(object value);
		/// <summary>
		/// Lets callers test whether GetProperty&lt;T&gt; would yield a T at that index before
		/// reading; PropertyList also answers false for an index outside the list.
		/// </summary>
		protected abstract bool CanGetProperty<T>(int index); 
		/// <summary>
		/// These factories make fresh nested containers for the SetNew, InsertNew and AddNew
		/// methods; PropertyList returns new PropertyList and PropertyMap instances.
		/// </summary>
		protected abstract IPropertyList NewPropertyList();
		protected abstract IPropertyMap NewPropertyMap();

		public abstract IEnumerator<PropertyListEntry> GetEnumerator();

		public virtual bool GetBool(int index)
		{
			return GetProperty<bool>(index);
		}
		public virtual void SetBool(int index, bool value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertBool(int index, bool value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddBool(bool value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetBool(int index)
		{
			return CanGetProperty<bool>(index);
		}

		public virtual int GetInt(int index)
		{
			return GetProperty<int>(index);
		}
		public virtual void SetInt(int index, int value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertInt(int index, int value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddInt(int value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetInt(int index)
		{
			return CanGetProperty<int>(index);
		}

		public virtual double GetDouble(int index)
		{
			return GetProperty<double>(index);
		}
		public virtual void SetDouble(int index, double value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertDouble(int index, double value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddDouble(double value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetDouble(int index)
		{
			return CanGetProperty<double>(index);
		}

		public virtual long GetLong(int index)
		{
			return GetProperty<long>(index);
		}
		public virtual void SetLong(int index, long value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertLong(int index, long value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddLong(long value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetLong(int index)
		{
			return CanGetProperty<long>(index);
		}

		public virtual string GetString(int index)
		{
			return GetProperty<string>(index);
		}
		public virtual void SetString(int index, string value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertString(int index, string value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddString(string value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetString(int index)
		{
			return CanGetProperty<string>(index);
		}

		/// <summary>
		/// Date values travel to and from the hooks as DateTimeOffset, so the offset is kept with
		/// the value.
		/// </summary>
		public virtual DateTimeOffset GetDate(int index)
		{
			return GetProperty<DateTimeOffset>(index);
		}
		public virtual void SetDate(int index, DateTimeOffset value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertDate(int index, DateTimeOffset value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddDate(DateTimeOffset value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetDate(int index)
		{
			return CanGetProperty<DateTimeOffset>(index);
		}

		public virtual byte[] GetBinary(int index)
		{
			return GetProperty<byte[]>(index);
		}
		public virtual void SetBinary(int index, byte[] value)
		{
			SetProperty(index, value);
		}
		public virtual void InsertBinary(int index, byte[] value)
		{
			InsertProperty(index, value);
		}
		public virtual void AddBinary(byte[] value)
		{
			AddProperty(value);
		}
		public virtual bool CanGetBinary(int index)
		{
			return CanGetProperty<byte[]>(index);
		}

		public virtual IPropertyMap GetPropertyMap(int index)
		{
			return GetProperty<IPropertyMap>(index);
		}
		/// <summary>
		/// Creates the map, stores it at index through SetProperty, and hands back that same
		/// instance; whether later edits to it show in the list depends on how the subclass stores
		/// it.
		/// </summary>
		public virtual IPropertyMap SetNewPropertyMap(int index)
		{
			var map = NewPropertyMap();
			SetProperty(index, map);
			return map;
		}
		/// <summary>
		/// Follows the same create-then-store order through InsertProperty; in PropertyList this
		/// adds a new slot at index instead of replacing one.
		/// </summary>
		public virtual IPropertyMap InsertNewPropertyMap(int index)
		{
			var map = NewPropertyMap();
			InsertProperty(index, map);
			return map;
		}
		/// <summary>
		/// Appends through AddProperty and returns the new map so the caller can fill it.
		/// </summary>
		public virtual IPropertyMap AddNewPropertyMap()
		{
			var map = NewPropertyMap();
			AddProperty(map);
			return map;
		}
		public virtual bool CanGetPropertyMap(int index)
		{
			return CanGetProperty<IPropertyMap>(index);
		}

		public virtual IPropertyList GetPropertyList(int index)
		{
			return GetProperty<IPropertyList>(index);
		}
		/// <summary>
		/// Mirrors SetNewPropertyMap for nested lists, using NewPropertyList.
		/// </summary>
		public virtual IPropertyList SetNewPropertyList(int index)
		{
			IPropertyList list = NewPropertyList();
			SetProperty(index, list);
			return list;
		}
		public virtual IPropertyList InsertNewPropertyList(int index)
		{
			var list = NewPropertyList();
			InsertProperty(index, list);
			return list;
		}
		public virtual IPropertyList AddNewPropertyList()
		{
			IPropertyList list = NewPropertyList();
			AddProperty(list);
			return list;
		}
		public virtual bool CanGetPropertyList(int index)
		{
			return CanGetProperty<IPropertyList>(index);
		}

		/// <summary>
		/// Built on the first call and kept in _boolList, so every later call returns the same
		/// wrapper.
		/// </summary>
		public virtual IList<bool> AsBoolList()
		{
			return _boolList ?? (_boolList = NewWrapperBoolList(this));
		}
		/// <summary>
		/// The int, double and long views follow the same build-once pattern as AsBoolList.
		/// </summary>
		public virtual IList<int> AsIntList()
		{
			return _intList ?? (_intList = NewWrapperIntList(this));
		}
		public virtual IList<double> AsDoubleList()
		{
			return _doubleList ?? (_doubleList = NewWrapperDoubleList(this));
		}
		public virtual IList<long> AsLongList()
		{
			return _longList ?? (_longList = NewWrapperLongList(this));
		}
		public virtual IList<string> AsStringList()
		{
			return _stringList ?? (NewWrapperStringList(this));
		}
		public virtual IList<byte[]> AsBinaryList()
		{
			return _binaryList ?? (NewWrapperBinaryList(this));
		}

		/// <summary>
		/// Default views call this object's public typed accessors, so each element read or written
		/// passes through the subclass hooks; PropertyList overrides these factories to wrap its
		/// raw list instead.
		/// </summary>
		protected virtual IList<bool> NewWrapperBoolList(IPropertyList innerList)
		{
			return new BoolPropertyList(innerList);
		}
		protected virtual IList<int> NewWrapperIntList(IPropertyList innerList)
		{
			return new IntPropertyList(innerList);
		}
		protected virtual IList<double> NewWrapperDoubleList(IPropertyList innerList)
		{
			return new DoublePropertyList(innerList);
		}
		protected virtual IList<long> NewWrapperLongList(IPropertyList innerList)
		{
			return new LongPropertyList(innerList);
		}
		protected virtual IList<byte[]> NewWrapperBinaryList(IPropertyList innerList)
		{
			return new BinaryPropertyList(innerList);
		}
		protected virtual IList<string> NewWrapperStringList(IPropertyList innerList)
		{
			return new StringPropertyList(innerList);
		}

		/// <summary>
		/// Non-generic enumeration reuses the PropertyListEntry enumerator, so entries come back
		/// boxed as object.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
