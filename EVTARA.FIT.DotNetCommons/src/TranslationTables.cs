using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Holds the application's default TranslationTable and looks keys up in it.
    /// </summary>
    public static class TranslationTables
    {
        private static readonly TranslationTable _instance = new TranslationTable();

        /// <summary>
        /// The default translation table.
        /// </summary>
        public static TranslationTable Instance
        {
            get { return _instance; }
        }

        public static bool ContainsKey(string key)
        {
            return _instance.ContainsKey(key);
        }

        public static string Lookup(string key)
        {
            return _instance.Lookup(key);
        }

        public static string Lookup(Enum key)
        {
            return _instance.Lookup(key);
        }
    }
}
