/*
 * Reports stored data whose format version the reading code cannot accept. It records the
 * formatted type, the supported version and the rejected version, and builds its message from them
 * once at construction.
 */
using System;

namespace EVTARA.FIT.FiberChek
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IncompatibleFormatVersionException : Exception
    {
        private string _message;

        /// <summary>
        /// Leaves FormattedType null, which string.Format renders as empty, giving for example
        /// "Formatted Type: , Current Version: 1.1, Incompatible Version: 1.2".
        /// </summary>
        public IncompatibleFormatVersionException(Version curVersion, Version incompatibleVersion)
            : this(null, curVersion, incompatibleVersion)
        {
        }

        public IncompatibleFormatVersionException(Type objectType, Version curVersion, Version incompatibleVersion)
        {
            FormattedType = objectType;
            CurrentVersion = curVersion;
            IncompatibleVersion = incompatibleVersion;
            _message = string.Format("Formatted Type: {0}, Current Version: {1}, Incompatible Version: {2}",
                FormattedType, CurrentVersion, IncompatibleVersion);
        }

        public Type FormattedType { get; private set; }
        public Version CurrentVersion { get; private set; }
        public Version IncompatibleVersion { get; private set; }

        public override string Message
        {
            get { return _message; }
        }
    }
}
