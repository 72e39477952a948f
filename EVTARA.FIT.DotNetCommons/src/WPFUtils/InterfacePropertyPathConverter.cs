using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A simple Binding that can bind to an interface.   (make a simple PropertyPath)
    /// </summary>
    public class InterfaceBinding : System.Windows.Data.Binding
    {
        /// <summary>
        /// Construct.
        /// </summary>
        public InterfaceBinding()
            : base()
        {
            // Validation reporting is on by default so data errors and exceptions thrown by
            // setters show up as validation errors without extra markup.
            NotifyOnValidationError = true;
            ValidatesOnDataErrors = true;
            ValidatesOnExceptions = true;
        }

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="path">The binding Path</param>
        public InterfaceBinding(string path)
            : base(path)
        {
            NotifyOnValidationError = true;
            ValidatesOnDataErrors = true;
            ValidatesOnExceptions = true;
        }

        /// <summary>
        /// The binding path, converted using the InterfacePropertyPathConverter.
        /// Values that are not a System.Windows.PropertyPath are stored as null.
        /// </summary>
        [TypeConverter(typeof(InterfacePropertyPathConverter))]
        new public object Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                base.Path = value as System.Windows.PropertyPath;
            }
        }
    }




    /// <summary>
    /// A Converter for the PropertyPath object.   Conversion errors are swallowed in design mode.
    /// </summary>
    public class InterfacePropertyPathConverter : TypeConverter
    {
        static PropertyPathConverter pathConverter = new PropertyPathConverter();
        /// <summary>
        /// The context argument is ignored; design mode is taken from the application's main
        /// window, so with no application or no main window this is always false and errors are
        /// rethrown.
        /// </summary>
        static bool IsInDesignMode(ITypeDescriptorContext context)
        {
            return Application.Current != null && Application.Current.MainWindow != null
                && DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow);
        }

        #region TypeConverter implementation
        /// <summary>
        ///  See base class documentation.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="sourceType">source Type</param>
        /// <returns>If the converter supports conversion from a source Type.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Starts as true so that a failure swallowed at design time still reports conversion
            // as supported.
            bool retVal = true;
            try
            {
                retVal = pathConverter.CanConvertFrom(context, sourceType);
            }

            catch
            {
                if (!IsInDesignMode(context))
                {
                    throw;
                }
            }

            return retVal;
        }

        /// <summary>
        ///  See base class documentation.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="destinationType">destination Type</param>
        /// <returns>If the converter supports conversion to a destination type.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            bool retVal = true;
            try
            {
                retVal = pathConverter.CanConvertTo(context, destinationType);
            }
            catch
            {
                if (!IsInDesignMode(context))
                {
                    throw;
                }
            }

            return retVal;
        }

        /// <summary>
        /// See base class documentation.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="culture">The culture</param>
        /// <param name="value">the value</param>
        /// <returns>converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // At design time a failed conversion returns null, leaving the binding without a path
            // instead of breaking the designer; at run time the original exception is rethrown.
            object retValue = null;
            try
            {
                retValue = pathConverter.ConvertFrom(context, culture, value);
            }
            catch
            {
                if (!IsInDesignMode(context))
                {
                    throw;
                }
            }

            return retValue;
        }


        /// <summary>
        /// See base class documentation.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="culture">The culture</param>
        /// <param name="value">the value</param>
        /// <param name="destinationType">destination type</param>
        /// <returns>converted value</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                                         object value, Type destinationType)
        {
            // Same rule as ConvertFrom: null on design-time failure, rethrow otherwise.
            object retValue = null;
            try
            {
                retValue = pathConverter.ConvertTo(context, culture, value, destinationType);
            }
            catch
            {
                if (!IsInDesignMode(context))
                {
                    throw;
                }
            }
            return retValue;
        }

        #endregion
    }
}
