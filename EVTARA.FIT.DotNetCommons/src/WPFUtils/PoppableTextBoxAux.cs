using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// auxiliary class for the PoppableTextBox, for supplying an overlay non focusable textbox
    /// </summary>
    [ContentProperty("PoppableTextBox")]
    public class PoppableTextBoxAux : ProtectedContentControl
    {
        private Decorator m_poppableTxtBxContainer;
        private TextBox m_overlayTxtBx;

        #region Dependency Properties
        #region PoppableTextBox

        /// <summary>The PoppableTextBox dep prop.</summary>
        public static readonly DependencyProperty PoppableTextBoxProperty = DependencyProperty.Register("PoppableTextBox", typeof(PoppableTextBox), typeof(PoppableTextBoxAux), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnPoppableTextBoxChanged)));

        /// <summary>The PoppableTextBox poperty wrapper.</summary>
        public PoppableTextBox PoppableTextBox
        {
            get { return (PoppableTextBox)GetValue(PoppableTextBoxProperty); }
            set { SetValue(PoppableTextBoxProperty, value); }
        }

        /// <summary>PoppableTextBox changed.</summary>
        /// <param name="d">nothing</param>
        /// <param name="e">nothing</param>
        private static void OnPoppableTextBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBoxAux)d).OnPoppableTextBoxChanged(e);
        }

        /// <summary>PoppableTextBox changed.</summary>
        protected virtual void OnPoppableTextBoxChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old box's focus and text handlers are not removed here, so replacing the box
            // leaves the old one still subscribed.
            m_poppableTxtBxContainer.Child = PoppableTextBox;

            // do the voodoo come true: add the handlers for show/hide the GreyTextBox
            if (PoppableTextBox != null)
            {
                // in the case the PoppableTextBox wasn't set before.
                FocusHelper.SetIsRegistered(PoppableTextBox, true);

                PoppableTextBox.GotFocus += new RoutedEventHandler(poppableTxtBx_GotFocus);
                PoppableTextBox.LostFocus += new RoutedEventHandler(poppableTxtBx_LostFocus);
                PoppableTextBox.TextChanged += new RoutedEventHandler(poppableTxtBx_TextChanged);
            }
        }
        #endregion

        #region OverlayTextBoxStyle

        /// <summary>The OverlayTextBoxStyle dep prop.</summary>
        public static readonly DependencyProperty OverlayTextBoxStyleProperty = DependencyProperty.Register("OverlayTextBoxStyle", typeof(Style), typeof(PoppableTextBoxAux), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnOverlayTextBoxStyleChanged)));

        /// <summary>The OverlayTextBoxStyle poperty wrapper.</summary>
        public Style OverlayTextBoxStyle
        {
            get { return (Style)GetValue(OverlayTextBoxStyleProperty); }
            set { SetValue(OverlayTextBoxStyleProperty, value); }
        }

        /// <summary>OverlayTextBoxStyle changed.</summary>
        /// <param name="d">nothing</param>
        /// <param name="e">nothing</param>
        private static void OnOverlayTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBoxAux)d).OnOverlayTextBoxStyleChanged(e);
        }

        /// <summary>OverlayTextBoxStyle changed.</summary>
        protected virtual void OnOverlayTextBoxStyleChanged(DependencyPropertyChangedEventArgs e)
        {
            // A direct Style. If OverlayTextBoxStyleKey is set, both write the overlay box's
            // Style, and whichever was set last wins.
            m_overlayTxtBx.Style = OverlayTextBoxStyle;
        }
        #endregion

        #region OverlayTextBoxStyleKey
        /// <summary>The OverlayTextBoxStyleKey dep prop.</summary>
        public static readonly DependencyProperty OverlayTextBoxStyleKeyProperty = DependencyProperty.Register("OverlayTextBoxStyleKey", typeof(object), typeof(PoppableTextBoxAux), new FrameworkPropertyMetadata(null, OnOverlayTextBoxStyleKeyChanged));

        /// <summary>The OverlayTextBoxStyleKey poperty wrapper.</summary>
        public object OverlayTextBoxStyleKey
        {
            get { return GetValue(OverlayTextBoxStyleKeyProperty); }
            set { SetValue(OverlayTextBoxStyleKeyProperty, value); }
        }
        /// <summary>OverlayTextBoxStyleKey changed.</summary>
        /// <param name="d">nothing</param>
        /// <param name="e">nothing</param>
        private static void OnOverlayTextBoxStyleKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBoxAux)d).OnOverlayTextBoxStyleKeyChanged(e);
        }

        /// <summary>OverlayTextBoxStyleKey changed.</summary>
        protected virtual void OnOverlayTextBoxStyleKeyChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null key is replaced by the empty string so SetResourceReference always gets a
            // non-null key.
            m_overlayTxtBx.SetResourceReference(FrameworkElement.StyleProperty, e.NewValue ?? string.Empty);
        }
        #endregion

        #region OverlayText

        /// <summary>The OverlayText dep prop.</summary>
        public static readonly DependencyProperty OverlayTextProperty = DependencyProperty.Register("OverlayText", typeof(string), typeof(PoppableTextBoxAux), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnOverlayTextChanged)));

        /// <summary>The OverlayText poperty wrapper.</summary>
        public string OverlayText
        {
            get { return (string)GetValue(OverlayTextProperty); }
            set { SetValue(OverlayTextProperty, value); }
        }

        /// <summary>OverlayText changed.</summary>
        /// <param name="d">nothing</param>
        /// <param name="e">nothing</param>
        private static void OnOverlayTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBoxAux)d).OnOverlayTextChanged(e);
        }

        /// <summary>OverlayText changed.</summary>
        protected virtual void OnOverlayTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // The hint is shown as the overlay box's own text. It never goes into
            // PoppableTextBox.Text.
            m_overlayTxtBx.Text = OverlayText;
        }

        #endregion
        #endregion

        public PoppableTextBoxAux()
        {
            // for some luck of reason: the underline textbox wont focus after animation, if it has a lower zindex than the PoppableTextBox
            // if it works the other way around it doesnt work!
            m_overlayTxtBx = new TextBox();
            m_overlayTxtBx.GotFocus += new RoutedEventHandler(overlayTxtBx_GotFocus);
            m_overlayTxtBx.IsEnabledChanged += new DependencyPropertyChangedEventHandler(overlayTxtBx_IsEnabledChanged);

            m_poppableTxtBxContainer = new Decorator();

            Grid container = new Grid();
            // Added after the decorator so the overlay sits above the real box and receives the
            // click that should focus it.
            container.Children.Add(m_poppableTxtBxContainer);
            container.Children.Add(m_overlayTxtBx);

            ProtectedChild = container;

            // Visibility is worked out once on load, because the text and focus state may be set
            // before any handler runs.
            Loaded += (o, e) =>
            {
                UpdateOverlayTxtBxVisibility();
            };
        }

        private void poppableTxtBx_TextChanged(object sender, RoutedEventArgs e)
        {
            UpdateOverlayTxtBxVisibility();
        }

        private void poppableTxtBx_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hint comes back on focus loss only when the text is null or empty. Otherwise the
            // overlay stays collapsed.
            if (PoppableTextBox != null && MiscUtils.IsNullOrEmpty(PoppableTextBox.Text))
            {
                m_overlayTxtBx.Visibility = Visibility.Visible;
            }
        }

        private void poppableTxtBx_GotFocus(object sender, RoutedEventArgs e)
        {
            m_overlayTxtBx.Visibility = Visibility.Collapsed;
        }

        private void overlayTxtBx_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateOverlayTxtBxVisibility();
        }

        private void overlayTxtBx_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clicking or tabbing into the overlay forwards focus to the real box. The overlay
            // never keeps focus itself.
            if (PoppableTextBox != null)
            {
                // delay the focus change to ensure the animation to be prepare fully loaded. it wont work otherwise
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    m_overlayTxtBx.Visibility = Visibility.Collapsed;
                    PoppableTextBox.Focus();

                    //might have to set further focus inside the control
                    PoppableTextBox.FocusTextBox();
                }));
            }
        }

        /// <summary>decide visibility of the textbox to show the grey textbox or the real rox</summary>
        private void UpdateOverlayTxtBxVisibility()
        {
            if (PoppableTextBox != null)
            {
                bool poppableTxtBxEmpty = MiscUtils.IsNullOrEmpty(PoppableTextBox.Text);
                bool poppableTxtBxFocused = FocusHelper.GetHasFocus(PoppableTextBox);
                bool enabled = m_overlayTxtBx.IsEnabled;

                // The hint shows only when all three hold: the text is empty, the box is not
                // focused, and the overlay is enabled. Disabling the overlay therefore hides the
                // hint.
                bool showOverlayTxtBx = poppableTxtBxEmpty && !poppableTxtBxFocused && enabled;
                m_overlayTxtBx.Visibility = showOverlayTxtBx ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
