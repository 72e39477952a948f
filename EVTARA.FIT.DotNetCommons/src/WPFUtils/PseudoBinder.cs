/*
 * Lets a value reach a dependency property without a regular WPF binding on that property.
 * PseudoBinder offers attached properties: setting BoundValue on an element copies the value into
 * whichever property BoundProperty names on the same element, and attaching a PseudoBinding hands
 * it that element as its Target. PseudoBinding is a FrameworkElement whose BoundValue,
 * BoundProperty and Target changes each push BoundValue onto Target, so the three can be set in
 * any order.
 */
using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  public class PseudoBinder
  {
    /*
     * pseudo-binding:
     * 
     * have a dummy dependency-object capable of having it's bound-properties implicitly changed
     * but not implicitly wired into any "physical" parent objects
     */





    public static readonly DependencyProperty BoundValueProperty =
      DependencyProperty.RegisterAttached("BoundValue", typeof(object), typeof(PseudoBinder), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnBoundValueChanged)));

    public static object GetBoundValue(DependencyObject d)
    {
      return d.GetValue(BoundValueProperty);
    }

    public static void SetBoundValue(DependencyObject d, object value)
    {
      d.SetValue(BoundValueProperty, value);
    }

    /// <summary>
    /// If BoundProperty is still null when BoundValue changes, the value is not copied, and setting
    /// BoundProperty later does not copy it either, since only this callback writes it.
    /// </summary>
    static void OnBoundValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var boundProperty = GetBoundProperty(d);
      if (boundProperty != null)
      {
        // set pseudo-bound property
        d.SetValue(boundProperty, e.NewValue);
      }
    }




    public static readonly DependencyProperty BoundPropertyProperty =
      DependencyProperty.RegisterAttached("BoundProperty", typeof(DependencyProperty), typeof(PseudoBinder), new FrameworkPropertyMetadata(null));

    public static DependencyProperty GetBoundProperty(DependencyObject d)
    {
      return (DependencyProperty)d.GetValue(BoundPropertyProperty);
    }

    public static void SetBoundProperty(DependencyObject d, DependencyProperty value)
    {
      d.SetValue(BoundPropertyProperty, value);
    }



    public static readonly DependencyProperty BindingProperty =
      DependencyProperty.RegisterAttached("Binding", typeof(PseudoBinding), typeof(PseudoBinder), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnBindingChanged)));

    public static PseudoBinding GetBinding(DependencyObject d)
    {
      return (PseudoBinding)d.GetValue(BindingProperty);
    }

    public static void SetBinding(DependencyObject d, PseudoBinding value)
    {
      d.SetValue(BindingProperty, value);
    }

    /// <summary>
    /// The old binding is detached first, so it stops writing to this element; its Target and
    /// DataContext are cleared. The new binding gets the element as Target before SetupBinding runs
    /// with the element's DataContext property.
    /// </summary>
    private static void OnBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var binding = e.OldValue as PseudoBinding;
      if (binding != null)
      {
        binding.Target = null;
        binding.DataContext = null;
      }

      binding = e.NewValue as PseudoBinding;
      if (binding != null)
      {
        binding.Target = d;
        binding.SetupBinding(FrameworkElement.DataContextProperty, d, "DataContext");
      }
    }
  }






  /// <summary>
  /// Holds the value, the property to write and the target as dependency properties of its own, so
  /// each of them can be bound or styled on this element.
  /// </summary>
  public class PseudoBinding : FrameworkElement
  {
    public static readonly DependencyProperty BoundValueProperty =
      DependencyProperty.Register("BoundValue", typeof(object), typeof(PseudoBinding), new FrameworkPropertyMetadata(null, OnBoundValueChanged));

    /// <summary>
    /// Set by the first BoundValue change, even before a target exists; until then the default null
    /// is never pushed onto a target's property.
    /// </summary>
    private bool _boundValueSet;

    public object BoundValue
    {
      get { return GetValue(BoundValueProperty); }
      set { SetValue(BoundValueProperty, value); }
    }

    private static void OnBoundValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PseudoBinding)d).OnBoundValueChanged(e);
    }

    /// <summary>
    /// The write happens only when both Target and BoundProperty are known; otherwise the flag
    /// alone records the value for the later callbacks.
    /// </summary>
    protected virtual void OnBoundValueChanged(DependencyPropertyChangedEventArgs e)
    {
      if (Target != null && BoundProperty != null)
      { Target.SetValue(BoundProperty, e.NewValue); }

      _boundValueSet = true;
    }



    public static readonly DependencyProperty BoundPropertyProperty =
      DependencyProperty.Register("BoundProperty", typeof(DependencyProperty), typeof(PseudoBinding), new FrameworkPropertyMetadata(null, OnBoundPropertyChanged));

    public DependencyProperty BoundProperty
    {
      get { return (DependencyProperty)GetValue(BoundPropertyProperty); }
      set { SetValue(BoundPropertyProperty, value); }
    }

    private static void OnBoundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PseudoBinding)d).OnBoundPropertyChanged(e);
    }

    /// <summary>
    /// Writes the current value into the newly named property, for example when BoundValue was set
    /// before BoundProperty. The previously named property keeps whatever was written to it.
    /// </summary>
    protected virtual void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if (Target != null && e.NewValue != null)
      {
        if (_boundValueSet)
        {
          Target.SetValue((DependencyProperty)e.NewValue, BoundValue);
        }
      }
    }




    public static readonly DependencyProperty TargetProperty =
      DependencyProperty.Register("Target", typeof(DependencyObject), typeof(PseudoBinding), new FrameworkPropertyMetadata(null, OnTargetChanged));

    public DependencyObject Target
    {
      get { return (DependencyObject)GetValue(TargetProperty); }
      set { SetValue(TargetProperty, value); }
    }


    private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PseudoBinding)d).OnTargetChanged(e);
    }

    /// <summary>
    /// The binding is moved from the old target's logical children to the new one's before the
    /// value is written to the new target.
    /// </summary>
    protected virtual void OnTargetChanged(DependencyPropertyChangedEventArgs e)
    {
      TryRemoveLogicalChild(e.OldValue, this);
      TryAddLogicalChild(e.NewValue, this);

      if (e.NewValue != null && BoundProperty != null)
      {
        if (_boundValueSet)
        {
          ((DependencyObject)e.NewValue).SetValue(BoundProperty, BoundValue);
        }
      }
    }

    // calls (non-public) AddLogicalChild(), when exists
    private void TryAddLogicalChild(object target, object child)
    {
      if (target == null)
      { return; }

      // The lookup goes by name on the target's runtime type; any exception from the invoke is
      // swallowed, so a target that refuses the child still receives the value.
      var method = target.GetType().GetMethod("AddLogicalChild", BindingFlags.NonPublic | BindingFlags.Instance);
      if (method != null)
      {
        try
        {
          method.Invoke(target, new object[] { child });
        }
        catch { }
      }
    }
    // calls (non-public) RemoveLogicalChild(), when exists
    private void TryRemoveLogicalChild(object target, object child)
    {
      if (target == null)
      { return; }

      var method = target.GetType().GetMethod("RemoveLogicalChild", BindingFlags.NonPublic | BindingFlags.Instance);
      if (method != null)
      {
        try
        {
          method.Invoke(target, new object[] { child });
        }
        catch { }
      }
    }


    /// <summary>
    /// Writes BoundValue even if no value was ever set, so a target can receive the default null
    /// here.
    /// </summary>
    public void UpdateTarget()
    {
      if (Target != null && BoundProperty != null)
      { Target.SetValue(BoundProperty, BoundValue); }
    }
  }
}
