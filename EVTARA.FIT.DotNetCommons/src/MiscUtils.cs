using System;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Small helpers for strings, enums and casts.
    /// </summary>
    public static class MiscUtils
    {
        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// True for null, empty or only white space.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// The value's ToString(), or an empty string for null.
        /// </summary>
        public static string TryToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static T Cast<T>(object value)
        {
            return (T)value;
        }

        /// <summary>
        /// The enum value's name qualified by its type's full name, e.g. "Namespace.Color.Red".
        /// </summary>
        public static string FullName(Enum value)
        {
            return value.GetType().FullName + "." + value.ToString();
        }

        public static string ToInvariantString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
