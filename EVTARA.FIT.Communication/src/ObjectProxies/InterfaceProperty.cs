/*
 * Writable property proxy. RequestSetValue sends the value and returns at once, while SetValue
 * sends it, waits, and reports true unless the wait timed out; the reply payload is discarded.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    public class InterfaceProperty<T> : ReadOnlyInterfaceProperty<T>, IInterfaceProperty<T>
    {
        public InterfaceProperty(string name, string messageType, IMessageSynchronizer<InterfaceMessage, string, object> msgSender)
            : base(name, messageType, msgSender) { }

        #region ReadWriteInterfaceProperty<T> Members

        public virtual void RequestSetValue(T value)
        {
            Send(value);
        }

        public virtual bool SetValue(T value, int timeout = -1)
        {
            object notUsed;
            return SendAndReceive(value, out notUsed, timeout);
        }
        #endregion
        
    }
}
