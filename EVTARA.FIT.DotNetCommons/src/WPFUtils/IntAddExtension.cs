/*
 * Converts bound integers by adding an offset and subtracting it back; ProvideValue returns the
 * instance itself, so XAML can use it directly as the converter.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
	[ValueConversion(typeof(int), typeof(int))]
	public class IntAddExtension : MarkupExtension, IValueConverter
	{
		public int Value { get; set; }
		public IntAddExtension () { }
		public IntAddExtension (int value) { Value = value; }
		
		public override object ProvideValue (IServiceProvider serviceProvider) {
			return this;
		}
		/// <summary>
		/// A non-null parameter, which must be a boxed int, overrides Value as the offset: value 5
		/// with Value 3 gives 8.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (parameter == null)
				return System.Convert.ToInt32(value) + Value;
			else
				return System.Convert.ToInt32(value) + (int) parameter;
		}
		/// <summary>
		/// Mirrors Convert with the same offset choice, so 8 with Value 3 returns to 5.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			if (parameter == null)
				return System.Convert.ToInt32(value) - Value;
			else
				return System.Convert.ToInt32(value) - (int) parameter;
		} 
	}    
}
