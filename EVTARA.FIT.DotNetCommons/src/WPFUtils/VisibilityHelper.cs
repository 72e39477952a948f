/*
 * Attached properties that drive an element's Visibility from a bool: when IsVisible changes,
 * OnIsVisibleChanged sets Visibility to Visible for true, or to the element's FalseVisibility
 * value (Collapsed by default) for false. Visibility is only recomputed on an IsVisible change, so
 * FalseVisibility must be set before IsVisible turns false to take effect.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public class VisibilityHelper
    {
        /// <summary>
        /// Defaults to true, so the callback, and thus any Visibility write, runs only once the
        /// value first changes away from true.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty
            = DependencyProperty.RegisterAttached("IsVisible", typeof(bool),
                typeof(VisibilityHelper), new FrameworkPropertyMetadata(true,
                            new PropertyChangedCallback(OnIsVisibleChanged)));

        public static readonly DependencyProperty FalseVisibilityProperty
            = DependencyProperty.RegisterAttached("FalseVisibility", typeof(Visibility),
            typeof(VisibilityHelper),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        public static Visibility GetFalseVisibility(DependencyObject d)
        {
            return (Visibility)d.GetValue(FalseVisibilityProperty);
        }

        public static void SetFalseVisibility(DependencyObject d, Visibility value)
        {
            d.SetValue(FalseVisibilityProperty, value);
        }

        public static bool GetIsVisible(DependencyObject d)
        {
            // A null object reads as true, the same as the property's default.
            bool result = true;
            if (d != null)
            {
                result = (bool)d.GetValue(IsVisibleProperty);
            }
            return result;
        }


        public static void SetIsVisible(DependencyObject d, bool value)
        {
            if (d != null)
            {
                d.SetValue(IsVisibleProperty, value);
            }
        }


        static void OnIsVisibleChanged(DependencyObject d,
                                    DependencyPropertyChangedEventArgs e)
        {

            bool isVisible;
            if (e.NewValue == null)
            {
                isVisible = false;
            }
            else
            {
                isVisible = (bool)e.NewValue;
            }
            // Objects that are not UIElements have no Visibility and are left unchanged.
            UIElement uiElem = d as UIElement;
            if (uiElem != null)
            {
                uiElem.Visibility = isVisible ? Visibility.Visible
                                     : GetFalseVisibility(d);
            }
        }
    }
}
