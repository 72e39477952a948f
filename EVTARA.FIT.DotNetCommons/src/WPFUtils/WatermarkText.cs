using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using RoutedEventHandler = System.Windows.RoutedEventHandler;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Denotes a text edit field as displaying watermark text when it has no focus and is empty.
	/// </summary>
	[ContentProperty("Child")]
	public class WatermarkText : ProtectedContentControl
	{
		#region OverlayTextBoxStyle Property

		/// <summary>
		/// Identifies the OverlayTextBoxStyle dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBoxStyleProperty = DependencyProperty.Register(
			"OverlayTextBoxStyle",
			typeof(Style),
			typeof(WatermarkText),
			new FrameworkPropertyMetadata(null, OnOverlayTextBoxStyleChanged));

		/// <summary>
		/// Gets or sets the general appearance of the overlay text box.
		/// </summary>
		public Style OverlayTextBoxStyle
		{
			get { return (Style)GetValue(OverlayTextBoxStyleProperty); }
			set { SetValue(OverlayTextBoxStyleProperty, value); }
		}

		private static void OnOverlayTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WatermarkText)d).OnOverlayTextBoxStyleChanged(e);
		}

		/// <summary>
		/// Called when OverlayTextBoxStyle has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnOverlayTextBoxStyleChanged(DependencyPropertyChangedEventArgs e)
		{
			// The overlay box is created in the constructor, before any property can change, so it
			// is never null here.
			m_overlayTxtBx.Style = OverlayTextBoxStyle;
		}

		#endregion OverlayTextBoxStyle Property

		#region OverlayText Property

		/// <summary>
		/// Identifies the OverlayText dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextProperty = DependencyProperty.Register(
			"OverlayText",
			typeof(string),
			typeof(WatermarkText),
			new FrameworkPropertyMetadata("", OnOverlayTextChanged));

		/// <summary>
		/// Gets or sets the text to be displayed when the attached text box is neither in focus nor contains text.
		/// </summary>
		public string OverlayText
		{
			get { return (string)GetValue(OverlayTextProperty); }
			set { SetValue(OverlayTextProperty, value); }
		}

		private static void OnOverlayTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WatermarkText)d).OnOverlayTextChanged(e);
		}

		/// <summary>
		/// Called when OverlayText has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnOverlayTextChanged(DependencyPropertyChangedEventArgs e)
		{
			m_overlayTxtBx.Text = OverlayText;
		}

		#endregion OverlayText Property

		/// <summary>
		/// Constructs a grid combining a specified child control with a "watermark text" display
		/// overlay on top of the child.
		/// </summary>
		public WatermarkText()
		{
			// The overlay is a TextBox so it can take focus on click. Its GotFocus handler then
			// passes focus on to the child.
			m_overlayTxtBx = new TextBox();
			m_overlayTxtBx.GotFocus += new RoutedEventHandler(overlayTxtBx_GotFocus);
			m_overlayTxtBx.IsEnabledChanged += new DependencyPropertyChangedEventHandler(overlayTxtBx_IsEnabledChanged);

			m_childContainer = new Decorator();

			var grid = new Grid();
			// The overlay is added after the child so it is drawn on top of it in the shared grid
			// cell.
			grid.Children.Add(m_childContainer);
			grid.Children.Add(m_overlayTxtBx);

			ProtectedChild = grid;
			// The initial visibility is set on Loaded, when focus and text state of the child can
			// be read.
			this.Loaded += (o, e) => UpdateOverlayTxtBxVisibility();
		}

		/// <summary>
		/// Gets or sets the child control displayed within watermark text block.
		/// </summary>
		public UIElement Child
		{
			get
			{
				return m_childContainer.Child;
			}
			set
			{
				// Remove existing event listeners:
				if (m_childContainer.Child != null)
				{
					// Registration with FocusHelper lets UpdateOverlayTxtBxVisibility ask whether
					// the child holds focus.
					FocusHelper.SetIsRegistered(m_childContainer.Child, false);
					m_childContainer.Child.GotFocus -= child_GotFocus;
					m_childContainer.Child.LostFocus -= child_LostFocus;

					var popTxtBx = m_childContainer.Child as PoppableTextBox;
					if (popTxtBx != null)
					{
						popTxtBx.TextChanged -= poppableTxtBx_TextChanged;
					}

					var txtBx = m_childContainer.Child as TextBoxBase;
					if (txtBx != null)
					{
						txtBx.TextChanged -= textBox_TextChanged;
					}
				}

				// Assign new child:
				m_childContainer.Child = value;

				// Add new event listeners:
				if (m_childContainer.Child != null)
				{
					FocusHelper.SetIsRegistered(m_childContainer.Child, true);
					m_childContainer.Child.GotFocus += child_GotFocus;
					m_childContainer.Child.LostFocus += child_LostFocus;

					// A child that is both a PoppableTextBox and a TextBoxBase would get both
					// handlers. Each one only refreshes visibility.
					var popTxtBx = m_childContainer.Child as PoppableTextBox;
					if (popTxtBx != null)
					{
						popTxtBx.TextChanged += poppableTxtBx_TextChanged;
					}
					var txtBx = m_childContainer.Child as TextBoxBase;
					if (txtBx != null)
					{
						txtBx.TextChanged += textBox_TextChanged;
					}
				}				
			}
		}

		private void textBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateOverlayTxtBxVisibility();
		}

		private void poppableTxtBx_TextChanged(object sender, RoutedEventArgs e)
		{
			UpdateOverlayTxtBxVisibility();
		}

		/// <summary>
		/// Losing focus only shows the watermark, never hides it. Text changes and focus cover
		/// hiding.
		/// </summary>
		private void child_LostFocus(object sender, RoutedEventArgs e)
		{
			if (Child != null && IsTextNullOrEmpty())
			{
				m_overlayTxtBx.Visibility = Visibility.Visible;
			}
		}

		private void child_GotFocus(object sender, RoutedEventArgs e)
		{
			m_overlayTxtBx.Visibility = Visibility.Collapsed;
		}

		private void overlayTxtBx_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateOverlayTxtBxVisibility();
		}

		private void overlayTxtBx_GotFocus(object sender, RoutedEventArgs e)
		{
			if (Child != null)
			{
				// We give the text box a chance to become visible before focusing it. This should cause a proper animation if the child control
				// animates its text box (e.g., PoppableTextBox) when FocusTextBox() is called:
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					m_overlayTxtBx.Visibility = Visibility.Collapsed;
					Child.Focus();
					if (Child is PoppableTextBox)
					{
						((PoppableTextBox)Child).FocusTextBox();
					}
				}),
				System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		private bool IsTextNullOrEmpty()
		{
			string textValue = null;

			// PoppableTextBox is tested before TextBox. Any other child yields null text and so
			// counts as empty.
			if (Child is PoppableTextBox)
			{
				textValue = ((PoppableTextBox)Child).Text;
			}
			else if (Child is TextBox)
			{
				textValue = ((TextBox)Child).Text;
			}

			return MiscUtils.IsNullOrEmpty(textValue);
		}

		private void UpdateOverlayTxtBxVisibility()
		{
			if (Child != null)
			{
				bool childHasNoText = IsTextNullOrEmpty();
				bool hasFocus = FocusHelper.GetHasFocus(Child);
				bool overlayEnabled = m_overlayTxtBx.IsEnabled;

				// The watermark shows only when the child is empty and unfocused and the overlay
				// is enabled. Disabling the overlay hides it permanently.
				bool shouldWatermarkBeVisible = childHasNoText && !hasFocus && overlayEnabled;
				m_overlayTxtBx.Visibility = shouldWatermarkBeVisible ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private Decorator m_childContainer;
		private TextBox m_overlayTxtBx;
	}
}
