/*
 * Compares strings for equality without regard to case by lowering both with one culture, the
 * invariant culture unless another is given, so it can serve as the key comparer of a Dictionary
 * or HashSet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        private CultureInfo _cultureInfo;

        public CaseInsensitiveStringComparer(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        public CaseInsensitiveStringComparer()
            : this(CultureInfo.InvariantCulture)
        { }

        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
                return true;
            else if (x == null && y != null)
                return false;
            else if (x != null && y == null)
                return false;

            return x.ToLower(_cultureInfo) == y.ToLower(_cultureInfo);
        }

        public int GetHashCode(string obj)
        {
            int hashCode = 0;
            // A null string hashes to 0, matching Equals treating two nulls as equal, and hashing
            // the lowered text gives strings that Equals calls equal the same hash code.
            if (obj != null)
                hashCode = obj.ToLower(_cultureInfo).GetHashCode();
            return hashCode;
        }
    }
}
