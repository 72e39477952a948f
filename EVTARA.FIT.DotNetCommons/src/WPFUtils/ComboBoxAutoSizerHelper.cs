using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// ComboBoxAutoSizerHelper
	/// </summary>
	public class ComboBoxAutoSizerHelper : DependencyObject
	{
		/// <summary>
		/// The <see cref="Width" /> dependency property's name.
		/// </summary>
		public static readonly DependencyProperty WidthProperty =
			DependencyProperty.Register(
				"Width",
				typeof(double),
				typeof(ComboBoxAutoSizerHelper),
				new FrameworkPropertyMetadata((double)0));

		/// <summary>
		/// Gets or sets the measured width.
		/// </summary>
		/// <value>
		/// 	The width.
		/// </value>
		public double Width
		{
			get { return (double)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}

		private Popup m_popup;
		private ComboBox m_comboBox;

		/// <summary>
		/// Gets or sets the combo box to be sized.
		/// </summary>
		/// <value>The combo box.</value>
		public ComboBox ComboBox
		{
			get
			{
				return m_comboBox;
			}
			set
			{
				m_comboBox = value;
			}
		}

		private Popup FindPopup(DependencyObject obj)
		{
			Popup result = null;
			// This is a depth-first search that returns the first Popup found. The search needs
			// the ComboBox template applied, so it finds nothing before the box is loaded.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);
				result = child as Popup;
				if (result != null)
				{
					return result;
				}
				result = FindPopup(child);
				if (result != null)
				{
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Does the auto size.
		/// </summary>
		public void DoAutoSize()
		{
			if (m_comboBox != null)
			{
				// A found popup is cached. Until one is found, the search repeats on each call.
				if (m_popup == null)
				{
					m_popup = FindPopup(m_comboBox);
				}
				if (m_popup != null)
				{
					// Transparency and animation are turned off so that the brief opening renders
					// and measures the items at once.
					m_popup.AllowsTransparency = false;
					m_popup.PopupAnimation = PopupAnimation.None;
					// Opening the drop-down forces its items to be generated and measured. This
					// lets the ComboBoxAutoSizer inside it report a width.
					m_comboBox.IsDropDownOpen = true;
					// Invoke runs synchronously on this object's dispatcher, so the drop-down
					// closes again before DoAutoSize returns.
					this.Dispatcher.Invoke(new Action(this.finish));
				}
			}
		}

		private void finish()
		{
			m_comboBox.IsDropDownOpen = false;
			// The system animation setting is restored. AllowsTransparency stays false.
			m_popup.PopupAnimation = System.Windows.SystemParameters.ComboBoxPopupAnimation;
		}
	}
}
