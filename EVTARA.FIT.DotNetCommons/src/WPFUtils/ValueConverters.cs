/*
 * Collects WPF binding converters for arithmetic, string, boolean, equality and visibility
 * conversions, plus two converters that hand the work to event handlers. ValueConverters holds
 * shared instances of the stateless converters; the callback converters, which carry their own
 * handlers, have none. Several converters are built on others through those instances:
 * BoolNandMulti negates BoolAndMulti, NotEqualsMulti negates EqualsMulti, and BoolAndOrMulti hands
 * all but its first value to BoolOrMulti. The equality-based converters all compare through
 * ValueConverters.ItemsAreEqual. Numeric converters cast inputs to double and read a numeric
 * parameter either as a double or as text parsed with double.Parse.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// The converter types defined in this file that have an instance here keep no fields, so one
    /// instance can serve every binding at once.
    /// </summary>
    public static class ValueConverters
    {
        //Singleton objects for convertes. to cut down on the amount of objects constructed.
        public static readonly AdditionValueConverter Addition = new AdditionValueConverter();
        public static readonly MaximumValueConverter MaxValue = new MaximumValueConverter();
        public static readonly AppendStringValueConverter AppendString = new AppendStringValueConverter();
        public static readonly PrependStringValueConverter PrependString = new PrependStringValueConverter();
        public static readonly VisibilityConverter Visibility = new VisibilityConverter();
        public static readonly BoolInverterConverter BoolInverter = new BoolInverterConverter();
        public static readonly ObjectEqualityConverter ObjectEquality = new ObjectEqualityConverter();
        public static readonly ObjectInequalityConverter ObjectInequality = new ObjectInequalityConverter();
        public static readonly BoolAndMultiConverter BoolAndMulti = new BoolAndMultiConverter();
        public static readonly BoolNandMultiConverter BoolNandMulti = new BoolNandMultiConverter();
        public static readonly BoolOrMultiConverter BoolOrMulti = new BoolOrMultiConverter();
        public static readonly NullableBoolConverter NullableBool = new NullableBoolConverter();
        public static readonly StringConcatMultiConverter StringConcat = new StringConcatMultiConverter();
        public static readonly EqualsMultiConverter EqualsMulti = new EqualsMultiConverter();
        public static readonly NotEqualsMultiConverter NotEqualsMulti = new NotEqualsMultiConverter();
        public static readonly LargestValueMultiConverter LargestValueMulti = new LargestValueMultiConverter();
        public static readonly AdditionMultiConverter AdditionMulti = new AdditionMultiConverter();
        public static readonly BoolAndOrMultiConverter BoolAndOrMulti = new BoolAndOrMultiConverter();
        public static readonly MultiplyMultiConverter MultiplyMulti = new MultiplyMultiConverter();

        //Utility function for comparing bound values.
        //  the Equals and Operator Equals (==) do not play very well together sometimes (strings, double, etc...)
        public static bool ItemsAreEqual(object o1, object o2)
        {
            //add only the ones on types we really care about.
            if ((o1 is string) &&
                (o2 is string))
            {
                // Two boxed values of the same listed type are compared by value. Example: two
                // separate boxes holding 5 give true here, while plain object == on the boxes
                // would compare references and give false.
                return ((string)o1) == ((string)o2);
            }
            else if ((o1 is double) &&
                (o2 is double))
            {
                // The double comparison is exact, and NaN never equals itself.
                return (double)o1 == (double)o2;
            }
            else if ((o1 is int) &&
                (o2 is int))
            {
                return (int)o1 == (int)o2;
            }
            else if ((o1 is bool) &&
                (o2 is bool))
            {
                return (bool)o1 == (bool)o2;
            }
            if ((o1 is Enum) &&
                (o2 is Enum))
            {
                // Enum.Equals is true only for the same enum type and value, so a boxed enum never
                // equals its underlying number.
                return ((Enum)o1).Equals(o2);
            }

            // Every other pairing falls to reference equality, including mixed types such as 5 and
            // 5.0. Two nulls give true; one null gives false.
            return o1 == o2;
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class AdditionValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is neither double nor string, or none at all, adds 0. Text is
            // parsed with double.Parse, which uses the thread's current culture rather than the
            // culture argument.
            double convertVal = 0;

            if (parameter is double)
            {
                convertVal = (double)parameter;
            }
            else if (parameter is string)
            {
                convertVal = double.Parse((string)parameter);
            }

            // The value must be a boxed double; an int or null makes the cast throw. Example:
            // value 20 with parameter "5" gives 25.
            return (double)value + convertVal;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double convertVal = 0;

            if (parameter is double)
            {
                convertVal = (double)parameter;
            }
            else if (parameter is string)
            {
                convertVal = double.Parse((string)parameter);
            }

            // Subtracts the same parameter, so a two-way binding round-trips: 25 with parameter
            // "5" goes back to 20.
            return (double)value - convertVal;
        }
    }

    [ValueConversion(typeof(Visibility), typeof(bool))]
    public class VisibilityConverter : IValueConverter
    {
        //converts a visibiity object to a bool.  if the parameter is present, and a bool, it will
        //invert the calculated bool if false.
        //if the value is not a visiblity, convertback will be done
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: Visible with no parameter gives true. With parameter "False" it gives
            // false, because the result is true == false. A parameter of true, or one that is
            // neither bool nor string, leaves the result unchanged.
            if (value is Visibility)
            {
                Visibility visibilityValue = (Visibility)value;
                bool boolValue = false;
                switch (visibilityValue)
                {
                    case Visibility.Collapsed:
                    case Visibility.Hidden: boolValue = false; break;
                    case Visibility.Visible: boolValue = true; break;
                    // Any value outside the three named members counts as visible.
                    default: boolValue = true; break;
                }
                if (parameter != null)
                {
                    bool invert = true;

                    if (parameter is bool)
                        invert = (bool)parameter;
                    else if (parameter is string)
                        invert = bool.Parse((string)parameter);

                    boolValue = (boolValue == invert);
                }
                return boolValue;
            }
            else
            {
                // A non-Visibility value is treated as a bool and turned into a Visibility, so the
                // same converter works bound in either direction. A value that is not a bool makes
                // the cast in ConvertBack throw.
                return this.ConvertBack(value, targetType, parameter, culture);
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: false with parameter "False" becomes true and gives Visible. False alone
            // gives Collapsed, never Hidden.
            bool boolValue = (bool)value;

            if (parameter != null)
            {
                bool invert = true;

                if (parameter is bool)
                    invert = (bool)parameter;
                else if (parameter is string)
                    invert = bool.Parse((string)parameter);

                boolValue = (boolValue == invert);
            }

            if (boolValue)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Carries one conversion to a callback handler. The inputs are read-only, and the handler
    /// reports its answer through ConvertedValue.
    /// </summary>
    public class ValueConverterCallbackArgs : EventArgs
    {
        public ValueConverterCallbackArgs(object value, Type targetType, object parameter, CultureInfo culture)
        {
            this.Value = value;
            this.TargetType = targetType;
            this.Parameter = parameter;
            this.Culture = culture;

            // Starts equal to Value, so a handler that leaves ConvertedValue alone turns the
            // conversion into a pass-through.
            this.ConvertedValue = this.Value;
        }

        public object Value
        {
            get;
            private set;
        }
        public Type TargetType
        {
            get;
            private set;
        }
        public object Parameter
        {
            get;
            private set;
        }
        public CultureInfo Culture
        {
            get;
            private set;
        }

        public object ConvertedValue
        {
            get;
            set;
        }

    }

    public class CallbackValueConverter : IValueConverter
    {
        public event EventHandler<ValueConverterCallbackArgs> ConvertCallback;
        public event EventHandler<ValueConverterCallbackArgs> ConvertBackCallback;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every handler on the event receives the same args object, so with several handlers
            // the last one to set ConvertedValue decides the result. Without a handler the value
            // passes through unchanged.
            if (ConvertCallback != null)
            {
                ValueConverterCallbackArgs args = new ValueConverterCallbackArgs(value, targetType, parameter, culture);
                ConvertCallback(this, args);
                // Returns whatever the handlers left in ConvertedValue, including null.
                return args.ConvertedValue;
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConvertBackCallback != null)
            {
                ValueConverterCallbackArgs args = new ValueConverterCallbackArgs(value, targetType, parameter, culture);
                ConvertBackCallback(this, args);
                return args.ConvertedValue;
            }
            else
            {
                return value;
            }
        }
    }

    public class MutliValueConverterCallbackArgs : EventArgs
    {
        public MutliValueConverterCallbackArgs(object [] values, Type targetType, object parameter, CultureInfo culture)
        {
            this.Values = values;
            this.TargetType = targetType;
            this.Parameter = parameter;
            this.Culture = culture;
        }

        public object[] Values
        {
            get;
            private set;
        }
        public Type TargetType
        {
            get;
            private set;
        }
        public object Parameter
        {
            get;
            private set;
        }
        public CultureInfo Culture
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike ValueConverterCallbackArgs, this is not preset from the inputs, so a handler that
        /// does not set it yields null.
        /// </summary>
        public object ConvertedValue
        {
            get;
            set;
        }

    }
    public class CallbackMultiValueConverter : IMultiValueConverter
    {
        public event EventHandler<MutliValueConverterCallbackArgs> ConvertCallback;

        public object  Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConvertCallback != null)
            {
                MutliValueConverterCallbackArgs args = new MutliValueConverterCallbackArgs(values, targetType, parameter, culture);
                ConvertCallback(this, args);
                return args.ConvertedValue;
            }
            else
            {
                // With no handler the result is null, not one of the inputs.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class MaximumValueConverter : IValueConverter
    {
        /// <summary>
        /// Returns the larger of the value and the parameter. With value 10 and parameter "15",
        /// the result is 15. A missing or other-typed parameter leaves the value as is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is double)
            {
                // Example: value 10 with parameter 4.0 stays 10. The value must be a boxed double
                // in every branch, or the cast throws.
                return Math.Max((double)value, (double)parameter);
            }
            else if (parameter is string)
            {
                return Math.Max((double)value, double.Parse((string)parameter));
            }

            return (double)value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class AppendStringValueConverter : IValueConverter
    {
        /// <summary>
        /// Appends the parameter to the value's text. With value "10" and parameter " mm", the
        /// result is "10 mm".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or parameter contributes empty text, so null with " mm" gives " mm".
            return ((value == null) ? "" : value.ToString()) + ((parameter == null) ? "" : parameter.ToString());
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverses Convert by removing the same text from the end.
            string text = (value == null) ? "" : value.ToString();
            string suffix = (parameter == null) ? "" : parameter.ToString();

            // An empty suffix, or text that does not end with it, comes back unchanged. The result
            // is always a string, whatever type the target expects. Example: "10 mm" with " mm"
            // gives "10".
            if (suffix.Length > 0 && text.EndsWith(suffix))
            {
                return text.Substring(0, text.Length - suffix.Length);
            }
            return text;
        }
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class PrependStringValueConverter : IValueConverter
    {
        /// <summary>
        /// Puts the parameter in front of the value's text. With value "10" and parameter "# ",
        /// the result is "# 10".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter or value contributes empty text, so "10" with no parameter stays
            // "10".
            return ((parameter == null) ? "" : parameter.ToString()) + ((value == null) ? "" : value.ToString());
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverses Convert by removing the same text from the start.
            string text = (value == null) ? "" : value.ToString();
            string prefix = (parameter == null) ? "" : parameter.ToString();

            // Example: "# 10" with "# " gives "10"; text without the prefix comes back unchanged.
            if (prefix.Length > 0 && text.StartsWith(prefix))
            {
                return text.Substring(prefix.Length);
            }
            return text;
        }
    }

    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolInverterConverter : IValueConverter
    {
        /// <summary>
        /// Negates the value in both directions. The value must be a bool or the cast throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so ConvertBack mirrors Convert.
            return !(bool)value;
        }
    }

    [ValueConversion(typeof(object), typeof(bool))]
    public class ObjectEqualityConverter : IValueConverter
    {
        /// <summary>
        /// True when the value equals the parameter, compared with ValueConverters.ItemsAreEqual.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A ConverterParameter set as a XAML attribute arrives as a string. It therefore only
            // matches a string value. Example: an int property of 3 against parameter "3" gives
            // false, because the types differ and reference equality applies.
            return ValueConverters.ItemsAreEqual(value, parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(object), typeof(bool))]
    public class ObjectInequalityConverter : IValueConverter
    {
        /// <summary>
        /// True when the value differs from the parameter; the negation of ObjectEqualityConverter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !ValueConverters.ItemsAreEqual(value, parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolAndMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// True when every value is a true bool. Unset or non-bool values count as false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Stops at the first value that is not a true bool. An empty array has nothing to fail
            // and gives true.
            foreach (object value in values)
            {
                if (!(value is bool) || !(bool)value)
                {
                    return false;
                }
            }
            return true;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolNandMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// The negation of BoolAndMultiConverter: false only when every value is a true bool.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Goes through the shared BoolAndMulti instance, so an empty array gives false.
            return !(bool)ValueConverters.BoolAndMulti.Convert(values, targetType, parameter, culture);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolOrMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// True when at least one value is a true bool. Unset or non-bool values count as false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns at the first true bool; an empty array gives false.
            foreach (object value in values)
            {
                if ((value is bool) && (bool)value)
                {
                    return true;
                }
            }
            return false;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolAndOrMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// The first value AND-ed with the OR of the rest: true when the first value is a true
        /// bool and at least one of the others is too. With a single value, that value decides.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: [true, false, true] passes this check, and the rest [false, true] gives
            // true. [false, true] stops here with false, as does an empty array.
            if (values.Length == 0 || !(values[0] is bool) || !(bool)values[0])
            {
                return false;
            }
            if (values.Length == 1)
            {
                return true;
            }

            // Copies all values but the first so BoolOrMulti sees only the alternatives.
            object[] rest = new object[values.Length - 1];
            Array.Copy(values, 1, rest, 0, rest.Length);
            return ValueConverters.BoolOrMulti.Convert(rest, targetType, parameter, culture);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class StringConcatMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Joins the values' text, with the parameter, if given, as the separator. Null and unset
        /// values add empty text.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] texts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Example: ["a", null, 3] with parameter ", " gives "a, , 3". An empty slot keeps
                // its place between separators, and no parameter joins with no separator.
                texts[i] = (values[i] == null || values[i] == DependencyProperty.UnsetValue) ? "" : values[i].ToString();
            }
            return string.Join((parameter == null) ? "" : parameter.ToString(), texts);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class EqualsMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// True when all values equal the first, compared with ValueConverters.ItemsAreEqual.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is compared with the first, not with its neighbour. With zero or one
            // value the loop never runs and the result is true.
            for (int i = 1; i < values.Length; i++)
            {
                if (!ValueConverters.ItemsAreEqual(values[0], values[i]))
                {
                    return false;
                }
            }
            return true;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NotEqualsMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// The negation of EqualsMultiConverter: true when any value differs from the first.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Because EqualsMulti gives true for zero or one value, this gives false for them.
            return !(bool)ValueConverters.EqualsMulti.Convert(values, targetType, parameter, culture);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class LargestValueMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the largest of the double values; values of other types are skipped. With no
        /// double value at all, the result is 0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // NegativeInfinity marks that no double was seen, so input made only of negative
            // infinity also yields 0. A NaN value makes Math.Max return NaN from then on. Boxed
            // ints are skipped, not converted.
            double largest = double.NegativeInfinity;
            foreach (object value in values)
            {
                if (value is double)
                {
                    largest = Math.Max(largest, (double)value);
                }
            }
            return double.IsNegativeInfinity(largest) ? 0.0 : largest;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class AdditionMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Adds up the double values and the parameter, read as in AdditionValueConverter. Values
        /// of other types are skipped.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter seeds the sum; without it the sum starts at 0. Boxed ints count as
            // another type and are skipped. Example: values [2.0, "x", 3.5] with parameter "1"
            // give 6.5.
            double sum = 0;

            if (parameter is double)
            {
                sum = (double)parameter;
            }
            else if (parameter is string)
            {
                sum = double.Parse((string)parameter);
            }

            foreach (object value in values)
            {
                if (value is double)
                {
                    sum += (double)value;
                }
            }
            return sum;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MultiplyMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Multiplies the double values together and by the parameter, if given as a double or as
        /// text. Values of other types are skipped.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter replaces the starting 1, so a parameter of 0 gives 0 whatever the
            // values. With no double values and no parameter the result is 1. Example: [2.0, 4.0]
            // with "0.5" gives 4.
            double product = 1;

            if (parameter is double)
            {
                product = (double)parameter;
            }
            else if (parameter is string)
            {
                product = double.Parse((string)parameter);
            }

            foreach (object value in values)
            {
                if (value is double)
                {
                    product *= (double)value;
                }
            }
            return product;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
