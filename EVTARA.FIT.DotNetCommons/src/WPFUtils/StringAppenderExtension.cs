/*
 * Formats a bound value as text between Prefix and Suffix; ProvideValue returns the instance as
 * its own converter for XAML, and conversion is one-way.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
	[ValueConversion(typeof(string), typeof(string))]
	public class StringAppenderExtension : MarkupExtension, IValueConverter
	{
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public bool AddSpace { get; set; }
		public StringAppenderExtension () {
			Prefix = "";
			Suffix = "";
			AddSpace = true;
		}
		
		public override object ProvideValue (IServiceProvider serviceProvider) {
			return this;
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var addprefix=Prefix;
			var addsuffix=Suffix;
			// With AddSpace, which defaults to true, a space separates the text from each
			// non-empty affix, so Prefix "Total" and value text "7" give "Total 7"; an empty affix
			// adds no space.
			if (AddSpace) {
				if (Prefix.Length>0) addprefix = Prefix+" ";
				if (Suffix.Length>0) addsuffix = " "+Suffix;
			}
			return addprefix + MiscUtils.TryToString(value) + addsuffix;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		} 
	}    
}
