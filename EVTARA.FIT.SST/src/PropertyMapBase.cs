/*
 * An abstract base for name-keyed property maps. Each typed GetX, SetX and CanGetX forwards to the
 * generic hooks GetProperty<T>, SetProperty<T> and CanGetProperty<T> with the matching type, so a
 * subclass supplies only storage and conversion. Nested containers come from the NewPropertyMap
 * and NewPropertyList factories and are stored through the same SetProperty hook. Unlike
 * PropertyListBase, there are no insert or add operations and no typed collection views.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	public abstract class PropertyMapBase : IPropertyMap
	{
		public abstract bool IsNull(string name);
		public abstract void SetNull(string name);
		public abstract bool HasProperty(string name);
		public abstract void ClearProperty(string name);
		public abstract IEnumerable<string> PropertyNames
		{
			get;
		}
		public abstract int PropertyCount
		{
			get;
		}
		public abstract SSTType GetPropertyType(string name);
		public abstract void ClearAll();
		public abstract bool IsReadOnly
		{
			get;
		}


		protected abstract T GetProperty<T>(string name);
		/// <summary>
		/// The write hook is generic, so the subclass sees the static type of each value (for
		/// example IPropertyMap from SetNewPropertyMap), and value types are passed without boxing.
		/// </summary>
		protected abstract void SetProperty<T>(string name, T value);
		/// <summary>
		/// Lets callers test whether GetProperty&lt;T&gt; would yield a T for the name before
		/// reading it.
		/// </summary>
		protected abstract bool CanGetProperty<T>(string name);
		protected abstract IPropertyMap NewPropertyMap();
		protected abstract IPropertyList NewPropertyList();

		public abstract IEnumerator<PropertyMapEntry> GetEnumerator();

		public virtual bool GetBool(string name)
		{
			return GetProperty<bool>(name);
		}
		public virtual void SetBool(string name, bool value)
		{
			SetProperty<bool>(name, value);
		}
		public virtual bool CanGetBool(string name)
		{
			return CanGetProperty<bool>(name);
		}

		public virtual int GetInt(string name)
		{
			return GetProperty<int>(name);
		}
		public virtual void SetInt(string name, int value)
		{
			SetProperty<int>(name, value);
		}
		public virtual bool CanGetInt(string name)
		{
			return CanGetProperty<int>(name);
		}

		public virtual double GetDouble(string name)
		{
			return GetProperty<double>(name);
		}
		public virtual void SetDouble(string name, double value)
		{
			SetProperty<double>(name, value);
		}
		public virtual bool CanGetDouble(string name)
		{
			return CanGetProperty<double>(name);
		}

		public virtual long GetLong(string name)
		{
			return GetProperty<long>(name);
		}
		public virtual void SetLong(string name, long value)
		{
			SetProperty<long>(name, value);
		}
		public virtual bool CanGetLong(string name)
		{
			return CanGetProperty<long>(name);
		}

		public virtual string GetString(string name)
		{
			return GetProperty<string>(name);
		}
		public virtual void SetString(string name, string value)
		{
			SetProperty<string>(name, value);
		}
		public virtual bool CanGetString(string name)
		{
			return CanGetProperty<string>(name);
		}

		/// <summary>
		/// Dates are handled as DateTimeOffset, matching PropertyListBase.
		/// </summary>
		public virtual DateTimeOffset GetDate(string name)
		{
			return GetProperty<DateTimeOffset>(name);

		}
		public virtual void SetDate(string name, DateTimeOffset value)
		{
			SetProperty<DateTimeOffset>(name, value);
		}
		public virtual bool CanGetDate(string name)
		{
			return CanGetProperty<DateTimeOffset>(name);
		}

		public virtual byte[] GetBinary(string name)
		{
			return GetProperty<byte[]>(name);
		}
		public virtual void SetBinary(string name, byte[] value)
		{
			SetProperty<byte[]>(name, value);
		}
		public virtual bool CanGetBinary(string name)
		{
			return CanGetProperty<byte[]>(name);
		}

		public virtual IPropertyMap GetPropertyMap(string name)
		{
			return GetProperty<IPropertyMap>(name);
		}
		/// <summary>
		/// Creates the map, stores it under name, then returns that same instance so the caller can
		/// fill it; whether those edits reach the stored value depends on how the subclass stores
		/// it.
		/// </summary>
		public virtual IPropertyMap SetNewPropertyMap(string name)
		{
			var map = NewPropertyMap();
			SetProperty<IPropertyMap>(name, map);
			return map;
		}
		public virtual bool CanGetPropertyMap(string name)
		{
			return CanGetProperty<IPropertyMap>(name);
		}

		public virtual IPropertyList GetPropertyList(string name)
		{
			return GetProperty<IPropertyList>(name);
		}
		/// <summary>
		/// Follows the same create-store-return order as SetNewPropertyMap, for a nested list.
		/// </summary>
		public virtual IPropertyList SetNewPropertyList(string name)
		{
			var list = NewPropertyList();
			SetProperty<IPropertyList>(name, list);
			return list;
		}
		public virtual bool CanGetPropertyList(string name)
		{
			return CanGetProperty<IPropertyList>(name);
		}

		#region IEnumerable Members

		/// <summary>
		/// Non-generic enumeration forwards to the PropertyMapEntry enumerator, so entries come
		/// back boxed as object.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
