/*
 * Prints a console message when a ManagedClass is constructed, disposed and finalized, and passes
 * each new instance to AddInstance so that GetInstanceCount can ask GetCount for this type.
 */
using System;

namespace DotNetLibrary
{
    public class ManagedClass : IDisposable
    {
        // This is the constructor of the class ManagedClass
        public ManagedClass()
        {
            Console.WriteLine("ManagedClass constructed.");
            EVTARA.FIT.DotNetCommons.InstanceCounter.AddInstance(this);
        }

        public void Dispose()
        {
            Console.WriteLine("ManagedClass disposed.");
        }

        /// <summary>
        /// Each call constructs a separate ManagedClass2 that the caller owns and should dispose.
        /// </summary>
        public ManagedClass2 GetManagedClass2()
        {
            return new ManagedClass2();
        }

        // Finalizer
        ~ManagedClass()
        {
            Console.WriteLine("ManagedClass class destroyed.");
        }

        public static int GetInstanceCount()
        {
            return EVTARA.FIT.DotNetCommons.InstanceCounter.GetCount(typeof(ManagedClass));
        }
    }
}
