using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  /// <summary>
  /// Controls in design mode visually similar to at runtime.
  /// Attached properties of this class can be used to access
  /// the styles and resources of the original application.
  /// </summary>
  public class DesignerSupport
  {
    /// <summary>
    /// Defines whether the control is in design mode.
    /// </summary>
    public static bool IsInDesignMode
    {
      get
      {
        // The default value of the design-mode property's metadata is what the designer host
        // overrides, so reading it needs no element instance; at runtime it stays false.
        return (bool)DesignerProperties.IsInDesignModeProperty.
          GetMetadata(typeof(DependencyObject)).DefaultValue;
      }
    }

    /// <summary>
    /// Identifies the Resources attached property. This attached property
    /// can be used to inherit resources in design mode.
    /// If in the control the resource dictionary can nor be located with a
    /// static resource markup extension then we try to locate if with a dynamic one.
    /// </summary>
    public static readonly DependencyProperty ResourcesProperty =
      DependencyProperty.RegisterAttached("Resources", typeof(string),
      typeof(DesignerSupport), new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnResourcesChanged)));

    /// <summary>
    /// Gets the Resources property. This dependency property
    /// indicates the resource dictionary of the control.
    /// </summary>
    public static string GetResources(DependencyObject d)
    {
      return (string)d.GetValue(ResourcesProperty);
    }

    /// <summary>
    /// Sets the Resources property. This dependency property
    /// indicates the resource dictionary of the control.
    /// </summary>
    public static void SetResources(DependencyObject d, string value)
    {
      d.SetValue(ResourcesProperty, value);
    }

    /// <summary>
    /// Changes the resources at design time.
    /// </summary>
    private static void OnResourcesChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      // Only in design mode and only for framework elements; every other case leaves the element
      // untouched.
      if (DesignerProperties.GetIsInDesignMode(d) &&
        d is FrameworkElement)
      {
        ResourceDictionary dict = new ResourceDictionary();
        // A null or empty new value makes the Uri constructor throw, so clearing this property in
        // design mode raises an exception.
        dict.Source = new Uri(e.NewValue as string, UriKind.Relative);
        ((FrameworkElement)d).Resources.MergedDictionaries.Add(dict);
      }
    }

    /// <summary>
    /// Identifies the DesignerFontFamily attached property. This attached property
    /// can be used to set the fontfamily of the contorl in design mode.
    /// If the fontfamily is set with static resource markup extension then
    /// it does not not work at design time. In design time we ar not trying to
    /// locate the resources hence the fontfamily could not be set.
    /// </summary>
    public static readonly DependencyProperty DesignerFontFamilyProperty =
      DependencyProperty.RegisterAttached("DesignerFontFamily",
      typeof(FontFamily), typeof(DesignerSupport),
      new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnDesignerFontFamilyChanged)));

    /// <summary>
    /// Gets the DesignerFontFamily property. This dependency property
    /// indicates the fontfamily of the control.
    /// </summary>
    public static FontFamily GetDesignerFontFamily(DependencyObject d)
    {
      return (FontFamily)d.GetValue(DesignerFontFamilyProperty);
    }

    /// <summary>
    /// Sets the DesignerFontFamily property. This dependency property
    /// indicates the fontfamily of the control.
    /// </summary>
    public static void SetDesignerFontFamily(DependencyObject d, FontFamily value)
    {
      d.SetValue(DesignerFontFamilyProperty, value);
    }

    /// <summary>
    /// Changes the fontfamily at designtime.
    /// </summary>
    private static void OnDesignerFontFamilyChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(d))
      {
        // The font family is written as the inherited TextElement value, so children that inherit
        // text properties pick it up too.
        TextElement.SetFontFamily(d, e.NewValue as FontFamily);
      }
    }

    /// <summary>
    /// Identifies the DesignerFontSize attached property. This attached property
    /// can be used to set the fontsize of the contorl in design mode.
    /// If the fontsize is set with static resource markup extension then
    /// it does not not work at design time. In design time we ar not trying to
    /// locate the resources hence the fontsize could not be set.
    /// </summary>
    public static readonly DependencyProperty DesignerFontSizeProperty =
      DependencyProperty.RegisterAttached("DesignerFontSize",
      typeof(double), typeof(DesignerSupport),
      new FrameworkPropertyMetadata(0.0,
        new PropertyChangedCallback(OnDesignerFontSizeChanged)));

    /// <summary>
    /// Gets the DesignerFontSize property. This dependency property
    /// indicates the fontsize of the control.
    /// </summary>
    public static double GetDesignerFontSize(DependencyObject d)
    {
      return (double)d.GetValue(DesignerFontSizeProperty);
    }

    /// <summary>
    /// Sets the DesignerFontSize property. This dependency property
    /// indicates the fontsize of the control.
    /// </summary>
    public static void SetDesignerFontSize(DependencyObject d, double value)
    {
      d.SetValue(DesignerFontSizeProperty, value);
    }

    /// <summary>
    /// Changes the fontsize at designtime.
    /// </summary>
    private static void OnDesignerFontSizeChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(d))
      {
        // The default of 0.0 is handed straight to TextElement.SetFontSize when the property is
        // reset, and font sizes must be positive.
        TextElement.SetFontSize(d, (double)e.NewValue);
      }
    }

    /// <summary>
    /// Identifies the LocalizedTextSource attached property. This attached property
    /// AT design time sets the localization xml to be used for the desing time
    /// visual preview.
    /// </summary>
    public static readonly DependencyProperty LocalizedTextSourceProperty =
      DependencyProperty.RegisterAttached("LocalizedTextSource", typeof(Uri),
      typeof(DesignerSupport), new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnLocalizedTextSourceChanged)));

    /// <summary>
    /// Gets the LocalizedTextSource property. This dependency property
    /// indicates the localization data path of the control.
    /// </summary>
    public static Uri GetLocalizedTextSource(DependencyObject d)
    {
      return (Uri)d.GetValue(LocalizedTextSourceProperty);
    }

    /// <summary>
    /// Sets the LocalizedTextSource property. This dependency property
    /// indicates the localization data path of the control.
    /// </summary>
    public static void SetLocalizedTextSource(DependencyObject d, Uri value)
    {
      d.SetValue(LocalizedTextSourceProperty, value);
    }

    /// <summary>
    /// Changes the localization data file at design time.
    /// </summary>
    private static void OnLocalizedTextSourceChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(d))
      {
        // The shared translation tables are changed for every control in the designer, not only
        // for this element.
        TranslationTables.Instance.XmlDataProvider.Source = (Uri)e.NewValue;
      }
    }

    /// <summary>
    /// Identifies the DesignerStyle attached property.
    /// This attached property can be used to
    /// set a style in design mode to an element.
    /// </summary>
    public static readonly DependencyProperty DesignerStyleProperty =
      DependencyProperty.RegisterAttached("DesignerStyle", typeof(Style),
      typeof(DesignerSupport), new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnDesignerStyleChanged)));

    /// <summary>
    /// Gets the Style property. This dependency property
    /// indicates the style to be set to the control.
    /// </summary>
    public static Style GetDesignerStyle(DependencyObject d)
    {
      return (Style)d.GetValue(DesignerStyleProperty);
    }

    /// <summary>
    /// Sets the Style property. This dependency property
    /// indicates the style to be set to the control.
    /// </summary>
    public static void SetDesignerStyle(DependencyObject d, Style value)
    {
      d.SetValue(DesignerStyleProperty, value);
    }

    /// <summary>
    /// Changes the style at design time.
    /// </summary>
    private static void OnDesignerStyleChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(d) &&
        d is FrameworkElement)
      {
        // Assigning a style replaces the element's style entirely; a null new value removes it.
        MiscUtils.Cast<FrameworkElement>(d).Style = e.NewValue as Style;
      }
    }

    /// <summary>
    /// Some properties are internal and cannot be acceses from outside. This attached 
    /// property enables setting these properties any time to any dependency object.
    /// For example: the internal <see href="Panel.BackgroundProperty"/> is used by the <see cref="Grid"/>.
    /// After using this attached property the Background of a control won't propagate properly.
    /// </summary>
    public static readonly DependencyProperty DesignerPropertiesProperty =
      DependencyProperty.RegisterAttached("DesignerProperties", typeof(SetterBaseCollection),
      typeof(DesignerSupport), new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnDesignerPropertiesChanged)));

    /// <summary>
    /// Gets the DesignerProperties property. This dependency property
    /// indicates properties to be set forcefully at design time on the control.
    /// </summary>
    public static SetterBaseCollection GetDesignerProperties(DependencyObject d)
    {
      return (SetterBaseCollection)d.GetValue(DesignerPropertiesProperty);
    }

    /// <summary>
    /// Sets the DesignerProperties property. This dependency property
    /// indicates properties to be set forcefully at design time on the control.
    /// </summary>
    public static void SetDesignerProperties(DependencyObject d, SetterBaseCollection value)
    {
      d.SetValue(DesignerPropertiesProperty, value);
    }

    /// <summary>
    /// Sets the properties at design time.
    /// </summary>
    private static void OnDesignerPropertiesChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      // The callback can return early here or on the next check, so nothing is changed at runtime.
      if (d == null)
      {
        return;
      }

      // Only in design mode.
      if (!DesignerProperties.GetIsInDesignMode(d))
      {
        return;
      }

      // Setting the properties forcefully.
      SetterBaseCollection coll = e.NewValue as SetterBaseCollection;
      if (coll != null)
      {
        // Only plain Setter entries are applied; event setters and other SetterBase kinds are
        // skipped by OfType.
        foreach (Setter setter in coll.OfType<Setter>())
        {
          // Values are set locally and outrank styles and triggers, and they are not cleared when
          // the collection is later replaced.
          d.SetValue(setter.Property, setter.Value);
        }
      }
    }
  }
}
