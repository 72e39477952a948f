using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  /// <summary>
  /// Enables to get attached events of the focus events on controls.
  /// </summary>
  public class FocusHelper
  {
    /// <summary>
    /// Identifies IsRegistered dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRegisteredProperty =
      DependencyProperty.RegisterAttached("IsRegistered",
      typeof(bool), typeof(FocusHelper),
      new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsRegisteredChanged)));

    /// <summary>
    /// Gets IsRegistered
    /// When this property is set to true the
    /// GotFocus and LostFocus events
    /// are hooked up to SetHasFocus
    /// </summary>
    public static bool GetIsRegistered(DependencyObject d)
    {
      return (bool)d.GetValue(IsRegisteredProperty);
    }

    /// <summary>
    /// Sets IsRegistered
    /// When this property is set to true the
    /// GotFocus and LostFocus events
    /// are hooked up to SetHasFocus
    /// </summary>
    public static void SetIsRegistered(DependencyObject d, bool value)
    {
      d.SetValue(IsRegisteredProperty, value);
    }

    /// <summary>
    /// Changes if the element is registered or not.
    /// </summary>
    private static void OnIsRegisteredChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      UIElement element = d as UIElement;
      if (element != null)
      {
        if ((bool)e.NewValue)
        {
          // Setting true twice adds each handler twice, while setting false removes only one copy.
          element.GotFocus += element_GotFocus;
          element.LostFocus += element_LostFocus;
        }
        else
        {
          // Handlers are removed when the property is set to false, so the element stops updating
          // HasFocus.
          element.GotFocus -= element_GotFocus;
          element.LostFocus -= element_LostFocus;
        }
      }
    }

    /// <summary>
    /// Sets HasFocus to true on the element that raised the got focus event.
    /// </summary>    
    private static void element_GotFocus(object sender, RoutedEventArgs e)
    {
      DependencyObject d = sender as DependencyObject;
      if (d != null)
      {
        // GotFocus is a routed event, so it also fires here when a child element takes focus.
        SetHasFocus(d, true);
      }
    }

    /// <summary>
    /// Sets HasFocus to false on the element that raised the lost focus event.
    /// </summary>
    private static void element_LostFocus(object sender, RoutedEventArgs e)
    {
      DependencyObject d = sender as DependencyObject;
      if (d != null)
      {
        SetHasFocus(d, false);
      }
    }

    /// <summary>
    /// Key needed for setting the read-only property.
    /// </summary> 
    private static readonly DependencyPropertyKey HasFocusPropertyKey =
      DependencyProperty.RegisterAttachedReadOnly("HasFocus",
      typeof(bool), typeof(FocusHelper),
      new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Identifies read-only HasFocus dependency property.
    /// </summary>
    public readonly static DependencyProperty HasFocusProperty = HasFocusPropertyKey.DependencyProperty;

    /// <summary>
    /// HasFocus is a read-only dependency property.  It is tied to the
    /// element's attached focus events.
    /// </summary>
    public static bool GetHasFocus(DependencyObject d)
    {
      return (bool)d.GetValue(HasFocusProperty);
    }

    /// <summary>
    /// This private setter is called by element_GotFocus
    /// and element_LostFocus
    /// </summary>
    private static void SetHasFocus(DependencyObject d, bool value)
    {
      // Writing through the key is what a read-only dependency property requires.
      d.SetValue(HasFocusPropertyKey, value);
    }
  }
}
