using System;
using System.Windows.Markup;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils {
	/// <summary>
	/// An extension over StaticResourceExtension that supports a null return.
	/// </summary>
	public class SafeStaticResourceExtension : StaticResourceExtension {
		public SafeStaticResourceExtension(object resourceKey) : base(resourceKey)
		{
		}

		/// <summary>
		/// Any failure of the base lookup, such as a missing key, yields null instead of an
		/// exception.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider) {
			object value = null;
			try {
				value = base.ProvideValue(serviceProvider);
			}
			catch  { /* Fall through to return null. */ }
			return value;
		}
	} 
}
