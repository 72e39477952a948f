using System;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Represents an immutable range between a Min and Max
    /// </summary>
    /// <typeparam name="T">Type of range extents; must be comparable</typeparam>
    public class Range<T> where T : IComparable<T>
    {
        protected T _min;
        protected T _max;

        /// <summary>
        /// The bounds are not checked for order. A range with min greater than max can be built,
        /// and IsValid reports it.
        /// </summary>
        public Range(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public T Min
        {
            get { return _min; }
        }

        public T Max
        {
            get { return _max; }
        }

        /// <summary>
        /// Get the string representation of the range
        /// </summary>
        /// <returns>String rep of range</returns>
        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Min, Max);
        }

        /// <summary>
        /// Is the range a valid range
        /// </summary>
        /// <returns>if the range is valid</returns>
        public bool IsValid()
        {
            // For reference types, a null Min throws here and in ContainsValue.
            return Min.CompareTo(Max) <= 0;
        }

        public bool ContainsValue(T value)
        {
            // Both ends are inclusive, so [1 - 5] contains 1 and 5. An inverted range contains no
            // value.
            return (Min.CompareTo(value) <= 0) && (value.CompareTo(Max) <= 0);
        }

        public bool ContainsRange(Range<T> other)
        {
            // If either range is inverted, the result is false.
            return IsValid() && other.IsValid() &&
                ContainsValue(other.Min) && ContainsValue(other.Max);
        }
    }

    /// <summary>
    /// A mutable range class
    /// </summary>
    public class MutableRange<T> : Range<T> where T : IComparable<T>
    {
        public MutableRange(T min, T max): base(min, max)
        {}

        /// <summary>
        /// Both bounds start as default(T). For int this is [0 - 0]. For reference types the bounds
        /// are null until set.
        /// </summary>
        public MutableRange() : base(default(T), default(T)) { }

        /// <summary>
        /// Set the minimum value
        /// </summary>
        public T Minimum
        {
            // The setters are write-only, and values are read back through Min and Max. Setting
            // one bound at a time can leave the range inverted until the other is set.
            set { _min = value; }
        }

        /// <summary>
        /// Set the maximum value
        /// </summary>
        public T Maximum
        {
            set { _max = value; }
        }
    }
}
