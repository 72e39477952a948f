using System.Linq;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Extension of the base PropertyChangedEventArgs class that adds
    /// the old and new values as extended properties.  While WPF normally
    /// provides this type of information through automatic binding updates,
    /// I often do NOT take advantage of WPF binding and this mechanism allows
    /// one to get the hit PropertyChangedEventArgs without writing one 'shadow'
    /// event arg class for each property of interest
    /// </summary>
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        /// <summary>
        /// The values are held as object, so value types are boxed and the listener must cast them.
        /// </summary>
        public PropertyChangedEventArgsEx(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Generic extension of PropertyChangedEventArgs that contains 
    /// values of the old and new values as typed properties
    /// </summary>
    public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        /// <summary>
        /// The typed version needs no casts, but it requires one event argument type per value
        /// type.
        /// </summary>
        public PropertyChangedEventArgs(string propertyName, T oldValue, T newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    /// <summary>
    /// Extension of the base PropertyChangedEventArgs class that allows
    /// multiple properties to be passed as part of the same event arg
    /// </summary>
    public class GroupedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// The base PropertyName is the comma-joined list, so ("A", "B") gives "A,B". Listeners
        /// that check for a single name should read PropertyNames instead. A null array throws from
        /// string.Join.
        /// </summary>
        public GroupedPropertyChangedEventArgs(params string[] propertyNames)
            : base(string.Join(",", propertyNames))
        {
            // Stores the caller's array itself, so later changes to that array are visible here.
            PropertyNames = propertyNames;
        }

        /// <summary>
        /// The individual property names
        /// </summary>
        public string[] PropertyNames { get; private set; }
    }
}
