using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.IO.Ports;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A object wrapper class that facilitats cross-AppDomain access
    /// to all readable/writeable properties of a given object.
    /// Property values can themselves be returned wrapped
    /// </summary>
    public class RemotableWrapper : ReflectiveWrapper
    {
        /// <summary>
        /// A caching mechanism to allow subsequent access
        /// of a wrapping a nested object property to return the
        /// same wrapper (by target hashcode, for that same target object;
        /// another object with the same hashcode replaces the entry).
        /// </summary>
        private Dictionary<int, RemotableWrapper> _cache =
            new Dictionary<int, RemotableWrapper>();

        public RemotableWrapper(object target) : base(target) { }

        public ObjectReference GetPropertyAndWrap(string propertyName)
        {
            object value = this.GetProperty<object>(propertyName);
            return WrapObject(value);
        }

        /// <summary>
        /// Protected utility function to wrap a target obejct if
        /// not already wrapped
        /// </summary>
        /// <param name="target">object to wrap</param>
        /// <returns>RemoteableWrapper to wrap the object</returns>
        protected ObjectReference WrapObject(object target)
        {
            RemotableWrapper wrapper = null;
            if (target != null)
            {
                if (_cache.TryGetValue(target.GetHashCode(), out wrapper) && wrapper.GetTarget() == target)
                {
                    return wrapper;
                }
                //else create a wrapper
                wrapper = new RemotableWrapper(target);
                _cache[target.GetHashCode()] = wrapper;  //cached
            }
            return wrapper;
        }
    }
}
