using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Provies a smarter equality comparer than the default,
    /// which does NOT consider the type of the objects
    /// 
    /// If passed objects are numeric types they can be validly
    /// compared _if_ each is convertable to a double.
    /// </summary>
    public class SpecificEqualityComparer : IEqualityComparer<object>
    {
        public static readonly SpecificEqualityComparer Instance = new SpecificEqualityComparer();

        /// <summary>
        /// Is a type a number type amenable to comparison via conversion to double
        /// </summary>
        /// <param name="t">type to check</param>
        /// <returns>true if the type is numeric</returns>
        internal static bool IsNumberType(Type t)
        {
            bool isNumType = false;
            TypeCode tc = System.Type.GetTypeCode(t);
            switch (tc)
            {
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    isNumType = true;
                    break;
            }
            return isNumType;
        }

        /// <summary>
        /// A number as a double; a char, which Convert.ToDouble refuses, gives its code.
        /// </summary>
        private static double ToDouble(object number)
        {
            return number is char ? (char)number : Convert.ToDouble(number);
        }

        public bool Equals(object x, object y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null != (y == null))
            {
                return false;
            }
            if( x is string && y is string )
            {
                return (string)x == (string)y;
            }
            if (IsNumberType(x.GetType()) && IsNumberType(y.GetType()))
            {
                return ToDouble(x) == ToDouble(y);
            }
            if (x is bool && y is bool)
            {
                return (bool)x == (bool)y;
            }
            if (x is Enum && y is Enum)
            {
                return ((Enum)x).Equals(y);
            }
            return x.Equals(y);
        }

        public int GetHashCode(object obj)
        {
            if (obj != null)
            {
                // Numbers that Equals finds equal, such as 1 and 1.0, hash alike.
                if (IsNumberType(obj.GetType()))
                {
                    return ToDouble(obj).GetHashCode();
                }
                return obj.GetHashCode();
            }
            //else
            return 0;
        }
    }
}
