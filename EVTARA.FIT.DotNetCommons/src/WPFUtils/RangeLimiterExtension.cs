using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
	[ValueConversion(typeof(double), typeof(double))]
	public class RangeLimiterExtension : MarkupExtension, IValueConverter
	{
		public double Min { get; set; }
		public double Max { get; set; }

        public RangeLimiterExtension() {
			Min = double.NegativeInfinity;
			Max = double.PositiveInfinity;
		}

		public RangeLimiterExtension(string range) : this() {
			this.Range = range;
		}
		
		public string Range {
			get;
			set;
		} 
		
		public override object ProvideValue (IServiceProvider serviceProvider) {
			return this;
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// When Range is set, it overwrites Min and Max on every call. It is written as
			// "min-max", such as "0-100" or "-5-5": the separator is the first '-' after the
			// first character, so a negative Min keeps its sign.
			if (Range!=null) {
				var range = Range.Trim();
				int separator = range.IndexOf('-', 1);
				Min = double.Parse(range.Substring(0, separator).Trim());
				Max = double.Parse(range.Substring(separator + 1).Trim());
			}
			// value must be a boxed double. Example: 150 with Range "0-100" becomes 100, and -4
			// becomes 0.
			value = Math.Max((double) value, Min);
			value = Math.Min((double) value, Max);
			return value;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		} 
	}    
}
