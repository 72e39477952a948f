using System;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Converts between the values callers give a map or list and the form its storage keeps them
    /// in. Wrappers made for stored maps and lists are cached, keyed weakly by the stored object.
    /// </summary>
    public abstract class UnderlyingTypeConverter
    {
        internal WeakReferenceDictionary<object, object> _cachedWrappers = new WeakReferenceDictionary<object, object>();

        public abstract object ToUnderlyingType(object value);
        public abstract object FromUnderlyingType(object value, Type targetType);
        public abstract bool CanGetFromUnderlyingType(object value, Type targetType);

        /// <summary>
        /// Returns the live wrapper cached for the stored object, or null when there is none.
        /// </summary>
        protected T TryGetCachedWrapper<T>(object underlying) where T : class
        {
            object wrapper;
            if (_cachedWrappers.TryGetValue(underlying, out wrapper))
            {
                return wrapper as T;
            }
            return null;
        }
    }
}
