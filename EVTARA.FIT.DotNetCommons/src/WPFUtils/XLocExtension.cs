using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Markup Extension for WPF Localization Using XAML
	/// </summary>
	/// <remarks>
	/// This markup extension takes the specified text ID or Enum ID and resolves it to a localizer string from a localized
	/// resource (XML) document.
	/// Currently, only the default instance of TranslationTables will be used and that table must have been initialized
	/// previously.
	/// </remarks>
	/// <example>
	/// <code>
	/// &lt;f:TextBlock Text="&lt;f:XLoc ID='TextIDToSearchFor' /&gt;" /&gt;
	/// &lt;f:TextBlock Text="&lt;f:XLoc TextIDToSearchFor /&gt;" /&gt;
	/// </code>
	/// </example>
	public class XLocExtension : MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Gets or sets the text ID to lookup.
		/// </summary>
		/// <value>The ID.</value>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the context for the lookup.  Currently not used.
		/// </summary>
		/// <value>The context.</value>
		public string Context { get; set; }

		/// <summary>
		/// Gets or sets the suffix to apply after the translated string.
		/// </summary>
		/// <value>The suffix.</value>
		public string Suffix { get; set; }

		/// <summary>
		/// Gets or sets whether to always return the key and not look anything up.
		/// This can be used to make the translation not happen by default (per instance of this markup extension).
		/// </summary>
		/// <value><c>true</c> if [Always return key]; otherwise, <c>false</c>.</value>
		public static bool AlwaysReturnKey { get; set; }

		/// <summary>
		/// Gets or sets whether to always return the empty string and not look anything up.
		/// This can be used to make the translation not happen by default (per instance of this markup extension)
		/// and to hide untranslated text.
		/// </summary>
		/// <value><c>true</c> if [Always return key]; otherwise, <c>false</c>.</value>
		public static bool NeverReturnKey { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="XLocExtension"/> class.
		/// </summary>
		public XLocExtension()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XLocExtension"/> class.
		/// </summary>
		/// <param name="ID">Text identifier (runtime translated)</param>
		public XLocExtension(string ID)
		{
			// The positional form may come quoted, as in 'Key', so surrounding single quotes are
			// stripped before the ID is stored.
			if (ID.StartsWith("'") && ID.EndsWith("'"))
			{
				ID = ID.Trim('\'');
			}

			this.ID = ID;
		}

		private class SuffixConverter : IValueConverter
		{
			public SuffixConverter(string suffix)
			{
				_suffix = suffix;
			}

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (value is string)
				{
					return ((string)value) + _suffix;
				}

				return value;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException();
			}

			private string _suffix;
		}

		/// <summary>
		/// Provide the text or binding based on the set property.  If the ID property is set,
		/// the Translated text will be returned, if the ont is set, the object itself will be returned
		/// so this and derived classes can be used as Converters elsewhere. 
		/// </summary>
		/// <param name="serviceProvider"></param>
		/// <returns></returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Without an ID the extension returns itself, so it can serve as an IValueConverter in
			// markup.
			if (ID == null)
			{
				return this;
			}

			// AlwaysReturnKey takes precedence over NeverReturnKey and skips any lookup.
			if (AlwaysReturnKey)
			{
				return ID;
			}
			// This is the fallback when the ID is not found: empty if NeverReturnKey is set, else
			// the key itself.
			object result = NeverReturnKey ? string.Empty : ID;

			// Dependency targets on framework elements get a live binding, so text follows later
			// changes to the translation table. Other targets receive a one-time lookup.
			if (((IProvideValueTarget)(serviceProvider.GetService(typeof(IProvideValueTarget)))).TargetObject is FrameworkElement)
			{
				// construct a binding that will look up our ID at runtime in the translation table
				Binding xlocBinding = new Binding();
				xlocBinding.Source = TranslationTables.Instance.XmlDataProvider;
				// The ID is inserted directly into the XPath, so an ID containing a single quote
				// produces an invalid expression.
				xlocBinding.XPath = string.Format("//Entry[@ID='{0}']", ID);
				// we need to get the text, the first 'inner' node
				xlocBinding.Path = new PropertyPath("[(0)].InnerText", 0);
				if (!string.IsNullOrEmpty(Suffix))
				{
					xlocBinding.Converter = new SuffixConverter(Suffix);
				}
				if (DesignerSupport.IsInDesignMode)
				{
					// The designer shows the key with its suffix, because the translation table is
					// not loaded there.
					xlocBinding.FallbackValue = ID + Suffix;
				}
				result = xlocBinding.ProvideValue(serviceProvider);
			}
			else if (TranslationTables.ContainsKey(ID))
			{
				result = TranslationTables.Lookup(ID);
			}

			// For a binding the result is not a string, so the suffix is applied by
			// SuffixConverter instead. Here it covers the key fallback and direct lookups.
			if (Suffix != null && result is string)
			{
				return ((string)result) + Suffix;
			}

			return result;
		}

		/// <summary>
		/// Converts Text-IDs to strings via XLocalizer.
		/// If the value is an enum then searches for an translation of the form
		/// enumType.Name[enumValue].
		/// Otherwise isn't string or enumm the returns the value as it is.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object result = value;
			try
			{
				// Strings and enums are looked up. Any other value, including null, is returned
				// unchanged.
				if (value != null && value is string)
				{
					result = TranslationTables.Lookup((string)value);
				}
				else if (value != null && value is Enum)
				{
					result = TranslationTables.Lookup((Enum)value);
				}
			}
			catch
			{
				// no translation, fall back to value's string (or nothing if no value)
				if (value != null)
				{
					// A failed lookup falls back to the value's text. For an enum, that is its
					// member name.
					result = value.ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Does nothing, read-only.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
