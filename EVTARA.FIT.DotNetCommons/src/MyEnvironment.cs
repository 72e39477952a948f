using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Generic Runtime State Persistence Mechanism
    /// </summary>
    public static class MyEnvironment
    {
        /// <summary>
        /// One bag for the whole process, created in the static constructor before first access.
        /// </summary>
        public static readonly IPropertyBag Properties;

        static MyEnvironment()
        {
            Properties = new PropertyBag();
        }
    }
}
