/*
 * Read-only proxy for one remote value identified by a message header. Every message with that
 * header stores its payload as the current value. RequestValue sends a request without waiting,
 * while GetValue waits for the reply and then reads Value. When a stored value differs from the
 * previous one, every subscriber to either PropertyChanged event is called with the old and new
 * values.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using System.ComponentModel;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    public class ReadOnlyInterfaceProperty<T> : ReceivedMessageHandlerBase, IReadOnlyInterfaceProperty<T>
    {
        protected string _name;
        protected T _oldValue;
        protected T _unitializedValue;

		public event EVTARA.FIT.DotNetCommons.PropertyChangedEventHandler<T> PropertyChanged
		{
			add { _propertyChangedHandlers.Add(value); }
			remove { _propertyChangedHandlers.Remove(value); }
		}

        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
		{
            add { _propertyChangedHandlers.Add(value); }
            remove { _propertyChangedHandlers.Remove(value); }
		}

        public ReadOnlyInterfaceProperty(string name, string msgType, IMessageSynchronizer<InterfaceMessage, string, object> msgSender) : this(name, msgType, msgSender, default(T)) {  }
        /// <summary>
        /// One list backs both PropertyChanged events, so the type of each subscriber's delegate
        /// decides how LastChanceHandler invokes it.
        /// </summary>
        protected List<Delegate> _propertyChangedHandlers = new List<Delegate>();
        public ReadOnlyInterfaceProperty(string name, string msgType, IMessageSynchronizer<InterfaceMessage, string, object> msgSender, T unitializedValue)
            : base(msgType, msgSender)
        {
            if (msgSender == null) { throw new ArgumentNullException(); }
            _name = name;
            _oldValue = default(T);
            _unitializedValue = unitializedValue;
        }

        #region ReadOnlyInterfaceProperty<T> Members

        public string Name { get { return _name; } }

        public T Value 
        { 
            get 
            { 
                // Until the first message arrives, or after ClearCachedValue, this returns the
                // fallback passed to the constructor; the shorter constructor passes default(T).
                if (!ValueInitialized) { return _unitializedValue; }
                return (T)_returnedValue;
            } 
        }

        public bool ValueInitialized { get; protected set; }

        public virtual void RequestValue()
        {
            Send(null);
        }

        public virtual bool GetValue(out T value, int timeout = -1)
        {
            value = default(T);
            object retVal;
            bool gotMsg = SendAndReceive(null, out retVal, timeout);
            // Value is read only on success, and it holds whatever OnMessageReceived last stored
            // for this header. On timeout, value stays default(T).
            if (gotMsg) { value = this.Value; }
            return gotMsg;
        }

        public void ClearCachedValue()
        {
            // _oldValue is left as it is, so a later message carrying the same value as before the
            // clear raises no change event.
            _returnedValue = _unitializedValue;
            ValueInitialized = false;
        }

        #endregion		

        #region ReceivedMessageHandlerBase Members (Overrides)

        protected override void FirstChanceHandler(ref InterfaceMessage msg)
        {
            // Marks the value initialized as soon as a message for this header arrives, with its
            // payload already stored so that Value never reads the previous one.
            if (_messageType != msg.Header) { return; }

            _returnedValue = msg.Payload;
            ValueInitialized = true;
        }

        protected override void LastChanceHandler(InterfaceMessage msg)
        {
            
            T newValue = (T)_returnedValue;

            ValueInitialized = true;
            // Changes are judged against _oldValue, which starts as default(T) rather than the
            // uninitialized value. For an int property, a first message carrying 0 raises nothing,
            // while one carrying 5 raises (Name, 0, 5).
            if (!EqualityComparer<T>.Default.Equals(newValue, _oldValue))
            {
				var  args = new PropertyChangedEventArgs<T>(Name, _oldValue, newValue);
                // Each delegate is invoked as whichever handler type it matches, and the same args
                // object serves both kinds.
                foreach (Delegate d in _propertyChangedHandlers)
                {
                    PropertyChangedEventHandler interfaceHandler = d as PropertyChangedEventHandler;
                    if (interfaceHandler != null) { interfaceHandler(this, args); }
                    PropertyChangedEventHandler<T> tHandler = d as EVTARA.FIT.DotNetCommons.PropertyChangedEventHandler<T>;
                    if (tHandler != null) { tHandler(this, args); }
                }
            }
            _oldValue = newValue;
        }

        #endregion

    }
}
