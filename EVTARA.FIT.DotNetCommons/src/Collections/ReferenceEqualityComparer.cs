/*
 * Compares reference-type instances by identity: Equals uses reference equality, and GetHashCode
 * uses RuntimeHelpers.GetHashCode, so any Equals or GetHashCode overrides on T are bypassed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ReferenceEqualityComparer<T> : EqualityComparer<T> where T : class
    {
        private static IEqualityComparer<T> _defaultComparer;
        public static IEqualityComparer<T> Instance
        {
            // Created lazily on first access and then reused.
            get { return _defaultComparer ?? (_defaultComparer = new ReferenceEqualityComparer<T>()); }
        }
        
        public override bool Equals(T x, T y)
        {
            return x == y;
        }

        public override int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
