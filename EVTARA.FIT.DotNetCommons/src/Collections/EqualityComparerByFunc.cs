/*
 * Builds an IEqualityComparer<T> from delegates: one deciding equality and one producing hash
 * codes, either of which may be left null. Equals uses the comparison delegate when set and
 * otherwise compares hash codes; GetHashCode needs the hash delegate and throws without it.
 */
using System;
using System.Collections.Generic;


namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Allows you to specify an equality comparison without creating a class
    /// </summary>
    public class EqualityComparerByFunc<T> : IEqualityComparer<T>
    {
        #region static EqualityComparer<T> Get
        /// <summary>
        /// Way of instantiating an equality comparer with just one predicate
        /// </summary>
        /// <param name="comparisonFunc"></param>
        /// <returns></returns>
        public static IEqualityComparer<T> Get(Func<T, T, bool> comparisonFunc)
        {
            return new EqualityComparerByFunc<T>(comparisonFunc);
        }

        /// <summary>
        /// Way of instantiating an equality comparer with just one predicate
        /// </summary>
        /// <param name="comparisonFunc"></param>
        /// <returns></returns>
        public static IEqualityComparer<T> Get(Func<T, int> hashCodeFunc)
        {
            return new EqualityComparerByFunc<T>(hashCodeFunc);
        }
        #endregion

        public EqualityComparerByFunc()
        {
            // With no delegates, Equals reports every pair as unequal, and GetHashCode throws, so
            // this comparer cannot be used by hashing collections until HashCodeFunc is set.
            this.ComparisonFunc = delegate (T a, T b) { return false; };
        }

        public EqualityComparerByFunc(Func<T, T, bool> comparisonFunc)
        {
            this.ComparisonFunc = comparisonFunc;
        }

        public EqualityComparerByFunc(Func<T, int> hashCodeFunc)
        {
            // With only a hash function, Equals compares hash codes, so two different values whose
            // hash codes collide count as equal.
            this.HashCodeFunc = hashCodeFunc;
        }

        public EqualityComparerByFunc(Func<T, T, bool> comparisonFunc, Func<T, int> hashCodeFunc)
        {
            this.ComparisonFunc = comparisonFunc;
            this.HashCodeFunc = hashCodeFunc;
        }

        public Func<T, T, bool> ComparisonFunc
        {
            get;
            set;
        }

        public Func<T, int> HashCodeFunc
        {
            get;
            set;
        }

        #region IEqualityComparer<T> Members

        public bool Equals(T x, T y)
        {
            if (this.ComparisonFunc != null)
            {
                return (this.ComparisonFunc(x, y));
            }
            // When neither delegate is set, this call to GetHashCode throws NotSupportedException.
            return (this.GetHashCode(x) == this.GetHashCode(y));
        }

        public int GetHashCode(T obj)
        {
            if (this.HashCodeFunc != null)
            {
                return (this.HashCodeFunc(obj));
            }
            // Dictionary, HashSet and Distinct all call GetHashCode, so a comparer given only a
            // comparison delegate fails as soon as one of them uses it.
            throw new NotSupportedException("No hash code function specified.");
        }

        #endregion
    }

}
