#define SUPPORT_GRID_DEFINTION_BINDING

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  public class PersistentProperties
  {
    private static SimpleStorage _Storage;
    private static Dictionary<string, Dictionary<DependencyProperty, object>> _Data;

    private static bool _exitEventAttached;
    private static Dictionary<Type, DependencyProperty[]> _DefaultProperties;


    static PersistentProperties()
    {
      _DefaultProperties = new Dictionary<Type, DependencyProperty[]>();
      _DefaultProperties[typeof(TextBox)] = new[] { TextBox.TextProperty };
      _DefaultProperties[typeof(ColumnDefinition)] = new[] { ColumnDefinition.WidthProperty };
      _DefaultProperties[typeof(RowDefinition)] = new[] { RowDefinition.HeightProperty };
      _DefaultProperties[typeof(Window)] = new[] { FrameworkElement.WidthProperty, FrameworkElement.HeightProperty, Window.LeftProperty, Window.TopProperty, Window.WindowStateProperty };
      _DefaultProperties[typeof(ToggleButton)] = new[] { ToggleButton.IsCheckedProperty };
    }


    // storage accessor
    // note: this is proper lazy loading since class initialisation (ie static constructor) happens at first use of PersistentProperties
    // and *not* at app start! (as one might falsely assume)
    private static SimpleStorage Storage
    {
      get
      {
        if (_Storage == null)
        { _Storage = new SimpleStorage("PersistentProperties"); }

        return _Storage;
      }
    }

    private static Dictionary<string, Dictionary<DependencyProperty, object>> Data
    {
      get
      {
        if (_Data == null)
        { Load(); }

        return _Data;
      }
    }




    /// <summary>
    /// Loads data from a file
    /// </summary>
    /// <remarks>Note: Due to it's nature, this will implicitly overwrite any existing data!</remarks>
    /// <param name="fileName"></param>
    public static void LoadFromFile(string fileName)
    {
      Dictionary<string, Dictionary<DependencyPropertyInfo, object>> serializedData;

      using (var file = System.IO.File.OpenRead(fileName))
      {
        var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        formatter.Binder = new DataBinder();
        serializedData = formatter.Deserialize(file) as Dictionary<string, Dictionary<DependencyPropertyInfo, object>>;
      }

      Load(serializedData);

      // explicitly apply loaded data to loaded elements
      foreach (var element in _LoadedElements)
      { ApplyDataToElement(element); }
    }


    /// <summary>
    /// Loads data from a stream
    /// </summary>
    /// <remarks>Note: Due to it's nature, this will implicitly overwrite any existing data!</remarks>
    /// <param name="stream"></param>
    public static void LoadFromStream(System.IO.Stream stream)
    {
      var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
      formatter.Binder = new DataBinder();

      Load(formatter.Deserialize(stream) as Dictionary<string, Dictionary<DependencyPropertyInfo, object>>);

      // explicitly apply loaded data to loaded elements
      foreach (var element in _LoadedElements)
      { ApplyDataToElement(element); }
    }


    // Loads entire data store
    private static void Load()
    {
      Load(Storage["Data"] as Dictionary<string, Dictionary<DependencyPropertyInfo, object>>);
    }

    private static void Load(Dictionary<string, Dictionary<DependencyPropertyInfo, object>> serializedData)
    {
      _Data = new Dictionary<string, Dictionary<DependencyProperty, object>>();

      if (serializedData != null && !SimulateClearedData)
        foreach (var key in serializedData.Keys)
        {
          var properties = serializedData[key];
          var unserializedProperties = new Dictionary<DependencyProperty, object>();
          foreach (var info in properties.Keys)
          {
            // a property no longer found on its owner type is dropped
            var dp = info.ToDP();
            if (dp != null)
            { unserializedProperties.Add(dp, UnwrapFromDeserialization(properties[info])); }
          }
          _Data.Add(key, unserializedProperties);
        }

    }






    /// <summary>
    /// Saves the current data to a file
    /// </summary>
    /// <param name="filePath"></param>
    public static void SaveToFile(string filePath)
    {
      Dictionary<string, Dictionary<DependencyPropertyInfo, object>> data;

      // force set-up of all element data (for VIG)
      foreach (var element in _LoadedElements)
      { RetrieveDataFromElement(element); }

      data = new Dictionary<string, Dictionary<DependencyPropertyInfo, object>>();
      if (Save(data))
      {
        using (var file = System.IO.File.Open(filePath, System.IO.FileMode.Create))
        {
          var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
          formatter.Serialize(file, data);
        }
      }
    }

    /// <summary>
    /// Saves the current data to a stream
    /// </summary>
    /// <param name="stream"></param>
    public static void SaveToStream(System.IO.Stream stream)
    {
      Dictionary<string, Dictionary<DependencyPropertyInfo, object>> data;

      // force set-up of all element data (for VIG)
      foreach (var element in _LoadedElements)
      { RetrieveDataFromElement(element); }

      data = new Dictionary<string, Dictionary<DependencyPropertyInfo, object>>();
      if (Save(data))
      {
        var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        formatter.Serialize(stream, data);
      }
    }



    // Saves entire data store
    private static void Save()
    {
      Dictionary<string, Dictionary<DependencyPropertyInfo, object>> serializedData = new Dictionary<string, Dictionary<DependencyPropertyInfo, object>>();

      // data loaded from a file or stream alone never created the storage, and isn't written to it
      if (_Storage != null && Save(serializedData))
      {
        _Storage["Data"] = serializedData;
        _Storage.Save();
      }
    }


    private static bool Save(Dictionary<string, Dictionary<DependencyPropertyInfo, object>> serializedData)
    {
      if (_Data != null && !SimulateClearedData)
      {
        foreach (var key in _Data.Keys)
        {
          var properties = _Data[key];
          var serializedProperties = new Dictionary<DependencyPropertyInfo, object>();
          foreach (var property in properties.Keys)
          {
            serializedProperties.Add(new DependencyPropertyInfo(property), WrapForSerialization(properties[property]));
          }
          serializedData.Add(key, serializedProperties);
        }
        return true;
      }
      return false;
    }


    private static object WrapForSerialization(object value)
    {
      var newValue = value;

      // certain types are wrapped in order to work around serialisation issues
      if (value != null)
      {
        // GridLength is not binary serializable, so we use GridLengthInfo instead
        if (value.GetType() == typeof(GridLength))
        { newValue = new GridLengthInfo((GridLength)value); }
      }

      return newValue;
    }


    private static object UnwrapFromDeserialization(object value)
    {
      var newValue = value;

      if (value != null)
      {
        if (value.GetType() == typeof(GridLengthInfo))
        { newValue = ((GridLengthInfo)value).ToGridLength(); }
      }

      return newValue;
    }




    private static void TryAttachExitEvent()
    {
      if (!_exitEventAttached && Application.Current != null)
      {
        Application.Current.Exit += Application_Exit;
        _exitEventAttached = true;
      }
    }

    private static void Application_Exit(object sender, ExitEventArgs e)
    {
      try
      {
        if (ClearAllOnExit)
        { _Data.Clear(); }
        else
        {
          // force set-up of all element data (for VIG)
          foreach (var element in _LoadedElements)
          { RetrieveDataFromElement(element); }
        }

        _LoadedElements.Clear();

        Save();
      }
      catch
      {
      }
    }




    /// <summary>
    /// When set, saved data is cleared upon app-exit
    /// </summary>
    public static bool ClearAllOnExit { get; set; }




    /// <summary>
    /// Clears all saved properties
    /// </summary>
    public static void ClearAllProperties()
    {
      Data.Clear();
    }


    /// <summary>
    /// For design-time testing only!
    /// </summary>
    public static bool SimulateClearedData { get; set; }





    /// <summary>
    /// Gets a saved property for a given control ID
    /// </summary>
    /// <param name="controlID"></param>
    /// <param name="property"></param>
    /// <returns></returns>
    public static object GetValue(string controlID, DependencyProperty property)
    {
      object value = DependencyProperty.UnsetValue;
      if (!string.IsNullOrEmpty(controlID) && Data.ContainsKey(controlID))
      {
        var propertyCollection = Data[controlID];
        if (propertyCollection.ContainsKey(property))
        { value = propertyCollection[property]; }
      }
      return value;
    }


    /// <summary>
    /// Sets a saved property for a given control ID
    /// </summary>
    /// <param name="controlID"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    public static void SetValue(string controlID, DependencyProperty property, object value)
    {
      if (!string.IsNullOrEmpty(controlID))
      {
        var propertyCollection = GetOrCreatePropertyMap(controlID);
        propertyCollection[property] = value;
      }
    }


    /// <summary>
    /// Clears a saved property for a given control ID
    /// </summary>
    /// <param name="controlID"></param>
    /// <param name="property"></param>
    public static void ClearValue(string controlID, DependencyProperty property)
    {
      if (!string.IsNullOrEmpty(controlID) && Data.ContainsKey(controlID))
      { Data[controlID].Remove(property); }
    }


    /// <summary>
    /// Clears all saved properties for a given control ID
    /// </summary>
    /// <param name="controlID"></param>
    public static void ClearValues(string controlID)
    {
      if (!string.IsNullOrEmpty(controlID) && Data.ContainsKey(controlID))
      { Data.Remove(controlID); }
    }


    /// <summary>
    /// reapplies the currently saved properties to all registered elements
    /// </summary>
    public static void ReapplyAllValues()
    {
      foreach (DependencyObject element in _LoadedElements)
      { ApplyDataToElement(element); }
    }



    public static string GetControlID(DependencyObject d)
    {
      return (string)d.GetValue(ControlIDProperty);
    }

    public static void SetControlID(DependencyObject d, string value)
    {
      d.SetValue(ControlIDProperty, value);
    }



    private static void OnControlIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // force registration for exit-event
      TryAttachExitEvent();

      if (!string.IsNullOrEmpty((string)e.NewValue))
      { WireUp(d); }
      else
      { UnwireUp(d); }
    }



    private static void WireUp(DependencyObject d)
    {
      var fe = d as FrameworkElement;
      var fce = d as FrameworkContentElement;

      if (fe != null)
      {
        fe.Loaded += element_Loaded;
        fe.Unloaded += element_Unloaded;
      }
      else if (fce != null)
      {
        fce.Loaded += element_Loaded;
        fce.Unloaded += element_Unloaded;
      }
    }


    private static void UnwireUp(DependencyObject d)
    {
      var fe = d as FrameworkElement;
      var fce = d as FrameworkContentElement;

      if (fe != null)
      {
        fe.Loaded -= element_Loaded;
        fe.Unloaded -= element_Unloaded;
      }
      else if (fce != null)
      {
        fce.Loaded -= element_Loaded;
        fce.Unloaded -= element_Unloaded;
      }
    }

    public static string GetProperties(DependencyObject d)
    {
      return (string)d.GetValue(PropertiesProperty);
    }

    public static void SetProperties(DependencyObject d, string value)
    {
      d.SetValue(PropertiesProperty, value);
    }



    private static Dictionary<DependencyProperty, object> GetOrCreatePropertyMap(string id)
    {
      Dictionary<DependencyProperty, object> propertyMap = null;

      if (Data.ContainsKey(id))
      { propertyMap = Data[id]; }
      else
      {
        propertyMap = new Dictionary<DependencyProperty, object>();
        Data[id] = propertyMap;
      }

      return propertyMap;
    }


    static WeakReferenceCollection<DependencyObject> _LoadedElements = new WeakReferenceCollection<DependencyObject>();

    private static void element_Loaded(object sender, RoutedEventArgs e)
    {
      DependencyObject element = (DependencyObject)sender;
      //if it's in the runtime state, load the element's properties

      ApplyDataToElement(element);

      _LoadedElements.Add(element);
    }

    private static void ApplyDataToElement(DependencyObject dpo)
    {
      if (dpo == null || DesignerSupport.IsInDesignMode)
      { return; }

      var id = GetControlID(dpo);
      if (!string.IsNullOrEmpty(id))
      {
        var propertyMap = GetOrCreatePropertyMap(id);

        // process changes to PersistentProperties.Properties
        var properties = GetPersistentProperties(dpo);

        foreach (var property in propertyMap.Keys.Except(properties).ToArray())
        {
          // forget covered properties that aren't tracked any longer
          propertyMap.Remove(property);
        }

        // apply (tracked && exist)
        foreach (var property in propertyMap.Keys)
        {
          var value = propertyMap[property];
          if (value != DependencyProperty.UnsetValue)
          { dpo.SetValue(property, value); }
        }

        // cover missed
        foreach (var property in properties.Except(propertyMap.Keys).ToArray())
        {
          // track uncovered properties (even if have no value yet)
          propertyMap.Add(property, DependencyProperty.UnsetValue);
        }
      }
    }

    private static void element_Unloaded(object sender, RoutedEventArgs e)
    {
      DependencyObject element = (DependencyObject)sender;
      RetrieveDataFromElement(element);

      _LoadedElements.Remove(element);
    }

    private static void RetrieveDataFromElement(DependencyObject dpo)
    {
      var id = GetControlID(dpo);
      if (!string.IsNullOrEmpty(id))
      {
        var propertyMap = GetOrCreatePropertyMap(id);

        // retrieve from registered properties only
        foreach (var property in propertyMap.Keys.ToArray())
        {
          propertyMap[property] = dpo.GetValue(property);
        }
      }
    }


    private static IEnumerable<DependencyProperty> GetPersistentProperties(DependencyObject dpo)
    {
      IEnumerable<DependencyProperty> result = null;
      var propertyString = GetProperties(dpo);
      if (!string.IsNullOrEmpty(propertyString))
      {
        // parse properties string
        result = TryParseProperties(dpo.GetType(), propertyString);
      }

      if (result == null)
      {
        // check for default properties from our mapping
        result = TryGetDefaultProperties(dpo.GetType());
      }

      if (result == null)
      {
        // use empty list, so control isn't wired for persistence
        result = Enumerable.Empty<DependencyProperty>();
      }

      return result;
    }

    private static IEnumerable<DependencyProperty> TryParseProperties(Type type, string csvString)
    {
      var result = new List<DependencyProperty>();

      var propertyStrings = csvString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var propertyString in propertyStrings)
      {
        result.Add(TryParseProperty(type, propertyString.Trim()));
      }

      if (result.Count > 0)
      { return result; }

      return null;
    }

    private static DependencyProperty TryParseProperty(Type type, string propertyString)
    {
      DependencyProperty result = null;

      var parts = propertyString.Split('.');
      if (parts.Length == 1)
      {
        result = TryParseDependencyProperty(type, propertyString);
      }
      else if (parts.Length == 2)
      {
        var typeName = parts[0];
        var propertyName = parts[1];

        Type referencedType = null;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          referencedType = (from t in assembly.GetTypes() where t.Name == typeName select t).FirstOrDefault();
          if (referencedType != null)
          { break; }
        }

        if (referencedType != null)
        { result = TryParseDependencyProperty(referencedType, propertyName); }
      }


      if (result == null)
      { throw new ArgumentException(string.Format("Failed to parse DependencyProperty \"{0}\"", propertyString)); }

      return result;
    }

    private static DependencyProperty TryParseDependencyProperty(Type type, string propertyName)
    {
      DependencyProperty result = null;

      var field = (from f in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) where f.Name == propertyName + "Property" select f).FirstOrDefault();
      if (field != null)
      { result = (DependencyProperty)field.GetValue(null); }

      return result;
    }

    private static IEnumerable<DependencyProperty> TryGetDefaultProperties(Type type)
    {
      while (type != typeof(object))
      {
        if (_DefaultProperties.ContainsKey(type))
        { return _DefaultProperties[type]; }

        type = type.BaseType;
      }

      return null;
    }


    public static readonly DependencyProperty ControlIDProperty =
        DependencyProperty.RegisterAttached("ControlID", typeof(string), typeof(PersistentProperties), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnControlIDChanged)));

    public static readonly DependencyProperty PropertiesProperty =
      DependencyProperty.RegisterAttached("Properties", typeof(string), typeof(PersistentProperties), new FrameworkPropertyMetadata(null));






    [Serializable]
    private class DependencyPropertyInfo
    {
      public DependencyPropertyInfo()
      { }

      public DependencyPropertyInfo(DependencyProperty dp)
      {
        OwnerType = dp.OwnerType;
        Name = dp.Name;
      }


      public Type OwnerType { get; set; }
      public string Name { get; set; }


      public DependencyProperty ToDP()
      {
        DependencyProperty dp = null;

        var field = OwnerType.GetField(Name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        if (field == null)
        { field = OwnerType.GetField(Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy); }
        if (field != null)
        { dp = (DependencyProperty)field.GetValue(null); }

        return dp;
      }


      public override int GetHashCode()
      {
        var hash = 0;

        if (OwnerType != null)
        { hash = OwnerType.GetHashCode(); }

        if (Name != null)
        { hash ^= Name.GetHashCode(); }

        return hash;
      }
    }


    // Reads back only what SaveToFile and SaveToStream write: the two dictionaries with their entries
    // and comparers, DependencyPropertyInfo with its Type, GridLengthInfo and enum values; strings and
    // other primitive values are read without binding a type. Any other type throws.
    private class DataBinder : System.Runtime.Serialization.SerializationBinder
    {
      private static readonly Type[] _Types =
      {
        typeof(Dictionary<string, Dictionary<DependencyPropertyInfo, object>>),
        typeof(Dictionary<DependencyPropertyInfo, object>),
        typeof(KeyValuePair<string, Dictionary<DependencyPropertyInfo, object>>),
        typeof(KeyValuePair<DependencyPropertyInfo, object>),
        EqualityComparer<string>.Default.GetType(),
        EqualityComparer<DependencyPropertyInfo>.Default.GetType(),
        typeof(DependencyPropertyInfo),
        typeof(GridLengthInfo),
        Type.GetType("System.UnitySerializationHolder")
      };

      public override Type BindToType(string assemblyName, string typeName)
      {
        var type = Type.GetType(typeName + ", " + assemblyName, false);
        if (type == null || !(type.IsEnum || _Types.Contains(type)))
        { throw new System.Runtime.Serialization.SerializationException("Unexpected type in persistent properties data: " + typeName); }

        return type;
      }
    }


    // wrapper for serialization of GridLength, due to it's non-binary-serializable status
    [Serializable]
    private class GridLengthInfo
    {
      public int GridUnitType { get; set; }
      public double Value { get; set; }

      public GridLengthInfo(GridLength value)
      {
        Value = value.Value;
        GridUnitType = (int)value.GridUnitType;
      }

      public GridLengthInfo()
      { }

      public GridLength ToGridLength()
      {
        return new GridLength(Value, (GridUnitType)GridUnitType);
      }
    }
  }
}
