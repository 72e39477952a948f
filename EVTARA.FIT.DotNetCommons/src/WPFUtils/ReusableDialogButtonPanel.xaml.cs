/*
 * Builds a reusable OK/Cancel/Help button row for WPF windows. Each click first raises a direct
 * routed event on the panel: PreviewOkayClick, PreviewCancelClick or HelpClick. The OK and Cancel
 * handlers read the returned event args to see whether a listener marked the event handled. If no
 * listener handled it and DisableDialogMode is off, they set the hosting window's DialogResult
 * when the thread is modal, then close the window. The hosting window is looked up once, on
 * Loaded. Two nested converters turn a flag and a width into a grid column width and a shared size
 * group name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Interop;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public partial class ReusableDialogButtonPanel : UserControl
    {
        /// <summary>
        /// Direct routing means only handlers attached to the panel itself receive this event. A
        /// handler that sets Handled to true keeps the panel from closing the window.
        /// </summary>
        public event RoutedEventHandler PreviewOkayClick
        {
            add { AddHandler(PreviewOkayClickEvent, value); }
            remove { RemoveHandler(PreviewOkayClickEvent, value); }
        }
        /// <summary>
        /// Returns the args after every handler has run, so okayBtn_Click can read Handled. Cancel
        /// and Help use the same pattern.
        /// </summary>
        private RoutedEventArgs RaisePreviewOkayClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs();
            newEventArgs.RoutedEvent = PreviewOkayClickEvent;
            RaiseEvent(newEventArgs);
            return newEventArgs;
        }

        public event RoutedEventHandler PreviewCancelClick
        {
            add { AddHandler(PreviewCancelClickEvent, value); }
            remove { RemoveHandler(PreviewCancelClickEvent, value); }
        }
        private RoutedEventArgs RaisePreviewCancelClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs();
            newEventArgs.RoutedEvent = PreviewCancelClickEvent;
            RaiseEvent(newEventArgs);
            return newEventArgs;
        }

        public event RoutedEventHandler HelpClick
        {
            add { AddHandler(HelpClickEvent, value); }
            remove { RemoveHandler(HelpClickEvent, value); }
        }
        /// <summary>
        /// helpBtn_Click ignores the returned args, so Handled has no effect for Help.
        /// </summary>
        private RoutedEventArgs RaiseHelpClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs();
            newEventArgs.RoutedEvent = HelpClickEvent;
            RaiseEvent(newEventArgs);
            return newEventArgs;
        }

        /// <summary>
        /// When true, OK and Cancel buttons will not call Window.Close all they may do anything including performing form validation.  In dialog mode (Modal vs Not Modal)
        /// indicated via the ComponentDispatcher, it will set Window.DialogResult to false if Cancel is clicked, and true if OK is clicked.  This should only be used when paired
        /// with a ControlBoxDisabler.
        /// </summary>
        public bool DisableDialogMode
        {
            get { return (bool)GetValue(DisableDialogModeProperty); }
            set { SetValue(DisableDialogModeProperty, value); }
        }

        /// <summary>
        /// Shared converter instances exposed for binding. Neither nested converter type keeps any
        /// fields, so one instance can serve every panel.
        /// </summary>
        public static readonly IMultiValueConverter ColumnConverter = new ButtonColumnConverter();
        public static readonly IValueConverter ColumnConverter2 = new SharedSizeGroupConverter();

        public static readonly RoutedEvent PreviewOkayClickEvent =
            EventManager.RegisterRoutedEvent("PreviewOkayClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ReusableDialogButtonPanel));
        public static readonly RoutedEvent PreviewCancelClickEvent =
            EventManager.RegisterRoutedEvent("PreviewCancelClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ReusableDialogButtonPanel));
        public static readonly RoutedEvent HelpClickEvent =
            EventManager.RegisterRoutedEvent("HelpClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ReusableDialogButtonPanel));

        public static readonly DependencyProperty DisableDialogModeProperty = 
            DependencyProperty.Register("DisableDialogMode", typeof(bool), typeof(ReusableDialogButtonPanel), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Defaults to 10. AffectsMeasure makes a change re-run layout measurement.
        /// </summary>
        public static readonly DependencyProperty ButtonSpacingProperty =
            DependencyProperty.Register("ButtonSpacing", typeof(double), typeof(ReusableDialogButtonPanel), new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Defaults to false. AffectsMeasure re-measures the panel when it changes.
        /// </summary>
        public static readonly DependencyProperty ShowHelpButtonProperty =
            DependencyProperty.Register("ShowHelpButton", typeof(bool), typeof(ReusableDialogButtonPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ButtonSpacing {
            get { return (double)GetValue(ButtonSpacingProperty); }
            set { SetValue(ButtonSpacingProperty, value); }
        }

        public bool ShowHelpButton
        {
            get { return (bool)GetValue(ShowHelpButtonProperty); }
            set { SetValue(ShowHelpButtonProperty, value); }
        }

        /// <summary>
        /// Exposes the buttons created by the markup so a host can adjust them directly.
        /// </summary>
        public Button OkayButton
        {
            get { return okayBtn; }
        }

        public Button CancelButton
        {
            get { return cancelBtn; }
        }

        public Button HelpButton
        {
            get { return helpBtn; }
        }

        public ReusableDialogButtonPanel()
        {
            // Loads the markup that creates okayBtn, cancelBtn and helpBtn. The Click and Loaded
            // handlers below are not subscribed anywhere in this code, so that markup is what
            // wires them.
            InitializeComponent();
        }

        private class ButtonColumnConverter : IMultiValueConverter
        {
            /// <summary>
            /// values[0] is the include flag and values[1] the width, so the array needs at least
            /// two entries or indexing throws. Example: (true, 80.0) gives a GridLength of 80
            /// pixels. (true, a non-double such as an unset value) passes values[1] through
            /// unchanged. (false or null, anything) gives a zero-width column.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                bool? includeColumn = values[0] as bool?;
                double? columnWidth = values[1] as double?;

                if (includeColumn == true)
                {
                    if (columnWidth != null)
                        return new GridLength(columnWidth.Value);
                    else
                        return values[1];
                }
                else
                {
                    return new GridLength(0);
                }
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        private class SharedSizeGroupConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Only a boxed true yields the group name "SharedSizeGroup"; false, null or any
                // other type yields "none".
                return (value as bool?) == true ? "SharedSizeGroup" : "none";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Set on Loaded from Window.GetWindow. It stays null before loading or when the panel is
        /// not inside a Window, and then OK and Cancel only raise their preview events.
        /// </summary>
        private Window rootWindow;

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // The preview event is raised even when DisableDialogMode is true, so handlers can
            // validate or act in either mode.
            RoutedEventArgs previewEventArgs = RaisePreviewOkayClickEvent();
            if (!DisableDialogMode && rootWindow != null && !previewEventArgs.Handled)
            {
                // DialogResult may only be set on a window shown with ShowDialog. The thread-modal
                // check is also true for a modeless window opened while another window's dialog
                // runs; there setting it throws, and Close alone is used.
                if (ComponentDispatcher.IsThreadModal)
                {
                    try { rootWindow.DialogResult = true; }
                    catch (InvalidOperationException) { }
                }
                // Close runs whether or not DialogResult could be set, so a modeless window still
                // closes.
                rootWindow.Close();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs previewEventArgs = RaisePreviewCancelClickEvent();
            if (!DisableDialogMode && rootWindow != null && !previewEventArgs.Handled)
            {
                // Same rule as OK, but DialogResult is false so ShowDialog reports a cancel.
                if (ComponentDispatcher.IsThreadModal)
                {
                    try { rootWindow.DialogResult = false; }
                    catch (InvalidOperationException) { }
                }
                rootWindow.Close();
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolved at load time because the panel has no parent window while it is being
            // constructed.
            rootWindow = Window.GetWindow(this);
        }

        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Help never closes the window; any action is left to HelpClick handlers.
            RaiseHelpClickEvent();  
        }
    }
}
