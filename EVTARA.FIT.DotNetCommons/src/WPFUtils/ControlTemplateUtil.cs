/*
 * Serializes a control's live template and style to indented XAML text with XamlWriter.
 * GetRuntimeStyleAndTemplate stores both results in the static Style and Template properties, and
 * the two clipboard methods then read them. So it must run before either copy call, because until
 * then both properties are null. GetStyleString and GetTemplateString return the text directly
 * without touching that shared state, and give an empty string for null input.
 */
#region

using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

#endregion

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public static class ControlTemplateUtil
	{
		public static string Style { get; private set; }

		public static string Template { get; private set; }

		public static void GetRuntimeStyleAndTemplate(System.Windows.Controls.Control control)
		{
			ControlTemplate template = control.Template;
			// With no explicit Style, this falls back to the implicit style that the application
			// resources hold with the control's type as the key.
			var style = control.Style ?? (System.Windows.Application.Current.TryFindResource(control.GetType()) as System.Windows.Style);

			var xmlSettings = new XmlWriterSettings
			                  {
			                  	Indent = true,

			                  };
			var buf = new StringBuilder();
			var xw = XmlWriter.Create(buf, xmlSettings);

			if (template != null)
			{
				XamlWriter.Save(template, xw);
				Template = buf.ToString();
			}
			else
			{
				Template = String.Empty;
			}

			// A fresh buffer and writer keep the template text out of the style string.
			buf = new StringBuilder();
			xw = XmlWriter.Create(buf, xmlSettings);

			if (style != null)
			{
				XamlWriter.Save(style, xw);
				Style = buf.ToString();
			}
			else
			{
				Style = String.Empty;
			}
		}

		public static string GetStyleString(System.Windows.Style style)
		{
			return GetString(style);
		}

		public static string GetTemplateString(ControlTemplate template)
		{
			return GetString(template);
		}

		private static string GetString(object obj)
		{
			var xmlSettings = new XmlWriterSettings
			                  {
			                  	Indent = true,
			                  };
			var buf = new StringBuilder();
			var xw = XmlWriter.Create(buf, xmlSettings);

			if (obj != null)
			{
				XamlWriter.Save(obj, xw);
				return buf.ToString();
			}
			else
			{
				return String.Empty;
			}
		}

		public static void CopyStyleToClipBoard()
		{
			System.Windows.Clipboard.SetText(Style);
		}

		public static void CopyTemplateToClipBoard()
		{
			System.Windows.Clipboard.SetText(Template);
		}
	}
}
