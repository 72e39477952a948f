using System;
using System.Windows.Controls;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A template selector where the primary template factory knob is simply behavioral types
    /// where the selection framework is based on type casting of the data items bound to data
    /// templates
    /// </summary>
    public class DataTemplateSelectorByTypeCast : DataTemplateSelector
    {
        /// <summary>
        /// When the selection is being based on a type cast, this represents the type
        /// to cast the items into
        /// </summary>
        public Type AssignableType { get; set; }

        /// <summary>
        /// When the item is of the given assigned type, return the normal data template
        /// associated with the type.
        /// </summary>
        public DataTemplate Template { get; set; }

        /// <summary>
        /// Override the cast based factory method for data template selection
        /// </summary>
        /// <param name="item">the item to be cast, or used for normally generic factory parameters</param>
        /// <param name="container">The dependency framework object parent container</param>
        /// <returns>the instantiable datatemplate, null if item can not be cast</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Matches subclasses and interface implementations of AssignableType, not only the
            // exact type. A null item or an unset type gives null, which lets the host fall back
            // to its default template handling.
            if (item == null || AssignableType == null || !AssignableType.IsAssignableFrom(item.GetType()))
            {
                return null;
            }

            // Every matching item gets the same template instance.
            return Template;
        }
    }
}
