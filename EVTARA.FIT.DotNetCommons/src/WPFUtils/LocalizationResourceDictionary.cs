/*
 * Loads one of several resource files into this dictionary, picked by culture. The constructor
 * takes the thread's UI culture, or failing that its culture, but skips either one if it equals
 * en-US. When both are en-US, no culture is set and nothing loads until Culture is assigned.
 * Whenever the culture is set or the LanguageSources list changes, UpdateSourceForCulture finds
 * the first LanguageSource whose culture equals it and makes its URI the dictionary's Source. A
 * static list of weak references lets CheckThreadCultureInfo re-read the thread culture for every
 * live instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Holds collections of localized elements and updates them 
    /// if culture has changed
    /// </summary>
    [System.Obsolete]
    public class LocalizationResourceDictionary : ResourceDictionary
    {
	    /// <summary>
	    /// Weak references keep this list from holding dictionaries alive. The shown code never
	    /// removes entries, so collected ones stay in the list and are skipped by the null check in
	    /// CheckThreadCultureInfo.
	    /// </summary>
	    private static IList<System.WeakReference> instances = new List<System.WeakReference>();
	  
        ///<summary>
        /// Constructs new LocalizationResourceDictionary
        ///</summary>
        public LocalizationResourceDictionary()
            : base()
        {
            Trace.WriteLine("LocaizatioResourceDictionary");
            langSources = new ObservableCollection<object>();
            ((ObservableCollection<object>)langSources).CollectionChanged +=
                    new NotifyCollectionChangedEventHandler(
                        langSources_CollectionChanged);
            
            // en-US is treated as "no preference". For example, UI culture en-US with culture
            // fr-FR selects fr-FR.
            if (!Thread.CurrentThread.CurrentUICulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            else if (!Thread.CurrentThread.CurrentCulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentCulture;
            }
	      
            instances.Add(new System.WeakReference(this, false));
        }

        /// <summary>
        /// Gets all LangSources
        /// </summary>
        public Collection<object> LanguageSources
        {
            get { return langSources; }
        }

        /// <summary>
        /// Any change to the list, such as an add, remove or replace, re-runs the match. Sources
        /// added one at a time from markup are therefore re-matched after each addition, but only
        /// once a culture is known.
        /// </summary>
        private void langSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if( culture != null )
            {
                UpdateSourceForCulture();
            }
        }
	  
        /// <summary>
        /// Determines the current culture info for all active LocalizationResourceDictionaries
        /// </summary>
        public static void CheckThreadCultureInfo()
        {
            LocalizationResourceDictionary rd;
            foreach (System.WeakReference r in instances)
            {
                rd = r.Target as LocalizationResourceDictionary;
                if(rd !=  null)
                { 
                    rd._checkThreadCultureInfo();
                }
            }
        }

        /// <summary>
        /// Unlike the constructor, this keeps the previously held culture when both thread cultures
        /// are en-US. It reloads whenever any culture is held, even if that culture has not
        /// changed.
        /// </summary>
        private void _checkThreadCultureInfo()
        {
		
            if (!Thread.CurrentThread.CurrentUICulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            else if (!Thread.CurrentThread.CurrentCulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentCulture;
            }
            if (culture != null)
            {
                UpdateSourceForCulture();
                
            }
        }

        private Collection<object> langSources;

        private CultureInfo culture;

        /// <summary>
        /// Only the first matching entry is used, and entries that are not LanguageSource are
        /// skipped. Each entry's culture name goes through new CultureInfo, so an unrecognised name
        /// throws out of this method.
        /// </summary>
        private void UpdateSourceForCulture()
        {
            Trace.WriteLine("UpdateSourceForCulture");
            foreach (object o in langSources)
            {
                LanguageSource ls = o as LanguageSource;
                if (ls != null && new CultureInfo(ls.Culture).Equals(culture))
                {
                    // If clearing or assigning the new Source throws, the earlier URI is assigned
                    // again so its content comes back. An exception from that second assignment is
                    // not caught.
                    System.Uri oldSource = Source;
                    try
                    {
                        this.Clear();
                        Source = ls.Source;
                        return;
                    }
                    catch
                    {
                        Source = oldSource;  
                        return;
                    }
                }
            }
        }

	  /// <summary>
	  /// Gets or sets the ISO 639 culture based on the two-lettered language code.
	  /// </summary>
	  public string Culture
        {
            // Requires a culture to have been chosen, since the field starts null when both thread
            // cultures are en-US.
            get
            {
                return culture.Name;
            }
            set
            {
                Trace.WriteLine("Culture");
                // A name that cannot be parsed throws here, before the field changes. Assigning
                // the culture already held, for example de-DE when de-DE is set, skips the reload.
                CultureInfo ci = new CultureInfo(value);
                if (!ci.Equals(this.culture))
                {
                    this.culture = ci;
                    UpdateSourceForCulture();
                }
            }
        }

    }
}
