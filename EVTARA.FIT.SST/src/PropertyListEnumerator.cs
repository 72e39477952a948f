using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Enumerates an IPropertyList as values of one simple type, read through the list's typed
	/// getter at each index; Count is read on every step.
	/// </summary>
	public class PropertyListEnumerator<T> : IEnumerator<T>
	{
		private IPropertyList _list;
		private SSTType _type;
		private int _index = -1;

		public PropertyListEnumerator(IPropertyList list)
		{
			this._list = list;
			this._type = SSTUtils.GetSSTType(typeof(T));
		}

		public T Current
		{
			get
			{
				switch (_type)
				{
					case SSTType.Bool:
						return (T)(object)_list.GetBool(_index);
					case SSTType.Int:
						return (T)(object)_list.GetInt(_index);
					case SSTType.Long:
						return (T)(object)_list.GetLong(_index);
					case SSTType.Double:
						return (T)(object)_list.GetDouble(_index);
					case SSTType.String:
						return (T)(object)_list.GetString(_index);
					case SSTType.Binary:
						return (T)(object)_list.GetBinary(_index);
					default:
						throw new NotSupportedException();
				}
			}
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			_index++;
			return _index < _list.Count;
		}

		public void Reset()
		{
			_index = -1;
		}

		public void Dispose()
		{
		}
	}
}
