/*
 * Provides a text field whose text, while being edited, moves into a popup text box whenever it is
 * wider than the control, and moves back once it fits. The popup box's Text is bound to the inline
 * box's Text, which is bound to this control's Text, so an edit in either box updates Text and
 * raises TextChanged. CheckSize makes the open/close decision on focus, and on text changes while
 * a box is focused. It queues the switch on the dispatcher and hands focus and caret to the box
 * being shown. ExpandDirection chooses between a popup that widens and one that wraps and grows
 * downward.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// This control popups up the text box if the text overflows.
    /// </summary>
    public class PoppableTextBox : ProtectedContentControl
    {
        /// <summary>
        /// Inline box that is shown in the layout; its Text is bound two-way to this control's
        /// Text.
        /// </summary>
        private TextBox textBox;
        /// <summary>
        /// Edits the same text while the popup is open; its Text is bound two-way to textBox.Text.
        /// </summary>
        private TextBox popupTxtBx;
        private Popup popup;
        /// <summary>
        /// Holds textBox's wrapping saved when ExpandDirection becomes Vertical, and is restored
        /// when it changes back; the callback fires only on a value change, and the default is
        /// Horizontal.
        /// </summary>
        private TextWrapping clientSetTextWrapping;

        #region init
        public PoppableTextBox()
        {
            Grid container = new Grid();
            textBox = new TextBox();
            textBox.TextChanged += textBox_TextChanged;
            textBox.GotFocus += textBox_GotFocus;
            textBox.KeyDown += textBox_KeyDown;
            container.Children.Add(textBox);

            popup = new Popup();
            // Relative placement with a -4 offset, combined with the border padding of 3 left and
            // 4 top, puts popupTxtBx's corner at (-1, 0) relative to textBox, so the popup box
            // covers the inline one.
            popup.Placement = PlacementMode.Relative;
            popup.PlacementTarget = textBox;
            popup.HorizontalOffset = popup.VerticalOffset = -4;
            // With StaysOpen false, a click outside closes the popup, and popup_Closed then
            // scrolls textBox back to its start.
            popup.StaysOpen = false;
            // The border has no background, so transparency lets the drop shadow of popupTxtBx
            // show in the padding area.
            popup.AllowsTransparency = true;
            popup.Closed += popup_Closed;
            container.Children.Add(popup);

            Border border = new Border();
            border.Padding = new Thickness(3, 4, 4, 4);

            popupTxtBx = new TextBox();
            popupTxtBx.MinWidth = 100; // Note that setting this value too low causes .ActualWidth to be smaller than DesiredSize.Width, see CheckSize()
            popupTxtBx.KeyDown += popupTxtBx_KeyDown;
            border.Child = popupTxtBx;
            popup.Child = border;

            // A PropertyChanged trigger pushes each keystroke in the popup into textBox at once,
            // which fires textBox_TextChanged and rechecks the size.
            Binding binding = new Binding("Text");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Source = textBox;
            popupTxtBx.SetBinding(TextBox.TextProperty, binding);

            DropShadowEffect effect = new DropShadowEffect();
            effect.Color = Colors.Black;
            effect.ShadowDepth = 2;
            effect.BlurRadius = 4;
            popupTxtBx.Effect = effect;

            // The base class adds the grid as its single visual and logical child and invalidates
            // measure.
            ProtectedChild = container;

            binding = new Binding("Text");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Source = this;
            // Second link of the chain: popup box to textBox to this.Text, each link two-way per
            // keystroke.
            textBox.SetBinding(TextBox.TextProperty, binding);

            // setup some bindings
            textBox.SetupBinding(TextBoxBase.IsReadOnlyProperty, this, "IsReadOnly");
            popupTxtBx.SetupBinding(TextBoxBase.IsReadOnlyProperty, this, "IsReadOnly");

            textBox.SetupBinding(TextBox.MaxLengthProperty, this, "MaxLength");
            popupTxtBx.SetupBinding(TextBox.MaxLengthProperty, this, "MaxLength");
        }
        #endregion

        /// <summary>
        /// directly set focus to the textbox - core textbox lose focus sometime in pratice
        /// </summary>
        /// <returns>true if this element has now focus</returns>
        public bool FocusTextBox()
        {
            return this.textBox.Focus();
        }

        /// <summary>Selects all the text.</summary>
        public void SelectAll()
        {
            // Selects in whichever box is currently used for editing.
            if (popup.IsOpen)
                popupTxtBx.SelectAll();
            else
                textBox.SelectAll();
        }

        #region Properties
        #region Text
        /// <summary>
        /// Defaults to empty and binds two-way by default; each change runs OnTextChanged, which
        /// raises TextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PoppableTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion

        #region TextChanged event

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PoppableTextBox));

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        protected void RaiseTextChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TextChangedEvent, this);
            RaiseEvent(args);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBox)d).OnTextChanged(e);
        }

        /// <summary>Text changed.</summary>
        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // Fires for each keystroke as well as for changes from code, because both inner
            // bindings update on PropertyChanged.
            RaiseTextChangedEvent();
        }
        #endregion

        #region IsReadOnly

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PoppableTextBox), new FrameworkPropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion

        #region SelectAllOnFocus

        public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.Register("SelectAllOnFocus", typeof(bool), typeof(PoppableTextBox), new FrameworkPropertyMetadata(false));

        public bool SelectAllOnFocus
        {
            get { return (bool)GetValue(SelectAllOnFocusProperty); }
            set { SetValue(SelectAllOnFocusProperty, value); }
        }

        #endregion

        #region EnterKeyPressed

        public static readonly RoutedEvent EnterKeyPressedEvent = EventManager.RegisterRoutedEvent("EnterKeyPressed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PoppableTextBox));

        public event RoutedEventHandler EnterKeyPressed
        {
            add { AddHandler(EnterKeyPressedEvent, value); }
            remove { RemoveHandler(EnterKeyPressedEvent, value); }
        }

        protected void RaiseEnterKeyPressedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(EnterKeyPressedEvent, this);
            RaiseEvent(args);
        }
        #endregion

        #region MaxLength

        /// <summary>
        /// The default of 0 is passed to both boxes, and TextBox treats 0 as no length limit.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PoppableTextBox), new FrameworkPropertyMetadata(0));

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        #endregion

        #region ExpandDirection

        /// <summary>
        /// Horizontal (default) lets the popup grow wider with the text; Vertical keeps the popup
        /// at the inline width and wraps the text instead.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty = DependencyProperty.Register("ExpandDirection", typeof(Orientation), typeof(PoppableTextBox), new FrameworkPropertyMetadata(Orientation.Horizontal, OnExpandDirectionChanged));

        public Orientation ExpandDirection
        {
            get { return (Orientation)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        /// <summary>ExpandDirection changed.</summary>
        /// <param name="d">nothing</param>
        /// <param name="e">nothing</param>
        private static void OnExpandDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBox)d).OnExpandDirectionChanged(e);
        }

        /// <summary>ExpandDirection changed.</summary>
        protected virtual void OnExpandDirectionChanged(DependencyPropertyChangedEventArgs e)
        {
            // In Vertical mode the inline box stays on one line, and the popup wraps at textBox's
            // width. It grows downward up to MaxDropDownHeight and scrolls beyond that. Because
            // textBox is NoWrap and CheckSize measures it at infinite width, any text wider than
            // the control opens the popup.
            if (ExpandDirection == Orientation.Vertical)
            {
                // save the original text wrapping setting before we override it
                clientSetTextWrapping = textBox.TextWrapping;
                textBox.TextWrapping = TextWrapping.NoWrap;
                popupTxtBx.TextWrapping = TextWrapping.Wrap;

                // A one-way width binding keeps the popup exactly as wide as the inline box;
                // MaxHeight defaults to double.MaxValue, so there is no cap unless one is set.
                popupTxtBx.SetupBinding(TextBox.WidthProperty, textBox, "ActualWidth", BindingMode.OneWay);
                popupTxtBx.SetupBinding(TextBox.MaxHeightProperty, this, "MaxDropDownHeight", BindingMode.OneWay);
                popupTxtBx.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                // Horizontal: restores the saved wrapping, and the popup goes back to a single
                // line that widens with its text from its 100 minimum.
                textBox.TextWrapping = clientSetTextWrapping;
                popupTxtBx.TextWrapping = TextWrapping.NoWrap;

                // Clearing both bindings returns the popup box's width and height to normal
                // sizing.
                BindingOperations.ClearBinding(popupTxtBx, TextBox.WidthProperty);
                BindingOperations.ClearBinding(popupTxtBx, TextBox.MaxHeightProperty);
                popupTxtBx.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
        }

        #endregion

        #region MaxDropDownHeight

        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(PoppableTextBox), new FrameworkPropertyMetadata(double.MaxValue));

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }
        #endregion

        #region TextBoxStyle

        /// <summary>
        /// A resource key rather than a Style; each change makes both boxes look up their Style
        /// under that key through a resource reference, so they follow later changes to that
        /// resource.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleKeyProperty = DependencyProperty.Register("TextBoxStyleKey", typeof(object), typeof(PoppableTextBox), new FrameworkPropertyMetadata(null, OnTextBoxStyleKeyChanged));

        public object TextBoxStyleKey
        {
            get { return GetValue(TextBoxStyleKeyProperty); }
            set { SetValue(TextBoxStyleKeyProperty, value); }
        }

        private static void OnTextBoxStyleKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PoppableTextBox)d).OnTextBoxStyleKeyChanged(e);
        }

        /// <summary>PoppableTextBoxStyleKey changed.</summary>
        protected virtual void OnTextBoxStyleKeyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (textBox != null)
                textBox.SetResourceReference(FrameworkElement.StyleProperty, e.NewValue ?? string.Empty);

            if (popupTxtBx != null)
                popupTxtBx.SetResourceReference(FrameworkElement.StyleProperty, e.NewValue ?? string.Empty);
        }

        #endregion

        #endregion

        #region private methods
        private void popup_Closed(object sender, EventArgs e)
        {
            // Without this, the inline box would stay scrolled to wherever the caret had moved in
            // the text.
            textBox.ScrollToHome();
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text set from code while neither box has focus does not open the popup;
            // textBox_GotFocus checks the size later.
            if (textBox.IsFocused || popupTxtBx.IsFocused)
                CheckSize();
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // this is needed when the text is set after the control has got focus
            CheckSize();

            // The selection is queued after CheckSize's own queued switch at the same priority, so
            // it runs after a popup opened by that check.
            if (SelectAllOnFocus)
            {
                // delay the execution (use BeginInvoke), to ensure to select all after the click event is completely
                // handled. otherwise the click event will deselect the selection (even though the focus remains).
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    // Checked when the queued action runs rather than when it is queued, so the
                    // box shown by then is the one that gets selected.
                    if (popup.IsOpen)
                        popupTxtBx.SelectAll();
                    else
                        textBox.SelectAll();
                }));
            }
        }

        /// <summary>
        /// opens the popup if the text is to big, otherwise moves back text to the text display
        /// </summary>
        private void CheckSize()
        {
            // An infinite width gives the full single-line width of the text as DesiredSize.Width.
            textBox.Measure(new Size(double.PositiveInfinity, 50)); // height doesn't matter
            double desiredWidth = textBox.DesiredSize.Width;
            double actualWidth = textBox.ActualWidth;

            // might have to control its view width
            if (textBox.DesiredSize.Width > ActualWidth && !popup.IsOpen)
            {
                // Deferred to Background priority so the switch happens after the current input is
                // handled. Mouse capture is released from textBox before the popup opens, and the
                // caret is copied so typing continues at the same spot.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    textBox.ReleaseMouseCapture();
                    popup.IsOpen = true;
                    popupTxtBx.Focus();
                    popupTxtBx.CaretIndex = textBox.CaretIndex;
                }));
            }
            if (textBox.DesiredSize.Width <= ActualWidth && popup.IsOpen)
            {
                // Reverse switch: closes the popup, returns focus to textBox and carries the caret
                // position back.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    popup.ReleaseMouseCapture();
                    popup.IsOpen = false;
                    textBox.Focus();
                    textBox.CaretIndex = popupTxtBx.CaretIndex;
                }));
            }
        }

        private void popupTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The popup is closed before EnterKeyPressed is raised, so handlers already see it
                // closed; focus is not moved back to textBox here.
                popup.ReleaseMouseCapture();
                popup.IsOpen = false;
                RaiseEnterKeyPressedEvent();
            }
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return in the inline box only raises the event; there is no popup to close here.
                RaiseEnterKeyPressedEvent();
            }
        }
        #endregion
    }
}
