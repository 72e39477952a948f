using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// WPF helpers used across WPFUtils and the thread marshallers.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Binds the target's property to the path on the source object, in the property's
        /// default binding mode.
        /// </summary>
        public static BindingExpressionBase SetupBinding(this DependencyObject target, DependencyProperty property, object source, string path)
        {
            Binding binding = new Binding(path);
            binding.Source = source;
            return BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// Binds the target's property to the path on the source object in the given mode.
        /// </summary>
        public static BindingExpressionBase SetupBinding(this DependencyObject target, DependencyProperty property, object source, string path, BindingMode mode)
        {
            Binding binding = new Binding(path);
            binding.Source = source;
            binding.Mode = mode;
            return BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// The visual parents of the element, nearest first, up to the root. For elements that are
        /// not visuals, such as content elements, the logical parent is used.
        /// </summary>
        public static IEnumerable<DependencyObject> VisualAncestors(this DependencyObject element)
        {
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                yield return parent;
                parent = GetParent(parent);
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(element);
            }
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// Returns the resource under the key, searching merged dictionaries too, or null when
        /// there is none or the key is null.
        /// </summary>
        public static object TryFindResource(this ResourceDictionary dictionary, object key)
        {
            return (key != null && dictionary.Contains(key)) ? dictionary[key] : null;
        }

        /// <summary>
        /// Returns the first visual descendant of type T, searched depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = (child as T) ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the action once on the dispatcher's thread after the delay. The returned timer
        /// can be stopped to cancel the call before it runs.
        /// </summary>
        public static DispatcherTimer DelayInvoke(this Dispatcher dispatcher, Action action, TimeSpan delay)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            timer.Interval = delay;
            timer.Tick += delegate(object sender, EventArgs e)
            {
                timer.Stop();
                action();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Runs the action once on the dispatcher's thread after the given milliseconds.
        /// </summary>
        public static DispatcherTimer DelayInvoke(this Dispatcher dispatcher, Action action, int delayMS)
        {
            return DelayInvoke(dispatcher, action, TimeSpan.FromMilliseconds(delayMS));
        }
    }
}
