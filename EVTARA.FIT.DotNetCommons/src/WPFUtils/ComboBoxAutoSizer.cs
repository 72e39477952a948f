using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// ComboBoxAutoSizer control
	/// </summary>
	public class ComboBoxAutoSizer : StackPanel
	{
		private double additionalWidth;

		/// <summary>
		/// The <see cref="Helper" /> dependency property's name.
		/// </summary>
		public static readonly DependencyProperty HelperProperty =
			DependencyProperty.Register(
				"Helper",
				typeof(ComboBoxAutoSizerHelper),
				typeof(ComboBoxAutoSizer),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the helper that receives the measured width.
		/// </summary>
		/// <value>
		/// 	The helper, or <c>null</c>.
		/// </value>
		public ComboBoxAutoSizerHelper Helper
		{
			get { return (ComboBoxAutoSizerHelper)GetValue(HelperProperty); }
			set { SetValue(HelperProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBoxAutoSizer"/> class.
		/// </summary>
		public ComboBoxAutoSizer()
		{
			// determine padding:
			var cb = new ComboBox();
			// The padding is read from the default ComboBox style in the application resources.
			// This throws if there is no current Application or no such resource.
			var style = (Style)Application.Current.FindResource(cb.GetValue(DefaultStyleKeyProperty));
			foreach (var sb in style.Setters)
			{
				if (((Setter)sb).Property == Control.PaddingProperty)
				{
					var thick = (Thickness)((Setter)sb).Value;
					// Only left and right padding count. For example, a padding of 4,2,4,2 adds 8
					// to the width.
					this.additionalWidth = thick.Left + thick.Right;
					break;
				}
			}
		}

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
		/// </summary>
		/// <param name="constraint">The available size that was given by the parent layout system.</param>
		/// <returns>
		/// The desired size of this element in layout.
		/// </returns>
		protected override Size MeasureOverride(Size constraint)
		{
			var size = base.MeasureOverride(constraint);
			if (Helper != null)
			{
				// The measured content width plus the scroll bar width and the ComboBox padding
				// gives the width the helper publishes. For example, 120 + 17 + 8 = 145.
				Helper.Width = size.Width + System.Windows.SystemParameters.VerticalScrollBarWidth + additionalWidth;
			}
			return size;
		}
	}
}
