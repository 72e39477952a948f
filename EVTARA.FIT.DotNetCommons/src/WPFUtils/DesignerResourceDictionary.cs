using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  /// <summary>
  /// In design mode Resource dictionaries loaded with static resource
  /// markup extension are not merged into the user control (see xaml file).
  /// In order to avoid this issues we provide a generic resource dictionary structure.
  /// This structure is only accessed in design mode, for the designer tool to use.
  /// In normal runtime mode the control will only use the generic.xaml resource dictionary.
  /// </summary>
  public class DesignerResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// Holds the value of the property : MainResources.
    /// </summary>
    private ResourceDictionary _mainResources;
    /// <summary>
    /// Holds the value of the property : Reload.
    /// </summary>
    private int _reload;

    /// <summary>
    /// Holds the value of the property : LocalizedResourcesKey.
    /// </summary>
    private string _localizedResKey;

    /// <summary>
    /// Holds the value of the property : LocalizedTextSource.
    /// </summary>
    private Uri _localizedTextSource;

    public DesignerResourceDictionary()
    {
    }

    /// <summary>
    /// This is the main resource dicitonary.
    /// </summary>
    public ResourceDictionary MainResources
    {
      get
      {
        return _mainResources;
      }
      set
      {
        // Outside design mode the setter ignores the value, so MainResources stays null at
        // runtime.
        if (DesignerSupport.IsInDesignMode)
        {
          if (_mainResources != null)
          {
            // The previous dictionary is taken out before the new one is merged, so the old one is
            // never merged twice.
            MergedDictionaries.Remove(_mainResources);
          }
          _mainResources = value;
          if (_mainResources != null)
          {
            if (_localizedResKey != null)
            {
              // The "en-US" entries are copied first as the base, then the localized entries
              // overwrite the keys they also define.
              ResourceDictionary resourceDictionary = _mainResources.TryFindResource("en-US") as ResourceDictionary;
              if (resourceDictionary != null)
              {
                foreach (object key in resourceDictionary.Keys)
                {
                  _mainResources[key] = resourceDictionary[key];
                }
              }

              if (_localizedResKey != "en-US")
              {
                resourceDictionary = _mainResources.TryFindResource(_localizedResKey) as ResourceDictionary;
                if (resourceDictionary != null)
                {
                  foreach (object key in resourceDictionary.Keys)
                  {
                    _mainResources[key] = resourceDictionary[key];
                  }
                }
              }
            }

            // The dictionary is merged only after its keys have been overwritten with the
            // localized values.
            MergedDictionaries.Add(_mainResources);
          }
        }
      }
    }

    /// <summary>
    /// This value is used only in design mode in order to reload the resources in a control.
    /// </summary>
    public int Reload
    {
      get
      {
        return _reload;
      }
      set
      {
        _reload = value;
        if (DesignerSupport.IsInDesignMode)
        {
          // Update the resources in the designer by setting MainResources to null and to oldValue.
          ResourceDictionary dictionary = _mainResources;
          // Setting null and then the old dictionary back removes and re-merges it, which makes
          // the designer look the resources up again.
          MainResources = null;
          MainResources = dictionary;
        }
      }
    }

    /// <summary>
    /// This is the key of the localized resources.
    /// </summary>
    public string LocalizedResourcesKey
    {
      get
      {
        return _localizedResKey;
      }
      set
      {
        if (_localizedResKey != value)
        {
          _localizedResKey = value;
          if (_mainResources != null && DesignerSupport.IsInDesignMode)
          {
            // This repeats the layering done in MainResources: "en-US" first, then the chosen key
            // on top.
            ResourceDictionary resourceDictionary = _mainResources.TryFindResource("en-US") as ResourceDictionary;
            if (resourceDictionary != null)
            {
              foreach (object key in resourceDictionary.Keys)
              {
                _mainResources[key] = resourceDictionary[key];
              }
            }

            if (value != "en-US")
            {
              resourceDictionary = _mainResources.TryFindResource(value) as ResourceDictionary;
              if (resourceDictionary != null)
              {
                foreach (object key in resourceDictionary.Keys)
                {
                  _mainResources[key] = resourceDictionary[key];                  
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Localization XML uri. This will be also set as the 
    /// main resources path in design mode.
    /// </summary>
    public Uri LocalizedTextSource
    {
      get
      {
        return _localizedTextSource;
      }
      set
      {
        if (_localizedTextSource != value)
        {
          _localizedTextSource = value;
          if (DesignerSupport.IsInDesignMode)
          {
            TranslationTables.Instance.XmlDataProvider.Source = value;

            // We try to lacate the localized resource key by parsing the localized text source
            // The key is like en-US of other other language code. The key is placed after dot separated by dots.
            // for example: shop.en-US.xml. We would like to select en-US
            if (value != null)
            {
              // Matches a two-letter lowercase code with an optional dash and two uppercase
              // letters, between dots; "shop.en-US.xml" yields ".en-US." and "shop.de.xml" yields
              // ".de.".
              Regex regex = new Regex("\\.[a-z]{2}(-[A-Z]{2}){0,1}\\.");
              if (regex.IsMatch(value.ToString()))
              {
                string key = regex.Match(value.ToString()).Value;
                // The surrounding dots are trimmed, so ".en-US." becomes "en-US".
                key = key.Trim(new char[] { '.' });
                // Going through the property setter re-layers the localized resources right away
                // when MainResources is already set.
                LocalizedResourcesKey = key;
              }
            }
          }

        }
      }
    }
  }
}
