using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Counts the live instances of classes that register themselves. Instances are held by weak
    /// references, so a collected instance is no longer counted.
    /// </summary>
    public static class InstanceCounter
    {
        private static readonly Dictionary<Type, List<WeakReference>> _instances = new Dictionary<Type, List<WeakReference>>();

        /// <summary>
        /// Registers the instance under its runtime type.
        /// </summary>
        public static void AddInstance(object instance)
        {
            lock (_instances)
            {
                List<WeakReference> list;
                if (!_instances.TryGetValue(instance.GetType(), out list))
                {
                    list = new List<WeakReference>();
                    _instances.Add(instance.GetType(), list);
                }
                list.RemoveAll(wr => !wr.IsAlive);
                list.Add(new WeakReference(instance));
            }
        }

        /// <summary>
        /// The number of live instances registered under exactly the given type.
        /// </summary>
        public static int GetCount(Type type)
        {
            lock (_instances)
            {
                List<WeakReference> list;
                if (!_instances.TryGetValue(type, out list))
                    return 0;

                list.RemoveAll(wr => !wr.IsAlive);
                return list.Count;
            }
        }
    }
}
