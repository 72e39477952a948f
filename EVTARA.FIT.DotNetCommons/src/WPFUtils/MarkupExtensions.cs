using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  public class ReferenceExtension : MarkupExtension
  {
    /// <summary>
    /// This class combines the capability of binding extension and localname (element name) extension.
    /// If you would like to bind an element whitin the same window better to use the name of the given
    /// element just as with binding extemsion. If you whould like to access an external element you can
    /// use the ElementName. This is the static representation of the Element.
    /// This class uses binding so it can access DependencyProperties of the given element.
    /// </summary>

    public ReferenceExtension()
    {
      binding = new System.Windows.Data.Binding();
      // Let's make one way binding as default.
      binding.Mode = BindingMode.OneWay;

      // Hopefully the users will use path in the constructor.
      Path = "";
    }

    /// <summary>
    /// Path is relative Xaml path to a dependency object property.
    /// Format: ElementName.DependencyProperty. For example:
    /// CanvasConfigurator.Background
    /// <param name="path">Relative xaml path to an UI element's property.</param>
    /// </summary>
    public ReferenceExtension(string path): this()
    {
      // This constructor can be useful in certain situations where
      // user or programmer can write it by himself/herself. Of course
      // you can also use LocalNameExtension but this is source side and default constructor has to
      // implicitly call another.
      Path = path;
    }

    ////////////////////////////////////////////////////////////////////////////
    // Properties
    ////////////////////////////////////////////////////////////////////////////
    
    /// <summary>
    /// The Xaml path to the UI element property.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// The data context for the reference.
    /// If this property is used don't use Path.
    /// </summary>
    public object Source { get; set; }

    ////////////////////////////////////////////////////////////////////////////
    // Methods
    ////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// This is the most important method of MarkupExtensions.
    /// In this case this method is used for invoking a binding extension
    /// and retrieving the value of the reference.
    /// \note All markup extensions are providing their value at load time.
    /// </summary>
    /// <param name="serviceProvider">Service provider.</param>
    /// <returns>The reference.</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // When a Source is given, the Path is read relative to that object instead of being split
      // into an element name.
      if (Source != null)
      {
        // Implement explicit source to be able to reference to resource data itemsource.
        if (Path == string.Empty)
        {
          return Source;
        }
        binding.Source = Source;
        binding.Path = new System.Windows.PropertyPath(Path);

        return binding.ProvideValue(serviceProvider);
      }
      else
      {
        // "CanvasConfigurator.Background" is split at the first dot into element
        // "CanvasConfigurator" and path "Background"; later dots stay in the path.
        int dotPos = Path.IndexOf('.');
        if (dotPos < 0)
        {
          // With no dot the whole text is the element name, and the binding yields the element
          // itself.
          elementName = Path;
          bindingPath = ".";
        }
        else
        {
          // A leading dot would leave the element name empty.
          if (dotPos == 0)
          {
            // Dot can't be first.
            throw new System.ArgumentException("Bad format: " + Path);
          }

          // Parsing the xaml path.
          elementName = Path.Substring(0, dotPos);
          bindingPath = Path.Substring(dotPos + 1);
        }

        // Invoking binding.
        binding.ElementName = elementName;
        binding.Path = new System.Windows.PropertyPath(bindingPath);

        // The same Binding object is shared across calls, so the element name and path are changed
        // on it each time.
        return binding.ProvideValue(serviceProvider);
      }
    }

    /// <summary>
    /// Local name of the UI element.
    /// </summary>
    private string elementName;

    /// <summary>
    /// The property of the UI element.
    /// </summary>
    private string bindingPath;

    /// <summary>
    /// Binding.
    /// </summary>
    private System.Windows.Data.Binding binding;
  }

    public class LocalNameExtension : MarkupExtension
    {
        public LocalNameExtension()
        {
            binding = new System.Windows.Data.Binding();
            binding.Mode = BindingMode.OneWay;
            Name = "";
        }

        public LocalNameExtension(string localName)
            : this()
        {
            Name = localName;
        }       
        public string Name { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Binds to the named element itself with no path, so the value is that element.
            binding.ElementName = Name;
            return binding.ProvideValue(serviceProvider);
        }       
        private string elementName;
        private string bindingPath;
        private System.Windows.Data.Binding binding;
    }

  /// <summary>
  /// This extension is to provide double values in an easier manner.
  /// It is also capeable to parse the "string1/string2" format to be able to give values from
  /// resources using ControlSettings for example:
  /// MinWidth="{DoubleExtension Value={StaticResource ControlSettings.TextBox.mincolwidth}}"
  /// The resource value: TextBox.mincolwidth = 3/4 (internationalizable)
  /// 3 or 4 as string can be parsed to doublein an easy manner at load time which meets the data type required by the element.
  /// </summary>
  [MarkupExtensionReturnType(typeof(double))]
  public class DoubleExtension : MarkupExtension
  {
    public DoubleExtension()
    {
    }

    public DoubleExtension(string value): this()
    {
      Value = value;
    }

    /// <summary>
    /// Can be parsed from string using InvariantCulture.
    /// </summary>
    public string Value { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      double result = 0;
      try
      {
        // Parsing is culture-invariant, so "0.75" works under every UI culture.
        result = double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch
      { // Perhaps the value contains exactly two single double values separated with a "/" char.
        // The fallback only handles exactly one slash: "3/4" gives 3 / 4 = 0.75.
        string[] values = Value.Split('/');
        // Any other unparsable text leaves the result at 0 with no exception.
        if (values.Length == 2)
        {
          // Indeed.
          // Retrieve this doubles.
          double resultX = double.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture);
          // A zero divisor follows double division, so "3/0" gives infinity.
          double resultY = double.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);

          // assing result
          result = resultX / resultY;
          
        }


      }
      return result;
    }
  }

  /// <summary>
  /// This extension is to convert values to double values.
  /// For example: If you'd like to calculate with the actual width
  /// of an element. Many times this value is Nan and it is difficult
  /// to calculate the needed values without hard coding.
  /// This extension converts the needed values which can be combined with simple calculation.
  /// </summary>
  [MarkupExtensionReturnType(typeof(double))]
  public class ToDoubleExtension : MarkupExtension
  {
    public ToDoubleExtension()
    {
    }

    public ToDoubleExtension(int value)
    {
      Value = value;
    }
    /// <summary>
    /// Integer value to be converted to double.
    /// </summary>
    public int Value { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {      
      return Convert.ToDouble(Value);
    }

  }

  [MarkupExtensionReturnType(typeof(bool))]
  public class BoolExtension : MarkupExtension
  {

    public BoolExtension()
    {

    }

    public BoolExtension(string value)
      : this()
    {
      Value = value;
    }

    /// <summary>
    /// Boolean value
    /// </summary>
    public string Value { get; set; }
    
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // Accepts "True" or "False" in any case and throws on other text.
      return bool.Parse(Value);
    }
    
  }
 
  /// <summary>
  /// This extension provides an easy interface for transforming string to int.
  /// </summary>
  [MarkupExtensionReturnType(typeof(int))]
  public class IntExtension : MarkupExtension
  {
    public IntExtension()
    {
    }
    public IntExtension(string value): this()
    {
      Value = value;
    }
    /// <summary>
    /// Can be parsed from string to int.
    /// </summary>
    public string Value { get; set; }
    
  

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // Parsing uses the current culture and throws on text that is not a number or is out of
      // range.
      return int.Parse(Value);
    }
  }

  /// <summary>
  /// WPF type markup extension which implements object comparison.
  /// This object provides the functionality when you wish to compare two object at load time in an easy manner in XAML.
  /// This extension has no direct markup form. Use like:
  /// IsEnabled="{Binding ElementName=myElement, Path=SelectedItem, Converter={ObjectEquality  Parameter=objectA}		}"
  /// The myElement.SelectedItem is compared to the resource which's key is objectA
  /// If the two objects are equal the result is True.
  /// </summary>
  [MarkupExtensionReturnType(typeof(IValueConverter))]
  [ValueConversion(typeof(object),typeof(bool))]
  public class ObjectEqualityExtension : MarkupExtension, IValueConverter
  {
    public object Parameter { get; set; }

    public ObjectEqualityExtension()
    {

    }

    public ObjectEqualityExtension(object parameter)
    {
      Parameter = parameter;
    }

    /// <summary>
    /// This is the most important method of MarkupExtensions.
    /// In this case this method is used for providing the class instance itself as IValueConverter.
    /// </summary>
    /// <param name="serviceProvider">not used</param>
    /// <returns>this</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // The extension itself is returned as the converter, so the Parameter set in XAML goes with
      // it.
      return this;
    }

    /// <summary>
    /// Converts the two objects.
    /// </summary>
    /// <param name="value">Source.</param>
    /// <param name="targetType">not used</param>
    /// <param name="parameter">Target. If null then not used.</param>
    /// <param name="culture">not used</param>
    /// <returns>True if value == parameter.</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The binding's ConverterParameter, when given, wins over the Parameter property.
      if (parameter == null)
      {
        return ItemsAreEqual(value, Parameter);
      }
      else
      {
        return ItemsAreEqual(value, parameter);
      }
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Compares the two objects. Some basic data types are taken into account.
    /// </summary>
    /// <param name="o1">Source.</param>
    /// <param name="o2">Target.</param>
    /// <returns>True if o1 == o2</returns>
    private static bool ItemsAreEqual(object o1, object o2)
    {
      if (o1 is string && o2 is string)
      {
        // Strings compare by value; without this branch boxed strings would compare by reference.
        return (string)o1 == (string)o2;
      }
      else if (o1 is double && o2 is double)
      {
        // The same type is required, so a boxed int 1 and a boxed double 1.0 are not equal.
        return (double)o1 == (double)o2;
      }
      else if (o1 is int && o2 is int)
      {
        return (int)o1 == (int)o2;
      }
      else if (o1 is bool && o2 is bool)
      {
        return (bool)o1 == (bool)o2;
      }
      else if (o1 is System.Enum && o2 is System.Enum)
      {
        // Enum values are equal only when they have the same enum type and value.
        return (o1 as System.Enum).Equals(o2);
      }
      else
      {
        // Other types compare by reference, so separate boxed values of types not listed are never
        // equal.
        return o1 == o2;
      }
    }
  }

  /// <summary>
  /// WPF type markup extension which implements object comparison.
  /// This object provides the functionality when you wish to compare two object at load time in an easy manner in XAML.
  /// This extension has no direct markup form. Use like:
  /// IsEnabled="{Binding ElementName=myElement, Path=SelectedItem, Converter={ObjectInequality Parameter=objectA}		}"
  /// The myElement.SelectedItem is compared to the resource which's key is objectA
  /// If the two objects are not equal the result is True.
  /// </summary>
  [MarkupExtensionReturnType(typeof(IValueConverter))]
  [ValueConversion(typeof(object), typeof(bool))]
  public class ObjectInequalityExtension : MarkupExtension, IValueConverter
  {
    public object Parameter { get; set; }

    public ObjectInequalityExtension()
    {

    }

    public ObjectInequalityExtension(object parameter)
    {
      Parameter = parameter;
    }

    /// <summary>
    /// This is the most important method of MarkupExtensions.
    /// In this case this method is used for providing the class instance itself as IValueConverter.
    /// </summary>
    /// <param name="serviceProvider">not used</param>
    /// <returns>this</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }

    /// <summary>
    /// Converts the two objects.
    /// </summary>
    /// <param name="value">Source.</param>
    /// <param name="targetType">not used</param>
    /// <param name="parameter">Target. If null then not used.</param>
    /// <param name="culture">not used</param>
    /// <returns>False if value == parameter.</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Negates the same comparison used for equality; a null binding parameter falls back to
      // Parameter.
      if (parameter == null)
      {
        return !ItemsAreEqual(value, Parameter);
      }
      else
      {
        return !ItemsAreEqual(value, parameter);
      }
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Compares the two objects. Some basic data types are taken into account.
    /// </summary>
    /// <param name="o1">Source.</param>
    /// <param name="o2">Target.</param>
    /// <returns>True if o1 == o2</returns>
    private static bool ItemsAreEqual(object o1, object o2)
    {
      if (o1 is string && o2 is string)
      {
        return (string)o1 == (string)o2;
      }
      else if (o1 is double && o2 is double)
      {
        return (double)o1 == (double)o2;
      }
      else if (o1 is int && o2 is int)
      {
        return (int)o1 == (int)o2;
      }
      else if (o1 is bool && o2 is bool)
      {
        return (bool)o1 == (bool)o2;
      }
      else if (o1 is System.Enum && o2 is System.Enum)
      {
        return (o1 as System.Enum).Equals(o2);
      }
      else
      {
        return o1 == o2;
      }
    }
  }

  /// <summary>
  /// This markup extension provides an easy dynamic way to retrieve enum values.
  /// Use like
  /// <ComboBox
  ///   ItemsSource="{Binding Source={ControlSettings:EnumValues local:MyEnum}}"
  ///   />
  /// </summary>
  [MarkupExtensionReturnType(typeof(System.Collections.Generic.IEnumerable<System.Enum>))]
  public class EnumValuesExtension : MarkupExtension, System.Collections.Generic.IEnumerable<System.Enum>
  {
    public EnumValuesExtension()
      : base()
    {

    }

    public EnumValuesExtension(System.Type type)
    {
      Type = type;
    }

    public System.Type Type { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (Type != null)
      {
        // Returns the enum's values as an array; a type that is not an enum throws.
        return System.Enum.GetValues(Type);
      }
      else
      {
        // With no Type the result is an empty sequence instead of an exception.
        return System.Linq.Enumerable.Empty<System.Enum>();
      }
    }

    public System.Collections.Generic.IEnumerator<System.Enum> GetEnumerator()
    {
      if (Type != null)
      {
        // The extension can also be enumerated itself and yields the same values as ProvideValue.
        return System.Linq.Enumerable.Cast<System.Enum>(System.Enum.GetValues(Type)).GetEnumerator();
      }
      else
      {
        return System.Linq.Enumerable.Empty<System.Enum>().GetEnumerator();
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
  }

}
