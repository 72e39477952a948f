/*
 * Attached properties let a ComboBox run an ICommand, a cancelable preview event, or both when the
 * user picks an item by releasing the left mouse button or pressing Return. Both properties wire
 * the same two preview input handlers, and both handlers feed DoPreviewSelection. That method
 * finds the picked item container and maps it to its data item. It then lets the helper, if any,
 * cancel the pick, and otherwise runs the command with the item, passed first through the optional
 * converter property. The class also implements the helper interface with a plain event, and
 * setting a command binds the ComboBox's IsEnabled to it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Operation to perform when a preview selection event occurs:
	///	A command may Execute()
	/// The event may be canceled
	/// Another event may be fired in an event handler.
	/// </summary>
	public class ComboBoxExtensions : IPreviewSelectionChangedHelper
    {
        /// <summary>
        /// Attached command that receives the picked data item; its change callback wires the input
        /// handlers and the IsEnabled binding.
        /// </summary>
        public static readonly DependencyProperty SelectionChangeCommandProperty =
            DependencyProperty.RegisterAttached("SelectionChangeCommand", typeof(ICommand), typeof(ComboBoxExtensions),
                new FrameworkPropertyMetadata(null, OnSelectionChangeCommandChanged));


        public static ICommand GetSelectionChangeCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(SelectionChangeCommandProperty);
        }

        public static void SetSelectionChangeCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(SelectionChangeCommandProperty, value);
        }


        /// <summary>
        /// Handlers are added only on a null to non-null change and removed only on non-null to
        /// null, so swapping one command for another keeps exactly one subscription. They are shared
        /// with the preview helper, so while a helper is attached they are left as they are.
        /// </summary>
        static void OnSelectionChangeCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;

            if (e.NewValue != null)
            {
                // IsEnabled is bound through SetupBinding against the new command with the path
                // "CanExecute"; clearing the command removes that binding, so IsEnabled falls back
                // to its own value.
                comboBox.SetupBinding(ComboBox.IsEnabledProperty, e.NewValue, "CanExecute");
            }
            else
            {
                BindingOperations.ClearBinding(comboBox, ComboBox.IsEnabledProperty);
            }

            if (e.NewValue != null && e.OldValue == null && GetPreviewSelectionChangedHelper(comboBox) == null)
            {
                comboBox.PreviewMouseLeftButtonUp += comboBox_PreviewMouseLeftButtonUp;
                comboBox.PreviewKeyDown += comboBox_PreviewKeyDown;
            }
            else if (e.NewValue == null && e.OldValue != null && GetPreviewSelectionChangedHelper(comboBox) == null)
            {
                comboBox.PreviewMouseLeftButtonUp -= comboBox_PreviewMouseLeftButtonUp;
                comboBox.PreviewKeyDown -= comboBox_PreviewKeyDown;
            }
        }


        static void comboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element hit, such as a TextBlock inside the item
            // template, so the walk climbs from it to the enclosing ComboBoxItem; a release
            // outside any item yields null.
            ComboBoxItem item = FindComboBoxItem(e.OriginalSource as DependencyObject);

            DoPreviewSelection((ComboBox)sender, item, e);
        }

        
        static void comboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return counts as a pick; arrow keys and all other keys pass through unhandled,
            // so normal keyboard navigation still moves the highlight.
            if (e.Key != Key.Return)
            {
                return;
            }
            else
            {
                // A key press has no hit source, so the highlighted container stands in for the
                // clicked one.
                ComboBoxItem item = FindHighlightedComboBoxItem((ComboBox)sender);

                DoPreviewSelection((ComboBox)sender, item, e);
            }
        }


        static void DoPreviewSelection(ComboBox sender, ComboBoxItem item, RoutedEventArgs e)
        {
            // No container means the input did not land on an item, so neither the preview nor the
            // command runs.
            if(item == null)
            {
                return;
            }

            var helper = GetPreviewSelectionChangedHelper(sender);
            if (helper != null)
            {
                // Maps the container back to its data item, so handlers see the bound object
                // rather than the ComboBoxItem.
                var newSelection = sender.ItemContainerGenerator.ItemFromContainer(item);
                PreviewSelectionChangedEventArgs args = new PreviewSelectionChangedEventArgs();
                args.NewSelection = newSelection;

                // Handlers run synchronously and may set Cancel on these shared args before the
                // check below reads it.
                helper.RaisePreviewSelectionChangedEvent(sender, args);

                if (args.Cancel)
                {
                    // Marking the input handled stops further routing of the click or key, so the
                    // ComboBox's own handlers do not see it; the drop-down is closed by hand, and
                    // the return skips the command.
                    e.Handled = true;
                    sender.IsDropDownOpen = false;

                    return;
                }
            }

            ICommand command = GetSelectionChangeCommand(sender);
            if (command != null)
            {
                // An ISelectionCommand with HandleUISelection true takes over the pick: the input
                // is swallowed and the drop-down closed as on cancel, but the command still runs.
                // Any other command runs alongside the ComboBox's normal selection.
                if (command is ISelectionCommand && ((ISelectionCommand)command).HandleUISelection)
                {
                    e.Handled = true;
                    sender.IsDropDownOpen = false;
                }

                object newSelection = sender.ItemContainerGenerator.ItemFromContainer(item);
                var converter = GetSelectionChangeCommandParamConverter(sender);
                if (converter != null)
                {
                    // The converter gets target type object, no parameter and the current culture,
                    // and its result replaces the data item as the command parameter.
                    newSelection = converter.Convert(newSelection, typeof(object), null, CultureInfo.CurrentCulture);
                }

                command.Execute(newSelection);
            }
        }

        static ComboBoxItem FindComboBoxItem(DependencyObject child)
        {
            ComboBoxItem ret = child as ComboBoxItem;

            // Climbs one visual parent at a time until a ComboBoxItem is found or the parent
            // becomes null.
            while (ret == null && child != null)
            {
                child = VisualTreeHelper.GetParent(child);

                ret = child as ComboBoxItem;
            }

            return ret;
        }

        static ComboBoxItem FindHighlightedComboBoxItem(ComboBox comboBox)
        {
            ComboBoxItem ret = null;

            // Scans containers in index order and returns the first highlighted one; items whose
            // container has not been generated give null from ContainerFromIndex and are skipped.
            for (int ii = 0; ii < comboBox.Items.Count; ++ii)
            {
                ComboBoxItem child = comboBox.ItemContainerGenerator.ContainerFromIndex(ii) as ComboBoxItem;

                if (child != null && child.IsHighlighted)
                {
                    ret = child;
                    break;
                }
            }

            return ret;
        }








        /// <summary>
        /// Attached helper whose PreviewSelectionChanged event can cancel a pick before the command
        /// runs.
        /// </summary>
        public static readonly DependencyProperty PreviewSelectionChangedHelperProperty =
            DependencyProperty.RegisterAttached("PreviewSelectionChangedHelper", typeof(IPreviewSelectionChangedHelper), typeof(ComboBoxExtensions),
                new FrameworkPropertyMetadata(null, OnPreviewSelectionChangedHelperChanged));

        public static IPreviewSelectionChangedHelper GetPreviewSelectionChangedHelper(DependencyObject d)
        {
            return (IPreviewSelectionChangedHelper)d.GetValue(PreviewSelectionChangedHelperProperty);
        }

        public static void SetPreviewSelectionChangedHelper(DependencyObject d, IPreviewSelectionChangedHelper value)
        {
            d.SetValue(PreviewSelectionChangedHelperProperty, value);
        }


        /// <summary>
        /// Like the command property, this subscribes on a null to non-null change and unsubscribes
        /// on non-null to null, and leaves the shared handlers as they are while a command is
        /// attached, so each pick runs the preview and the command once.
        /// </summary>
        static void OnPreviewSelectionChangedHelperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;

            if (e.NewValue != null && e.OldValue == null && GetSelectionChangeCommand(comboBox) == null)
            {
                comboBox.PreviewMouseLeftButtonUp += comboBox_PreviewMouseLeftButtonUp;
                comboBox.PreviewKeyDown += comboBox_PreviewKeyDown;
            }
            else if (e.NewValue == null && e.OldValue != null && GetSelectionChangeCommand(comboBox) == null)
            {
                comboBox.PreviewMouseLeftButtonUp -= comboBox_PreviewMouseLeftButtonUp;
                comboBox.PreviewKeyDown -= comboBox_PreviewKeyDown;
            }
        }








        #region IPreviewSelectionChangedHelper Members
        /// <summary>
        /// Instance event, so a ComboBoxExtensions object can itself be set as the helper; handlers
        /// cancel a pick by setting Cancel on the args.
        /// </summary>
        public event EventHandler<PreviewSelectionChangedEventArgs> PreviewSelectionChanged;

        public void RaisePreviewSelectionChangedEvent(object sender, PreviewSelectionChangedEventArgs args)
        {
            // With no subscribers nothing is raised and args.Cancel stays false, so the pick goes
            // on to the command.
            if (PreviewSelectionChanged != null)
            {
                PreviewSelectionChanged(sender, args);
            }
        }

        #endregion








        /// <summary>
        /// Optional converter applied to the data item before it reaches the command; without one
        /// the item itself is the parameter. It has no change callback, so it can be set before or
        /// after the command.
        /// </summary>
        public static readonly DependencyProperty SelectionChangeCommandParamConverterProperty =
            DependencyProperty.RegisterAttached("SelectionChangeCommandParamConverter", typeof(IValueConverter), typeof(ComboBoxExtensions),
                new FrameworkPropertyMetadata(null));

        public static IValueConverter GetSelectionChangeCommandParamConverter(DependencyObject d)
        {
            return (IValueConverter)d.GetValue(SelectionChangeCommandParamConverterProperty);
        }

        public static void SetSelectionChangeCommandParamConverter(DependencyObject d, IValueConverter value)
        {
            d.SetValue(SelectionChangeCommandParamConverterProperty, value);
        }




    }

    /// <summary>
    /// Cancel comes from CancelEventArgs and starts false; NewSelection holds the data item behind
    /// the picked container.
    /// </summary>
    public class PreviewSelectionChangedEventArgs : CancelEventArgs
    {
        public object NewSelection { get; set; }
    }






}
