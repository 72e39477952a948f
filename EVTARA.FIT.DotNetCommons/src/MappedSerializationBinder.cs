/*
 * Resolves serialized assembly and type names to types chosen by the caller, using
 * regular-expression rules registered with MapToType before deserialization. BindToType tests the
 * rules in the order they were added and returns the type of the first rule that matches, or null
 * when none does; for a SerializationBinder, null lets the formatter use its default binding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Type remapper for serialization of which the default binder
    /// has NO control
    /// </summary>
    public class MappedSerializationBinder : SerializationBinder
    {
        private class Entry
        {
            public Regex AssyNameRegex;
            public Regex TypeNameRegex;
            public Type Type;

            /// <summary>
            /// A rule with no patterns matches every name. Each pattern that is present must match,
            /// and Regex.IsMatch is unanchored, so it may match anywhere in the name.
            /// </summary>
            public bool IsMatch(string assyName, string typeName)
            {
                bool match = true;
                if (AssyNameRegex != null)
                {
                    match &= AssyNameRegex.IsMatch(assyName);
                }
                if (TypeNameRegex != null)
                {
                    match &= TypeNameRegex.IsMatch(typeName);
                }
                return match;
            }
        }

        private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// A null or empty pattern leaves that part of the name unchecked. An invalid pattern makes
        /// the Regex constructor throw ArgumentException here, at registration time.
        /// </summary>
        public void MapToType(string assyNameRegex, string typeNameRegex, Type type)
        {
            Entry entry = new Entry();
            entry.Type = type;
            if (!string.IsNullOrEmpty(assyNameRegex))
            {
                entry.AssyNameRegex = new Regex(assyNameRegex);
            }
            if (!string.IsNullOrEmpty(typeNameRegex))
            {
                entry.TypeNameRegex = new Regex(typeNameRegex);
            }
            _entries.Add(entry);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type t = null;
            // The first matching rule wins, so register more specific rules before general ones.
            foreach (Entry e in _entries)
            {
                if (e.IsMatch(assemblyName, typeName))
                {
                    t = e.Type;
                    break;
                }
            }
            return t;
        }
    }
}
