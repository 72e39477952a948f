/*
 * Typed IList<T> views over an IPropertyList for bool, double, int, string, long and byte[]
 * elements. Each view keeps only a reference to the inner list. It forwards the indexer, Insert,
 * Add, RemoveAt, Clear and Count to that list's matching members, so it holds no elements of its
 * own. Every change goes straight to the inner list, and every read comes from it. Enumeration is
 * delegated to PropertyListEnumerator<T> over the same list. PropertyListBase creates these views
 * from its AsXList methods by default.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Elements of other types still count and can be reached by index; reading one goes through
	/// GetBool, whose conversion decides whether it succeeds.
	/// </summary>
	public class BoolPropertyList : IList<bool>
	{
		/// <summary>
		/// Shared, not owned: several views and the owning list may point at the same
		/// IPropertyList.
		/// </summary>
		private IPropertyList _list;

		public BoolPropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<bool> Members

		public int IndexOf(bool item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, bool item)
		{
			// Goes through InsertBool, so the inner list applies its own conversion on the way in.
			_list.InsertBool(index, item);
		}

		public void RemoveAt(int index)
		{
			// Removes whatever element sits at index, of any type, since the inner list's RemoveAt
			// is untyped.
			_list.RemoveAt(index);
		}

		public bool this[int index]
		{
			get
			{
				// With a PropertyList inner list, a null slot reads as false here because its
				// GetProperty returns default(bool).
				return _list.GetBool(index);
			}
			set
			{
				_list.SetBool(index, value);
			}
		}

		#endregion

		#region ICollection<bool> Members

		public void Add(bool item)
		{
			_list.AddBool(item);
		}

		public void Clear()
		{
			// Empties the whole inner list, including elements of other types, not just the bool
			// ones.
			_list.Clear();
		}

		public bool Contains(bool item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(bool[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			// Counts every element of the inner list, not only those readable as bool.
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(bool item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<bool> Members

		public IEnumerator<bool> GetEnumerator()
		{
			// Each call builds a fresh enumerator over the inner list.
			return new PropertyListEnumerator<bool>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<bool>(this._list);
		}

		#endregion
	}

	/// <summary>
	/// Double view forwarding through GetDouble, SetDouble, InsertDouble and AddDouble, under the
	/// same pass-through rules as BoolPropertyList.
	/// </summary>
	public class DoublePropertyList : IList<double>
	{
		private IPropertyList _list;

		public DoublePropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<double> Members

		public int IndexOf(double item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, double item)
		{
			_list.InsertDouble(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public double this[int index]
		{
			get
			{
				// With a PropertyList inner list, a null slot reads as 0.0.
				return _list.GetDouble(index);
			}
			set
			{
				_list.SetDouble(index, value);
			}
		}

		#endregion

		#region ICollection<double> Members

		public void Add(double item)
		{
			_list.AddDouble(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(double item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(double[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(double item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<double> Members

		public IEnumerator<double> GetEnumerator()
		{
			return new PropertyListEnumerator<double>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<double>(this._list);
		}

		#endregion
	}

	/// <summary>
	/// Int view with the same pass-through rules as BoolPropertyList: only index-based members
	/// are backed.
	/// </summary>
	public class IntPropertyList : IList<int>
	{
		private IPropertyList _list;

		public IntPropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<int> Members

		public int IndexOf(int item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, int item)
		{
			_list.InsertInt(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public int this[int index]
		{
			get
			{
				// A null slot in a PropertyList reads as 0, the same as a stored zero; check
				// IsNull on the inner list to tell them apart.
				return _list.GetInt(index);
			}
			set
			{
				_list.SetInt(index, value);
			}
		}

		#endregion

		#region ICollection<int> Members

		public void Add(int item)
		{
			_list.AddInt(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(int item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(int[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(int item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<int> Members

		public IEnumerator<int> GetEnumerator()
		{
			return new PropertyListEnumerator<int>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<int>(this._list);
		}

		#endregion
	}

	/// <summary>
	/// String view with the same pass-through rules as BoolPropertyList: only index-based
	/// members are backed.
	/// </summary>
	public class StringPropertyList : IList<string>
	{
		private IPropertyList _list;

		public StringPropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<string> Members

		public int IndexOf(string item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, string item)
		{
			_list.InsertString(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public string this[int index]
		{
			get
			{
				// A null slot comes back as null, since default(string) is null in PropertyList's
				// GetProperty.
				return _list.GetString(index);
			}
			set
			{
				_list.SetString(index, value);
			}
		}

		#endregion

		#region ICollection<string> Members

		public void Add(string item)
		{
			_list.AddString(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(string item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(string[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(string item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<string> Members

		/// <summary>
		/// Yields elements through PropertyListEnumerator&lt;string&gt;, over the same inner list
		/// the indexer reads.
		/// </summary>
		public IEnumerator<string> GetEnumerator()
		{
			return new PropertyListEnumerator<string>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<string>(this._list);
		}

		#endregion
	}

	/// <summary>
	/// Long view forwarding through GetLong, SetLong, InsertLong and AddLong; an int view and a
	/// long view over one list reach the same elements, each through its own typed getter.
	/// </summary>
	public class LongPropertyList : IList<long>
	{
		private IPropertyList _list;

		public LongPropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<long> Members

		public int IndexOf(long item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, long item)
		{
			_list.InsertLong(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public long this[int index]
		{
			get
			{
				return _list.GetLong(index);
			}
			set
			{
				_list.SetLong(index, value);
			}
		}

		#endregion

		#region ICollection<long> Members

		public void Add(long item)
		{
			_list.AddLong(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(long item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(long[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(long item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<long> Members

		public IEnumerator<long> GetEnumerator()
		{
			return new PropertyListEnumerator<long>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<long>(this._list);
		}

		#endregion
	}

	/// <summary>
	/// Byte-array view forwarding through GetBinary, SetBinary, InsertBinary and AddBinary.
	/// </summary>
	public class BinaryPropertyList : IList<byte[]>
	{
		private IPropertyList _list;

		public BinaryPropertyList(IPropertyList innerList)
		{
			this._list = innerList;
		}

		#region IList<byte[]> Members

		public int IndexOf(byte[] item)
		{
			throw new NotImplementedException();
		}

		public void Insert(int index, byte[] item)
		{
			_list.InsertBinary(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public byte[] this[int index]
		{
			get
			{
				// With a PropertyList inner list, a null slot reads as null; any other value is
				// converted to byte[] by that list's converter.
				return _list.GetBinary(index);
			}
			set
			{
				_list.SetBinary(index, value);
			}
		}

		#endregion

		#region ICollection<byte[]> Members

		public void Add(byte[] item)
		{
			// Appends at the end of the inner list through AddBinary, so Count grows by one.
			_list.AddBinary(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(byte[] item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(byte[][] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return this._list.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(byte[] item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<byte[]> Members

		public IEnumerator<byte[]> GetEnumerator()
		{
			return new PropertyListEnumerator<byte[]>(this._list);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<byte[]>(this._list);
		}

		#endregion
	}
}
