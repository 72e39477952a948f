using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Marshal-by-reference holder of a target object, usable
    /// across AppDomain boundaries
    /// </summary>
    public class ObjectReference : MarshalByRefObject
    {
        protected object _target;

        public ObjectReference(object target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            _target = target;
        }

        /// <summary>
        /// Do both references hold the same target
        /// </summary>
        public bool ReferenceEquals(ObjectReference other)
        {
            // Compares by object identity, so distinct but equal targets give false. The other
            // reference must not be null.
            return _target == other._target;
        }

        /// <summary>
        /// Hash code of the held target
        /// </summary>
        public int GetRefHashCode()
        {
            // Only a subclass can reach this branch, because the constructor rejects null.
            if (_target == null)
            {
                return 0;
            }
            return _target.GetHashCode();
        }

        public object GetTarget()
        {
            return _target;
        }
    }
}
