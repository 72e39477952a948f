/*
 * Works like ManagedClass for a second type: it prints console messages at construction, Dispose
 * and finalization, and GetInstanceCount queries GetCount with typeof(ManagedClass2).
 */
using System;

namespace DotNetLibrary
{
    public class ManagedClass2 : IDisposable
    {
        // This is the constructor of the class ManagedClass2
        public ManagedClass2()
        {
            Console.WriteLine("ManagedClass2 constructed.");
            EVTARA.FIT.DotNetCommons.InstanceCounter.AddInstance(this);
        }

        /// <summary>
        /// Dispose only prints a message and does not suppress finalization, so the finalizer
        /// message still appears later.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("ManagedClass2 disposed.");
        }

        // Finalizer
        ~ManagedClass2()
        {
            Console.WriteLine("ManagedClass2 class destroyed.");
        }

        public static int GetInstanceCount()
        {
            return EVTARA.FIT.DotNetCommons.InstanceCounter.GetCount(typeof(ManagedClass2));
        }
    }
}
