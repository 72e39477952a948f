/*
 * Pairs a culture name with the resource URI to load for it.
 */
using System;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public class LanguageSource
    {
        public string Culture { get; set; }
        public Uri Source { get; set; }
    }
}
