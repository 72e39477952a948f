using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// A StyleSelector that select the style to use if the supplied item can be
	/// casted to the specified type.
	/// </summary>
	public class StyleSelectorByDataType : StyleSelector
	{
		/// <summary>
		/// Returns the Style
		/// </summary>
		public override Style SelectStyle(object item, DependencyObject container)
		{
			// A null item or an unset AssignableType selects no style, which leaves the default
			// style in effect. Derived types match too, so a selector for a base class also styles
			// its subclasses.
			if (item != null && AssignableType != null
				&& AssignableType.IsAssignableFrom(item.GetType()))
			{
				return Style;
			}
			return null;
		}

		/// <summary>
		/// Gets or sets the assignable type.
		/// </summary>
		/// <value>The assignable type.</value>
		public Type AssignableType { get; set; }

		/// <summary>
		/// Gets or sets the style.
		/// </summary>
		/// <value>The style.</value>
		public Style Style { get; set; }
	}
}
