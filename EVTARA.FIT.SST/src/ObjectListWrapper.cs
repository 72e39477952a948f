using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Wraps Category Lists for SST.
    /// </summary>
    /// <typeparam name="T">Type of Category to wrap.</typeparam>
    public class ObjectListWrapper<T> : IList<T>
    {
        private IList<object> _list;
        private SSTType _myListType;

        #region Constructor
        /// <summary>
        /// Creates a wrapper around an IList[object] for easy type queries.
        /// </summary>
        /// <param name="innerList">IList[object] to convert to type queries.</param>
        public ObjectListWrapper(IList<object> innerList)
        {
            if (innerList == null)
            {
                throw new ArgumentNullException("innerList");
            }

            // T is checked once here; only simple SST types are allowed, so maps and lists cannot
            // be viewed through this wrapper.
            this._myListType = SSTUtils.GetSSTType(typeof(T));
            // Must be around SSTCategories or predefined objects
            if (!SSTUtils.IsSimpleType(_myListType))
            {
                throw new NotSupportedException();
            }
            this._list = innerList;
        }
        #endregion

        #region IList<T> Members

        /// <summary>
        /// Compares with Equals on the left operand.
        /// </summary>
        private static bool AreEqual(object obj0, object obj1)
        {
            // EqualityComparer says that items that are null are not equal
            return (obj0 == null ? obj1 == null : obj0.Equals(obj1));
        }

        private int _IndexOf(object item)
        {
            // Items are compared as the indexer reads them, so a stored 5L matches an int 5.
            for (int i = 0; i < this._list.Count; i++)
            {
                if (AreEqual(item, this[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(T item)
        {
            return _IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        public void Insert(int index, T item)
        {
            this._list.Insert(index, item);
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            this._list.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the <see cref="T"/> at the specified index.
        /// </summary>
        /// <value></value>
        public T this[int index]
        {
            get
            {
                // Items already of type T are returned as-is; others are converted, and a failed
                // conversion yields default(T).
                if (this._list[index] is T)
                {
                    return (T)this._list[index];
                }
                else
                {
                    object o = SSTUtils.ConvertSimpleType(this._list[index], this._myListType);
                    if (o != null)
                    {
                        return (T)o;
                    }
                }
                return default(T);
            }
            set
            {
                // Values are written as given, with no conversion back to the underlying list's
                // form.
                this._list[index] = value;
            }
        }
        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        public void Add(T item)
        {
            this._list.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return !(IndexOf(item) == -1);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies only as many items as fit after arrayIndex, silently stopping at the array's
            // end instead of throwing.
            for (int i = 0; i < this._list.Count && (i + arrayIndex) < array.Length; i++)
            {
                array[i + arrayIndex] = this[i];
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get { return this._list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            get { return this._list.IsReadOnly; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public bool Remove(T item)
        {
            int i = this.IndexOf(item);
            if (i != -1)
            {
                this.RemoveAt(i);
            }
            return i != -1;
        }
        #endregion

        #region IEnumerable<T> Members
        /// <summary>
        /// Returns an enumerator that iterates through the list.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this.GetEnumerable().GetEnumerator();
        }

        private IEnumerable<T> GetEnumerable()
        {
            // Reads Count on every step, so items added or removed during enumeration change the
            // run rather than throwing.
            for (int i = 0; i < this._list.Count; i++)
            {
                yield return this[i];
            }
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerable().GetEnumerator();
        }

        #endregion
    }
}
