/*
 * Keeps localized strings from an XML document whose Entry elements are keyed by their ID
 * attribute, and answers lookups by string or enum key. Setting Document builds the ID-to-element
 * map, normalizes each entry's text, and then reapplies runtime entries and key mappings so they
 * survive a change of document. The table can also be driven by a WPF XmlDataProvider: a new
 * provider document flows into Document, and in design mode a file watcher refreshes the provider
 * when its source file changes. Lookups throw until a non-null document has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Data;
using System.IO;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Security;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Provides support for creating a runtime data driven
    /// translation engine
    /// </summary>
    public class TranslationTable
    {
        #region Internal classes

        /// <summary>
        /// Remembers the first value and attributes passed to SetRuntimeEntry for a key, so that
        /// entry can be written again whenever another document is loaded.
        /// </summary>
        private class RuntimeEntry
        {
            public RuntimeEntry(string key, string value, KeyValuePair<string, string>[] attributes)
            {
                Key = key;
                Value = value;
                Attributes = attributes;
            }

            public string Key { get; set; }
            public string Value { get; set; }
            public KeyValuePair<string, string>[] Attributes { get; set; }
        }

        #endregion Internal classes

        public TranslationTable()
        {
            _xelementMap = new Dictionary<string, XmlElement>();
            _sourcesMap = new Dictionary<string, Uri>();
            _runtimeEntries = new Dictionary<string, RuntimeEntry>();
            _keyMappings = new Dictionary<string, string>();
            // By default, looking up a missing key throws the dictionary's KeyNotFoundException.
            KeyNotFoundBehavior = KeyNotFoundBehavior.ThrowException;
        }

        private Dictionary<string, XmlElement> _xelementMap;
        private Dictionary<string, Uri> _sourcesMap;
        private string _langID;
        private Dictionary<string, RuntimeEntry> _runtimeEntries;  //explicitly set entries
        /// <summary>
        /// True only after a non-null document has been processed; Lookup and SetKeyMapping both
        /// depend on it.
        /// </summary>
        private bool _languageLoaded;
        /// <summary>
        /// From-key to to-key pairs, kept so the copied entries can be rebuilt for each new
        /// document.
        /// </summary>
        private Dictionary<string, string> _keyMappings;
        private XmlDocument _xmlDocument;

        public XmlDocument Document
        {
            get
            {
                return _xmlDocument;
            }
            set
            {
                // Assigning the same document again does nothing, so changes made inside it are
                // not reprocessed.
                if (_xmlDocument != value)
                {
                    _xmlDocument = value;

                    if (_xmlDocument != null)
                    {
                        XmlNodeList nl = _xmlDocument.SelectNodes(@"//Entry");
                        // Only Entry elements with a non-empty ID are mapped. Two entries with the
                        // same ID make ToDictionary throw ArgumentException, after _xmlDocument
                        // has already been replaced.
                        _xelementMap = nl
                            .OfType<XmlElement>()
                            .Where(ex => !string.IsNullOrEmpty(ex.GetAttribute("ID")))
                            .ToDictionary(ex => ex.GetAttribute("ID"));

                        // Text is normalized before runtime entries are written, so runtime values
                        // are stored exactly as given and are not converted.
                        ProcessStrings();

                        //add runtimeEntries
                        foreach (RuntimeEntry re in _runtimeEntries.Values)
                        {
                            // The key is already recorded, so SetRuntimeEntry only rewrites the
                            // element and does not add to _runtimeEntries, which keeps this
                            // enumeration valid.
                            SetRuntimeEntry(re.Key, re.Value, re.Attributes);
                        }

                        // Must be set before the mappings below, because SetKeyMapping only calls
                        // Lookup and writes elements once a language is loaded.
                        _languageLoaded = true;

                        //process key mappings
                        foreach (string key in _keyMappings.Keys.ToList())
                        {
                            // Iterates over a copy of the keys because SetKeyMapping writes back
                            // into _keyMappings. Under ThrowException behavior, a mapping whose
                            // target key is missing throws here.
                            SetKeyMapping(key, _keyMappings[key]);
                        }
                    }
                    else
                    {
                        // Clearing the document empties the map but keeps runtime entries and key
                        // mappings for the next document.
                        _xelementMap.Clear();
                        _languageLoaded = false;
                    }

                    //Keep the WPF XmlDataProvider in sync so that
                    //WPF controls can bind to the document
                    if (_xmlDataProvider != null)
                    {
                        // If the provider reports this assignment back through the Document case
                        // of its PropertyChanged handler, the equality check at the top of this
                        // setter turns that call into a no-op.
                        _xmlDataProvider.Document = _xmlDocument;
                    }
                }
            }
        }

        private XmlDataProvider _xmlDataProvider;
        private FileSystemWatcher _fileWatcher;

        public XmlDataProvider XmlDataProvider
        {
            get
            {
                if (_xmlDataProvider == null)
                {
                    // The provider loads on the calling thread. Its PropertyChanged subscription
                    // means a document the provider loads from its Source becomes this table's
                    // Document as well.
                    _xmlDataProvider = new XmlDataProvider();
                    _xmlDataProvider.IsAsynchronous = false;
                    ((INotifyPropertyChanged)_xmlDataProvider).PropertyChanged +=
                        new PropertyChangedEventHandler(xmlDataProvider_PropertyChanged);
                }
                return _xmlDataProvider;
            }
        }

        /// <summary>
        /// Mirrors provider changes: a new Document replaces this table's document, and in design
        /// mode a new Source retargets the file watcher.
        /// </summary>
        void xmlDataProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_xmlDataProvider == null) return;
            switch (e.PropertyName)
            {
                case "Source":
                    //ASSUMPTION: the Source will be set when Source has a valid value
                    //I.e., don't step on it if XmlDataProvider is resetting itself...
                    if (DesignerSupport.IsInDesignMode)
                    {
                        // Failures while pointing the watcher, such as a directory that does not
                        // exist, are swallowed so the designer keeps working.
                        try
                        {
                            if (_xmlDataProvider.Source != null)
                            {
                                //assign project change watcher
                                if (_fileWatcher == null)
                                {
                                    _fileWatcher = new FileSystemWatcher();
                                    _fileWatcher.Changed += new FileSystemEventHandler(fileWatcher_Changed);
                                }
                                string fname = _xmlDataProvider.Source.AbsolutePath.Replace("%20", " ");
                                _fileWatcher.Path = Path.GetDirectoryName(fname);
                                _fileWatcher.Filter = Path.GetFileName(fname);
                                _fileWatcher.EnableRaisingEvents = true;
                            }
                            else if (_fileWatcher != null)
                            {
                                _fileWatcher.EnableRaisingEvents = false;
                                _fileWatcher = null;
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;

                case "Document":
                    this.Document = _xmlDataProvider.Document;
                    break;
            }
        }

        void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Refresh makes the provider reload its Source; the resulting document reaches this
            // table through the PropertyChanged handler.
            if (e.ChangeType == WatcherChangeTypes.Changed && _xmlDataProvider != null)
            {
                Trace.WriteLine("File Changed!");
                _xmlDataProvider.Refresh();
            }
        }

        /// <summary>
        /// Rewrites each entry's text in place. Empty text is filled from a default, an optional
        /// callback may veto or change the text, and markers and placeholders are converted into
        /// forms that display and string.Format use.
        /// </summary>
        private void ProcessStrings()
        {
            foreach (KeyValuePair<string, XmlElement> kvp in _xelementMap)
            {
                string key = kvp.Key;
                XmlElement xele = kvp.Value;
                // An empty entry takes its eng attribute, then Eng. The value @ID means the key
                // itself, so an Entry with ID Ok and eng @ID reads Ok.
                if (MiscUtils.IsNullOrEmpty(xele.InnerText))
                {
                    //Use english attribute if it exists as default; else
                    //use the key.  
                    string candidate = xele.GetAttribute("eng");
                    if (MiscUtils.IsNullOrEmpty(candidate))
                    {
                        candidate = xele.GetAttribute("Eng");
                    }
                    if (candidate == "@ID")
                    {
                        candidate = key;
                    }
                    xele.InnerText = candidate;
                }
                string s = xele.InnerText;

                // With no callback, every entry is converted. When the callback returns false, the
                // text stays as filled above and any change the callback made to s is discarded.
                if (OnProcessStringCallback == null || OnProcessStringCallback(xele, ref s))
                {
                    if (!MiscUtils.IsNullOrEmpty(s))
                    {
                        // {NL} and {LB} both become a newline, and {NBSP} becomes a non-breaking
                        // space.
                        s = s.Replace("{NL}", "\n");
                        s = s.Replace("{LB}", "\n");
                        s = s.Replace("{NBSP}", "\u00A0");

                        // There are two placeholder styles: bare {#} or {N} markers numbered by
                        // kind, and {#n} or {Nn} markers numbered from 1.
                        Regex repex = new Regex("{[#N]}");
                        Regex reIdx = new Regex("{[#N][1-9][0-9]*}");
                        // When a string has any bare marker, the indexed markers in it are left
                        // unconverted.
                        if (repex.IsMatch(s))
                        {
                            // Each distinct marker character gets the next index in order of first
                            // appearance, and every repeat reuses that index, so "{N} of {#}, {N}"
                            // becomes "{0} of {1}, {0}".
                            Dictionary<char, int> dict = new Dictionary<char, int>();
                            foreach (Match m in repex.Matches(s))
                            {
                                if (!dict.ContainsKey(m.Value[1]))
                                {
                                    dict.Add(m.Value[1], dict.Count);
                                }
                            }

                            MatchEvaluator me = new MatchEvaluator(m =>
                                {
                                    return "{" + dict[m.Value[1]].ToInvariantString() + "}";
                                });
                            s = repex.Replace(s, me);
                        }
                        else if (reIdx.IsMatch(s))  //From Excel 1-based to 0-based
                        {
                            MatchEvaluator me = new MatchEvaluator(m =>
                                {
                                    string str = m.Value;
                                    // The digits between the marker character and the closing
                                    // brace are reduced by one, so "{#2} then {N1}" becomes "{1}
                                    // then {0}".
                                    int idx = int.Parse(str.Substring(2, str.Length - 3)) - 1;
                                    return "{" + idx.ToString(CultureInfo.InvariantCulture) + "}";
                                });
                            s = reIdx.Replace(s, me);
                        }
                        xele.InnerText = s;
                    }
                }
            }
        }

        /// <summary>
        /// Called for each entry during document processing with the element and its text by ref.
        /// Returning false skips the built-in conversions for that entry.
        /// </summary>
        public ProcessStringCallback OnProcessStringCallback { get; set; }

        /// <summary>
        /// Load XML into translation table; automatically builds key/string lookup table
        /// </summary>
        /// <param name="xdoc">document to use as lookup table for localized string</param>
        /// <param name="langID">language to use for load operation (e.g., 'eng', 'ptb')</param>
        public void LoadLanguage(XmlDocument xdoc, string langID)
        {
            // The ID is stored as given and is not used to pick strings; the document itself
            // supplies them.
            _langID = langID;
            this.Document = xdoc;
        }

        public string LanguageID
        {
            get { return _langID; }
            internal set
            {
                _langID = value;
            }
        }

        public bool IsLanguageLoaded
        {
            get { return _languageLoaded; }
        }

        /// <summary>
        /// A key not yet in the map is created as a new Entry under the root element, so it needs a
        /// non-null Document.
        /// </summary>
        public void SetRuntimeEntry(string key, string value,
            params KeyValuePair<string, string>[] attributes)
        {
            XmlElement xele = null;
            if (_xelementMap.ContainsKey(key))
            {
                xele = _xelementMap[key];
            }
            else
            {
                xele = Document.CreateElement("Entry");
                xele.SetAttribute("ID", key);
                Document.DocumentElement.AppendChild(xele);
                _xelementMap[key] = xele;
            }

            // The value is stored as given, without the marker and placeholder conversion applied
            // at load time.
            xele.InnerText = value;
            if (attributes != null)
            {
                foreach (KeyValuePair<string, string> kvp in attributes)
                {
                    // Attributes with an empty name or a null value are skipped; the others
                    // overwrite attributes of the same name.
                    if (!MiscUtils.IsNullOrEmpty(kvp.Key) &&
                        kvp.Value != null)
                    {
                        xele.SetAttribute(kvp.Key, kvp.Value);
                    }
                }
            }

            //Add the RuntimeEntry if it doesn't exist.  Thus, it can be used
            //to set the value in a _different_ language if no entry exists
            //for it, yet
            if (!_runtimeEntries.ContainsKey(key))
            {
                // Only the first call for each key is recorded, so later values apply to the
                // current document but are not reapplied after a reload.
                _runtimeEntries.Add(key, new RuntimeEntry(key, value, attributes));
            }
        }

        public void SetKeyMapping(string fromKey, string toKey)
        {
            // The text is copied right away if a language is loaded, and again on every later
            // load. It is a snapshot: changing toKey's text afterwards does not update fromKey.
            _keyMappings[fromKey] = toKey;

            if (_languageLoaded)
            {
                // Lookup follows KeyNotFoundBehavior, so a missing toKey either throws or copies
                // the key name itself.
                string value = Lookup(toKey);
                XmlElement xele = null;
                if (_xelementMap.ContainsKey(fromKey))
                {
                    xele = _xelementMap[fromKey];
                }
                else
                {
                    xele = Document.CreateElement("Entry");
                    xele.SetAttribute("ID", fromKey);
                    Document.DocumentElement.AppendChild(xele);
                    _xelementMap[fromKey] = xele;
                }
                xele.InnerText = value;
            }
        }

        public void SetKeyMapping(Enum fromKey, Enum toKey)
        {
            // Enum keys are turned into strings by MiscUtils.FullName, the same conversion used by
            // the enum overloads of Lookup and ContainsKey.
            SetKeyMapping(MiscUtils.FullName(fromKey), MiscUtils.FullName(toKey));
        }

        /// <summary>
        /// Key lookup failure response:  exception vs. return key
        /// </summary>
        public KeyNotFoundBehavior KeyNotFoundBehavior { get; set; }
        
        public bool ContainsKey(string key)
        {
            // True for document entries and also for keys added by SetRuntimeEntry or
            // SetKeyMapping.
            return _xelementMap.ContainsKey(key);
        }

        public bool ContainsKey(Enum key)
        {
            return _xelementMap.ContainsKey(MiscUtils.FullName(key));
        }

        public string Lookup(string key)
        {
            if (!_languageLoaded)
            {
                throw new InvalidOperationException("No language has been loaded.");
            }

            // An empty key returns empty without consulting the table. A null key reaches the
            // dictionary, which throws ArgumentNullException.
            if (key == string.Empty)
            {
                return string.Empty;
            }

            if (KeyNotFoundBehavior == KeyNotFoundBehavior.ThrowException)
            {
                // A missing key throws KeyNotFoundException here.
                return _xelementMap[key].InnerText;
            }
            else
            {
                if (_xelementMap.ContainsKey(key))
                {
                    return _xelementMap[key].InnerText;
                }
                else
                {
                    // The key stands in for a missing translation: Lookup("Save") on a table
                    // without Save returns Save.
                    return key;
                }
            }
        }

        public string Lookup(Enum key)
        {
            return Lookup(MiscUtils.FullName(key));
        }

        /// <summary>
        /// String.Format behavior when a format overflow exception occurs
        /// </summary>
        public FormatErrorBehavior FormatErrorBehavior { get; set; }

        /// <summary>
        /// Looks up key value in table and formats it based on args;
        /// Key resolution follows KeyNotFoundBehavior
        /// </summary>
        /// <param name="key">key to lookup</param>
        /// <param name="formatArgs">use as params to string.format</param>
        /// <returns>The translated value found in the translation table or
        /// else the given key</returns>
        public string Lookup(string key, params object[] formatArgs)
        {
            string s = Lookup(key);
            // A null args array skips formatting, so the text is returned unchanged even if it
            // contains braces.
            if (formatArgs != null)
            {
                if (FormatErrorBehavior == FormatErrorBehavior.ThrowException)
                {
                    // Formatting uses the invariant culture, so numbers and dates in the arguments
                    // do not follow the user's culture.
                    s = string.Format(CultureInfo.InvariantCulture, s, formatArgs);
                }
                else
                {
                    // Under the non-throwing behavior, a FormatException, for example from "{2}"
                    // with two arguments, returns the unformatted text. Other exceptions still
                    // propagate.
                    try
                    {
                        s = string.Format(CultureInfo.InvariantCulture, s, formatArgs);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            return s;
        }

        public string Lookup(Enum key, params object[] args)
        {
            return Lookup(MiscUtils.FullName(key), args);
        }

        /// <summary>
        /// Get the value of a string's given attribute.  For scenarios
        /// when you want to store more than just a localized string
        /// </summary>
        /// <param name="key">string key</param>
        /// <param name="attribute">attribute key</param>
        /// <returns>the string value of the attribute if found</returns>
        public string GetStringAttribute(string key, string attribute)
        {
            // This does not check that a language is loaded. A missing attribute yields
            // GetAttribute's empty string, while a missing key throws or returns the key, just as
            // Lookup does.
            if (KeyNotFoundBehavior == KeyNotFoundBehavior.ThrowException)
            {
                return _xelementMap[key].GetAttribute(attribute);
            }
            else
            {
                if (_xelementMap.ContainsKey(key))
                {
                    return _xelementMap[key].GetAttribute(attribute);
                }
                else
                {
                    return key;
                }
            }
        }

        /// <summary>
        /// Shallow clone of a translation table
        /// </summary>
        /// <returns>a clone-ish copy</returns>
        public TranslationTable Clone()
        {
            TranslationTable table = new TranslationTable();
            // The document is deep-copied, so edits to the clone leave this table alone.
            // KeyNotFoundBehavior, FormatErrorBehavior, the callback, runtime entries and key
            // mappings are not carried over, although the elements they wrote into the document
            // are.
            XmlDocument xdoc = (XmlDocument)this.Document.CloneNode(true);
            table.LoadLanguage(xdoc, this.LanguageID);
            return table;
        }

        public IDictionary<string, XmlElement> GetElementMap()
        {
            // A copy of the map, so callers cannot add or remove keys here, but the elements are
            // the live ones and editing them changes lookups.
            return new Dictionary<string, XmlElement>(_xelementMap);
        }
    }
}
