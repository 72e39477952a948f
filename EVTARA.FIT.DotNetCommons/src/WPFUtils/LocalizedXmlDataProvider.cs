/*
 * Chooses an XML source for an XmlDataProvider by culture, using the same first-match scheme over
 * LanguageSources as the resource dictionary. The initial culture comes from the thread's UI
 * culture or culture, skipping en-US. Unlike the dictionary, CheckThreadCultureInfo acts only on
 * instances that have no culture yet. Once the constructor, the Culture setter or an earlier check
 * has picked one, later thread-culture changes are ignored. A failed Source assignment is not
 * rolled back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Extends the <see cref="XmlDataProvider"/> and allows for localized XML files. 
    /// </summary>
    [System.Obsolete]
    public class LocalizedXmlDataProvider : XmlDataProvider
    {
        /// <summary>
        /// Typed as Collection&lt;object&gt;, so any object can be added; UpdateSourceForCulture
        /// skips entries that are not LanguageSource.
        /// </summary>
        public Collection<object> LanguageSources
        {
            get { return langSources; }
        }

        public LocalizedXmlDataProvider()
            : base()
        {
            langSources = new ObservableCollection<object>();
            ((ObservableCollection<object>)langSources).CollectionChanged +=
                    new NotifyCollectionChangedEventHandler(
                        langSources_CollectionChanged);

            // When both cultures are en-US, the culture stays null and no source is chosen until
            // Culture is set or a check finds a non-en-US culture.
            if (!Thread.CurrentThread.CurrentUICulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            else if (!Thread.CurrentThread.CurrentCulture.Equals(new CultureInfo("en-US")))
            {
                culture = Thread.CurrentThread.CurrentCulture;
            }


            instances.Add(new WeakReference(this, false));
        }

        void langSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (culture != null)
            {
                UpdateSourceForCulture();
            }
        }

        /// <summary>
        /// Weak references, so this list does not keep providers alive. The shown code never prunes
        /// dead entries.
        /// </summary>
        private static IList<WeakReference> instances = new List<WeakReference>();

        public static void CheckThreadCultureInfo()
        {
            LocalizedXmlDataProvider rd;
            foreach (WeakReference r in instances)
            {
                rd = r.Target as LocalizedXmlDataProvider;
                if (rd != null)
                {
                    rd._checkThreadCultureInfo();
                }
            }
        }

        /// <summary>
        /// The null guard means only the first successful check ever changes the culture.
        /// </summary>
        private void _checkThreadCultureInfo()
        {
            if (culture == null)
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
        }

        private Collection<object> langSources;
        private CultureInfo culture;

        /// <summary>
        /// Has no try/catch, so an exception from parsing ls.Culture or assigning Source reaches
        /// the caller, such as the Culture setter or the code that added to LanguageSources.
        /// </summary>
        private void UpdateSourceForCulture()
        {
            foreach (object o in langSources)
            {
                LanguageSource ls = o as LanguageSource;
                if (ls != null && new CultureInfo(ls.Culture).Equals(culture))
                {
                    this.Source = ls.Source;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ISO 639 culture based on the two-lettered language code.
        /// </summary>
        public string Culture
        {
            get
            {
                return culture.Name;
            }
            set
            {
                // An unparsable name throws before anything changes. Setting the culture already
                // held leaves Source untouched.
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
