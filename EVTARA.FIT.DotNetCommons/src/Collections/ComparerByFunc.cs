/*
 * Adapts a delegate to IComparer<T>, so code taking a comparer, such as BinarySearch or
 * SortedInsert, can be given a lambda; a null delegate is rejected when the comparer is built.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ComparerByFunc<T> : IComparer<T>
    {
        private Func<T, T, int> _compareFunc;

        public ComparerByFunc(Func<T, T, int> compareFunc)
        {
            if (compareFunc == null)
                throw new ArgumentNullException("compareFunc");
            _compareFunc = compareFunc;
        }

        #region IComparer<T> Members

        public int Compare(T x, T y)
        {
            return _compareFunc(x, y);
        }

        #endregion
    }
}
