using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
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
                return ((string)o1) == ((string)o2);
            }
            else if ((o1 is double) &&
                (o2 is double))
            {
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
            // Enums compare by Equals, so the same enum type and value match even when boxed
            // separately.
            if ((o1 is Enum) &&
                (o2 is Enum))
            {
                return ((Enum)o1).Equals(o2);
            }

            // Other types, and mixed pairs such as int with double, fall back to reference
            // equality.
            return o1 == o2;
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class AdditionValueConverter : IValueConverter
    {
        /// <summary>
        /// Adds the parameter to the value. With value 10 and parameter "5", the result is 15. A
        /// missing or other-typed parameter adds 0, and value must be a boxed double or the cast
        /// throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double convertVal = 0;

            if (parameter is double)
            {
                convertVal = (double)parameter;
            }
            else if (parameter is string)
            {
                // Parsed with the current culture, not the culture argument.
                convertVal = double.Parse((string)parameter);
            }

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

            // Reverses Convert by subtracting the same parameter.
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
            if (value is Visibility)
            {
                Visibility visibilityValue = (Visibility)value;
                bool boolValue = false;
                switch (visibilityValue)
                {
                    case Visibility.Collapsed:
                    case Visibility.Hidden: boolValue = false; break;
                    case Visibility.Visible: boolValue = true; break;
                    default: boolValue = true; break;
                }
                if (parameter != null)
                {
                    // A null parameter leaves the result as is. A true parameter also leaves it as
                    // is, since the result equals boolValue == true. Only false inverts it, and a
                    // parameter of another type counts as true.
                    bool invert = true;

                    if (parameter is bool)
                        invert = (bool)parameter;
                    else if (parameter is string)
                        invert = bool.Parse((string)parameter);

                    // With boolValue true and invert false, the result is false: equality with
                    // false acts as a negation.
                    boolValue = (boolValue == invert);
                }
                return boolValue;
            }
            else
            {
                return this.ConvertBack(value, targetType, parameter, culture);
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool. A null or any other type makes the cast throw.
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
                // False maps to Collapsed rather than Hidden, so the element gives up its layout
                // space.
                return Visibility.Collapsed;
            }
        }
    }

    public class ValueConverterCallbackArgs : EventArgs
    {
        public ValueConverterCallbackArgs(object value, Type targetType, object parameter, CultureInfo culture)
        {
            this.Value = value;
            this.TargetType = targetType;
            this.Parameter = parameter;
            this.Culture = culture;

            // Starts as the input, so a handler that leaves ConvertedValue alone passes the value
            // through.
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
        /// <summary>
        /// The last handler to set ConvertedValue wins, since all handlers share one args object.
        /// </summary>
        public event EventHandler<ValueConverterCallbackArgs> ConvertCallback;
        public event EventHandler<ValueConverterCallbackArgs> ConvertBackCallback;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConvertCallback != null)
            {
                ValueConverterCallbackArgs args = new ValueConverterCallbackArgs(value, targetType, parameter, culture);
                ConvertCallback(this, args);
                return args.ConvertedValue;
            }
            else
            {
                // With no handler subscribed, the value passes through in both directions.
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
        /// Unlike the single-value args, this starts null, so a handler that does not set it
        /// returns null to the binding.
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
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
