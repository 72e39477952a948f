/*
 * Connects typed device members to request and response traffic over one shared round trip. A
 * member sends an InterfaceMessage tagged with its message type through a RoundTripMessageHelper.
 * Incoming messages arrive at OnInputMessage; when the type matches, the member stores the data
 * and error flag and sets every wait handle in its registry, which includes the response handle
 * the helper was given. Properties, commands and functions differ only in how they type parameters
 * and results, and read-only properties also cache the value and raise change notifications.
 * Device events only match incoming messages and signal handles without sending anything; the
 * remaining types are message, event-argument and type-descriptor containers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Base class for all device members.
    /// </summary>
    [Obsolete]
    public abstract class DeviceMemberBase
    {
        /// <summary>
        /// Tag put on every outgoing message and compared with each incoming message through
        /// SpecificEqualityComparer; only matching messages update the stored result.
        /// </summary>
        protected object _messageType;
        /// <summary>
        /// Data of the last matching message, kept untyped so each subclass casts it to its own
        /// result type; ReadOnlyDeviceProperty also seeds it with an initial value.
        /// </summary>
        protected object _returnedValue;
        protected bool _returnedError;

        protected ISendInterfaceMessage _msgSender;

        /// <summary>
        /// Manual-reset handle, created unsignaled, that is both registered in _responseRegistry
        /// and handed to the helper, so setting the registry also signals the handle the helper
        /// holds.
        /// </summary>
        protected ManualResetEvent _responseWaitHandle;
        /// <summary>
        /// Null when the two-argument constructor is used; it is only passed on to the helper.
        /// </summary>
        protected WaitHandle _cancelWaitHandle;

        /// <summary>
        /// Set once for each matching message; callers can add their own handles through
        /// RegisterWaitHandle.
        /// </summary>
        protected EventWaitHandleRegistry _responseRegistry;
        
        protected RoundTripMessageHelper _roundTripMsgHelper;

        /// <summary>
        /// Chains to the main constructor with no cancel handle.
        /// </summary>
        protected DeviceMemberBase(object msgType, ISendInterfaceMessage msgSender)
            : this(msgType, msgSender, null)
        {
        }

        protected DeviceMemberBase(object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
        {
            _responseWaitHandle = new ManualResetEvent(false);

            _responseRegistry = new EventWaitHandleRegistry();
            // Registering the response handle here means every matching message sets it along with
            // any handles added later.
            _responseRegistry.Add(_responseWaitHandle);

            _cancelWaitHandle = cancelWaitHandle;

            _messageType = msgType;
            
            _msgSender = msgSender;
                        
            // All sends go through this helper, which shares the response and cancel handles with
            // this instance.
            _roundTripMsgHelper = new RoundTripMessageHelper(msgSender, _responseWaitHandle, _cancelWaitHandle);
        }

        /// <summary>
        /// Gets the message type handled by this device member.
        /// </summary>
        public object MessageType
        {
            get
            {
                return _messageType;
            }
        }

        /// <summary>
        /// Gets the return type of the device member.
        /// </summary>
        public abstract Type ReturnType { get; }

        /// <summary>
        /// Gets the parameter types of the device member.
        /// </summary>
        public abstract Type[] ParameterTypes { get; }

        /// <summary>
        /// Called when the device member receives an <see cref="InterfaceMessage"/>.
        /// </summary>
        /// <param name="msg">The <see cref="InterfaceMessage"/> of type <see cref="object"/> passed to the device member.</param>
        /// <remarks>
        /// The message is passed through to the FirstChanceHandler method, the method is verified to be processed by comparing the message types from the two, the value is accepted,
        /// the WaitHandle is set, and the LastChanceHandler method is called before exit.
        /// </remarks>
        public virtual void OnInputMessage(InterfaceMessage msg)
        {
            // Runs before the type check, so overrides see messages of every type; msg is passed
            // by ref, so an override can replace it.
            FirstChanceHandler(ref msg);

            // A message of another type stops here: nothing is stored, no handle is set and
            // LastChanceHandler is not called.
            if (!SpecificEqualityComparer.Instance.Equals(_messageType, msg.MessageType))
                return;          

            // Stored before the registry is set, so a caller released by that set reads this
            // message's data rather than an earlier one.
            _returnedValue = msg.Data;
            _returnedError = msg.HasError;
            _responseRegistry.Set();

            // Runs only after waiters have been released; ReadOnlyDeviceProperty uses this step
            // for change notification.
            LastChanceHandler(ref msg);
        }

        /// <summary>
        /// Method called when a message is sent and first received.
        /// </summary>
        /// <param name="msg">The message and message type of <see cref="object"/>passed in to the device member.</param>
        protected virtual void FirstChanceHandler(ref InterfaceMessage msg)
        {
        }

        /// <summary>
        /// Method called when a message is sent and last received.
        /// </summary>
        /// <param name="msg">The message and message type of <see cref="object"/>passed in to the device member.</param>
        protected virtual void LastChanceHandler(ref InterfaceMessage msg)
        {            
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="param">The parameter sent with the message.</param>
        protected void Execute(object param)
        {
            // The send result is discarded, and Executed reports the shared Empty args: timeout
            // Never, not timed out, no value.
            _roundTripMsgHelper.Send(WaitTimeOut.Never, new InterfaceMessage(_messageType, param));

            if (Executed != null)
                Executed(this, ExecutedEventArgs.Empty);
        }


        /// <summary>
        /// Executes this instance and waits an expected duration.
        /// </summary>
        /// <param name="timeOut">The WaitTimeOut </param>
        /// <param name="param">The parameter of this instance.</param>
        /// <param name="returnValue">The value returned by the device.</param>
        /// <returns>True if a response was received; otherwise false.</returns>
        protected bool ExecuteAndWait(WaitTimeOut timeOut, object param, out object returnValue)
        {
            // Stays null whenever the send reports false, even if an older reply is still cached.
            returnValue = null;

            bool result = _roundTripMsgHelper.Send(timeOut, new InterfaceMessage(_messageType, param));

            if (result)
                returnValue = _returnedValue;

            // TimedOut is the negation of the send result, so any false result from the helper is
            // reported as a timeout.
            if (Executed != null)
                Executed(this, new ExecutedEventArgs(timeOut, !result, returnValue));

            return result;
        }

        /// <summary>
        /// Registers the wait handle.
        /// </summary>
        /// <param name="h">The wait handle to register.</param>
        public void RegisterWaitHandle(EventWaitHandle h)
        {
            // Added handles are set on each later matching message, alongside the response handle.
            _responseRegistry.Add(h);
        }

        /// <summary>
        /// Unregisters the wait handle.
        /// </summary>
        /// <param name="h">The wait handle to unregister.</param>
        public void UnregisterWaitHandle(EventWaitHandle h)
        {
            _responseRegistry.Remove(h);
        }

        /// <summary>
        /// Raised after every send made through Execute or ExecuteAndWait.
        /// </summary>
        public event EventHandler<ExecutedEventArgs> Executed;
    }

    /// <summary>
    /// Carries the outcome of one send; every property is fixed by the constructor.
    /// </summary>
    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(WaitTimeOut waitTimeOut, bool timedOut, object returnedValue)
        {
            WaitTimeOut = waitTimeOut;
            TimedOut = timedOut;
            ReturnedValue = returnedValue;
        }

        public ExecutedEventArgs()
            : this(WaitTimeOut.Never, false, null)
        {
        }
        
        public WaitTimeOut WaitTimeOut
        {
            get;
            private set;
        }

        public bool TimedOut
        {
            get;
            private set;
        }

        public object ReturnedValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Shared instance raised by DeviceMemberBase.Execute.
        /// </summary>
        public static readonly ExecutedEventArgs Empty = new ExecutedEventArgs();
    }

    /// <summary>
    /// Property view into the hardware.
    /// </summary>
    /// <typeparam name="T">Stored type of this instance</typeparam>
    [Obsolete]
    public class ReadOnlyDeviceProperty<T> : DeviceMemberBase, IReadOnlyDeviceProperty<T>
    {
        protected string _name;
        /// <summary>
        /// Value last passed through change detection; it starts at default(T), so a first reply
        /// equal to default(T) raises no notification.
        /// </summary>
        protected T _oldValue;
        /// <summary>
        /// Returned by Value until the first matching message arrives, and written back into the
        /// cache by ClearCachedValue.
        /// </summary>
        protected T _unitializedValue;

        /// <summary>
        /// One list serves both the typed event and INotifyPropertyChanged; handlers are called
        /// through DynamicInvoke with (this, args), so each stored delegate must accept those two
        /// arguments.
        /// </summary>
        protected List<Delegate> _propertyChangedHandlers = new List<Delegate>();

        public event PropertyChangeEventHandler<T> PropertyChanged
        {
            add
            {
                _propertyChangedHandlers.Add(value);
            }
            remove
            {
                _propertyChangedHandlers.Remove(value);
            }
        }

        /// <summary>
        /// Explicit interface event sharing the same handler list as the typed event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChangedHandlers.Add(value);
            }
            remove
            {
                _propertyChangedHandlers.Remove(value);
            }
        }

        public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender)
            : this(name, msgType, msgSender, default(T), false, null)
        {
        }

        public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : this(name, msgType, msgSender, default(T), false, cancelWaitHandle)
        {

        }

        public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, T unitializedValue, WaitHandle cancelWaitHandle)
            : this(name, msgType, msgSender, unitializedValue, false, cancelWaitHandle)
        {

        }

        /// <summary>
        /// isInitialized decides whether initialValue is the cached reading or only the fallback;
        /// for example, (name, type, sender, 5, false, null) makes Value return 5 until a matching
        /// reply arrives.
        /// </summary>
        public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, T initialValue, bool isInitialized, WaitHandle cancelWaitHandle)
            : base(msgType, msgSender, cancelWaitHandle)
        {
            // Checked only after the base constructor has already built its helper from msgSender.
            if (msgSender == null)
                throw new ArgumentNullException();

            _name = name;

            _oldValue = default(T);

            if (isInitialized)
            {
                _returnedValue = initialValue;
                ValueInitialized = true;
            }
            else
            {
                _unitializedValue = initialValue;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Casts the untyped cache, so reply data that is not a T makes this getter throw
        /// InvalidCastException.
        /// </summary>
        public T Value
        {
            get
            {
                if (!ValueInitialized)
                    return _unitializedValue;
                return (T)_returnedValue;
            }
        }

        public bool ValueInitialized
        {
            get;
            protected set;
        }

        /// <summary>
        /// Sends with no parameter and returns without waiting; the reply later updates the cache
        /// through the handler overrides.
        /// </summary>
        public virtual void RequestValue()
        {
            Execute(null);
        }

        /// <summary>
        /// Once the helper reports success, value is read from Value, which by then holds the reply
        /// data stored by the handlers.
        /// </summary>
        public virtual bool GetValue(WaitTimeOut timeOut, out T value)
        {
            value = default(T);
            object tmp;
            bool result = ExecuteAndWait(timeOut, null, out tmp);
            if (result)
                value = Value;
            return result;
        }

        /// <summary>
        /// _oldValue is not reset, so the next reply is compared with the last notified value, not
        /// with the uninitialized one.
        /// </summary>
        public void ClearCachedValue()
        {
            _returnedValue = _unitializedValue;
            ValueInitialized = false;
        }

        public override Type ReturnType
        {
            get { return typeof(T); }
        }

        public override Type[] ParameterTypes
        {
            get { return new Type[0]; }
        }

        protected override void FirstChanceHandler(ref InterfaceMessage msg)
        {
            // Messages of other types are ignored here and then dropped by the base class check.
            if (SpecificEqualityComparer.Instance.Equals(_messageType, msg.MessageType))
            {
                // Stores the data before marking the value initialized, so Value never reads the
                // previous one.
                _returnedValue = msg.Data;
                ValueInitialized = true;
            }
        }

        /// <summary>
        /// Reached only for matching messages. Example: if _oldValue is 0 and the reply is 3,
        /// handlers receive (Name, 0, 3) and _oldValue becomes 3; a second reply of 3 raises
        /// nothing.
        /// </summary>
        protected override void LastChanceHandler(ref InterfaceMessage msg)
        {
            T newValue = (T)_returnedValue;
            ValueInitialized = true;

            if (!EqualityComparer<T>.Default.Equals(newValue, _oldValue))
            {
                PropertyChangedEventArgs<T> args = new PropertyChangedEventArgs<T>(Name, _oldValue, newValue);
                foreach (var handler in _propertyChangedHandlers)
                {
                    // DynamicInvoke wraps a handler's exception in TargetInvocationException; the
                    // exception skips the remaining handlers and leaves _oldValue unchanged.
                    handler.DynamicInvoke(new object[] { this, args });
                }
            }

            _oldValue = newValue;
        }

        /// <summary>
        /// Error flag taken from the last matching message.
        /// </summary>
        public bool ReturnedError
        {
            get { return _returnedError; }
        }
    }

    /// <summary>
    /// Property view into the device.
    /// </summary>
    /// <typeparam name="T">Stored type of this instance</typeparam>
    [Obsolete]
    public class DeviceProperty<T> : ReadOnlyDeviceProperty<T>, IDeviceProperty<T>
    {
        public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender)
            : base(name, messageType, msgSender)
        {
        }

        public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : base(name, messageType, msgSender, cancelWaitHandle)
        {
        }

        /// <summary>
        /// Sends the value as the message parameter; Value changes only when a matching reply is
        /// received.
        /// </summary>
        public virtual void RequestSetValue(T value)
        {
            Execute(value);
        }

        /// <summary>
        /// Returns the send result; any reply data replaces the cached Value through the inherited
        /// handlers.
        /// </summary>
        public virtual bool SetValue(WaitTimeOut timeOut, T value)
        {
            object tmp;
            return ExecuteAndWait(timeOut, value, out tmp);
        }
    }

    /// <summary>
    /// Method that executes on the device.
    /// </summary>
    [Obsolete]
    public class DeviceCommand : DeviceMemberBase, IDeviceCommand
    {
        public DeviceCommand(object msgType, ISendInterfaceMessage msgSender)
            : base(msgType, msgSender)
        {
        }

        public DeviceCommand(object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : base(msgType, msgSender, cancelWaitHandle)
        {
        }

        /// <summary>
        /// Binds to the base Execute(object) with a null parameter, because this overload takes no
        /// arguments.
        /// </summary>
        public void Execute()
        {
            Execute(null);
        }

        public override Type ReturnType
        {
            get { return null; }
        }

        public override Type[] ParameterTypes
        {
            get { return null; }
        }


        /// <summary>
        /// Reports the helper's state; this class keeps no state of its own about sends in
        /// progress.
        /// </summary>
        public bool IsExecuting
        {
            get { return _roundTripMsgHelper.IsExecuting; }
        }
    }

    /// <summary>
    /// Method that executes on the device.
    /// </summary>
    [Obsolete]
    public class DeviceCommand<T> : DeviceMemberBase, IDeviceCommand<T>
    {
        public DeviceCommand(object msgType, ISendInterfaceMessage msgSender)
            : base(msgType, msgSender)
        {
        }

        public DeviceCommand(object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : base(msgType, msgSender, cancelWaitHandle)
        {
        }

        /// <summary>
        /// base is required here: a plain Execute(param) call would bind to this Execute(T) and
        /// call itself.
        /// </summary>
        public void Execute(T param)
        {
            base.Execute(param);
        }

        public bool IsExecuting
        {
            get { return _roundTripMsgHelper.IsExecuting; }
        }

        public override Type ReturnType
        {
            get { return typeof(T); }
        }

        public override Type[] ParameterTypes
        {
            get { return new Type[0]; }
        }
    }

    /// <summary>  
    /// Method that executes on the device and outputs a value.
    /// </summary>
    [Obsolete]
    public class DeviceFunction<T> : DeviceMemberBase, IDeviceFunction<T>
    {
        public DeviceFunction(object msgType, ISendInterfaceMessage msgSender)
            : this(msgType, msgSender, null)
        {
        }

        public DeviceFunction(object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : base(msgType, msgSender, cancelWaitHandle)
        {
            // Runs after the base constructor has already used msgSender.
            if (msgSender == null)
                throw new ArgumentNullException();
        }

        public void Execute()
        {
            Execute(null);
        }

        /// <summary>
        /// Sends with a null parameter; on success the reply data is cast to T, which throws if the
        /// device returned another type.
        /// </summary>
        public bool ExecuteAndWait(WaitTimeOut timeOut, out T returnValue)
        {
            returnValue = default(T);
            object tmp;
            bool result = ExecuteAndWait(timeOut, null, out tmp);
            if (result)
                returnValue = (T)_returnedValue;
            return result;
        }

        /// <summary>
        /// Before any reply the cache is null, so reading this throws for a value-type T and yields
        /// null for a reference type.
        /// </summary>
        public T LastReturnedValue
        {
            get { return (T)_returnedValue;  }
        }

        public bool IsExecuting
        {
            get { return _roundTripMsgHelper.IsExecuting; }
        }

        public override Type ReturnType
        {
            get { return typeof(T); }
        }

        public override Type[] ParameterTypes
        {
            get { return new Type[0]; }
        }
    }

    /// <summary>  
    /// Method that executes on the device with a parameter.
    /// </summary>
    [Obsolete]
    public class DeviceFunction<TReturn, TParam> : DeviceMemberBase, IDeviceFunction<TReturn, TParam>
    {
        public DeviceFunction(object msgType, ISendInterfaceMessage msgSender)
            : base(msgType, msgSender)
        {
        }

        public DeviceFunction(object msgType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
            : base(msgType, msgSender, cancelWaitHandle)
        {
        }

        public void Execute(TParam param)
        {
            // base is needed so this call does not bind to Execute(TParam) and recurse.
            base.Execute(param);
        }

        /// <summary>
        /// The out result comes before the parameter in this signature; a false result leaves
        /// returnValue as default(TReturn).
        /// </summary>
        public bool ExecuteAndWait(WaitTimeOut timeOut, out TReturn returnValue, TParam param)
        {
            returnValue = default(TReturn);
            object tmp;
            bool result = ExecuteAndWait(timeOut, param, out tmp);
            if (result)
                returnValue = (TReturn)_returnedValue;
            return result;
        }

        public TReturn LastReturnedValue
        {
            get { return (TReturn)_returnedValue; }
        }

        public bool IsExecuting
        {
            get { return _roundTripMsgHelper.IsExecuting; }
        }

        public override Type ReturnType
        {
            get { return typeof(TReturn); }
        }

        public override Type[] ParameterTypes
        {
            // Lists exactly one parameter, TParam, matching the argument sent by Execute and
            // ExecuteAndWait.
            get { return new Type[] { typeof(TParam) }; }
        }
    }

    /// <summary>
    /// Listens for one message type and sends nothing, so it has no sender and no helper.
    /// </summary>
    [Obsolete]
    public class DeviceEvent : IDeviceEvent
    {
        protected object _messageType;

        protected EventWaitHandleRegistry _responseRegistry;

        public DeviceEvent(object messageType)
        {
            _messageType = messageType;
            _responseRegistry = new EventWaitHandleRegistry();
        }

        /// <summary>
        /// Gets the message type associated with this event.
        /// </summary>
        public object MessageType
        {
            get
            {
                return _messageType;
            }
        }

        public event Action MessageReceived;

        /// <summary>
        /// Subscribers run before the registry is set, so threads waiting on the registered handles
        /// wake only after all subscribers have returned.
        /// </summary>
        public virtual void OnInputMessage(InterfaceMessage msg)
        {
            if (!SpecificEqualityComparer.Instance.Equals(msg.MessageType, _messageType))
                return;

            if (MessageReceived != null)
            {
                MessageReceived();
            }

            // Sets each handle added through RegisterWaitHandle.
            _responseRegistry.Set();
        }

        public void RegisterWaitHandle(EventWaitHandle h)
        {
            _responseRegistry.Add(h);
        }

        public void UnregisterWaitHandle(EventWaitHandle h)
        {
            _responseRegistry.Remove(h);
        }
    }

    /// <summary>
    /// Event based on a device response to a specific message.
    /// </summary>
    /// <typeparam name="T">The type of data to expect in response to the message.</typeparam>
    [Obsolete]
    public class DeviceEvent<T> : IDeviceEvent<T>
    {
        protected object _messageType;

        protected EventWaitHandleRegistry _responseRegistry;

        public DeviceEvent(object messageType)
        {
            _messageType = messageType;
            _responseRegistry = new EventWaitHandleRegistry();
        }

        public object MessageType
        {
            get
            {
                return _messageType;
            }
        }

        /// <summary>
        /// Receives the message data cast to T.
        /// </summary>
        public event Action<T> MessageReceived;

        public virtual void OnInputMessage(InterfaceMessage msg)
        {
            if (!SpecificEqualityComparer.Instance.Equals(msg.MessageType, _messageType))
                return;

            if (MessageReceived != null)
            {
                // The cast throws if Data is not a T, and then the registered handles are not set
                // for this message.
                MessageReceived((T)msg.Data);
            }

            _responseRegistry.Set();
        }

        public void RegisterWaitHandle(EventWaitHandle h)
        {
            _responseRegistry.Add(h);
        }

        public void UnregisterWaitHandle(EventWaitHandle h)
        {
            _responseRegistry.Remove(h);
        }
    }

    /// <summary>
    /// Message class based on a byte array.
    /// </summary>
    [Obsolete("Use IMessage<object, byte[]> in EVTARA.FIT.Communication.")]
    public class DeviceMessage
    {
        /// <summary>
        /// TypeCode becomes a boxed int zero and Data an empty array.
        /// </summary>
        public DeviceMessage()
        {
            TypeCode = 0;
            Data = new byte[0];
        }

        /// <summary>
        /// Uses the code byte as the whole payload; for example, DeviceMessage(7) stores TypeCode
        /// as a boxed byte 7 and Data as { 7 }.
        /// </summary>
        public DeviceMessage(byte outputTypeCode)
            : this(outputTypeCode, new byte[] { outputTypeCode })
        {
        }

        /// <summary>
        /// Stores the array reference that is passed in, without copying it.
        /// </summary>
        public DeviceMessage(object typeCode, byte[] data)
        {
            TypeCode = typeCode;
            Data = data;
        }

        public object TypeCode
        {
            get;
            protected set;
        }

        public byte[] Data
        {
            get;
            protected set;
        }

        /// <summary>
        /// The wait handle to set when the recipient has handled their processing.
        /// </summary>
        public System.Threading.EventWaitHandle WaitHandle
        {
            get;
            set;
        }
    }

    [Obsolete]
    public class DataEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the caller's array reference.
        /// </summary>
        public DataEventArgs(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes
        {
            get;
            set;
        }
    }

    [Obsolete]
    public class DeviceMessageEventArgs : EventArgs
    {
        public DeviceMessageEventArgs(DeviceMessage devMsg)
        {
            Message = devMsg;
        }

        public DeviceMessage Message
        {
            get;
            protected set;
        }
    }

    /// <summary>
    /// Wraps an exception raised while device messages are being processed.
    /// </summary>
    public class MessageProcThreadException : Exception
    {
        public MessageProcThreadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Uses a fixed message and keeps the cause as the inner exception.
        /// </summary>
        public MessageProcThreadException(Exception innerException)
            : base("An error occured while processing device messages.", innerException)
        {
        }
    }

    [Obsolete]
    public class MessageType : IEquatable<MessageType>
    {
        /// <summary>
        /// Ordered data types; Define&lt;TReturn, TParam&gt; puts the return type first.
        /// </summary>
        protected List<Type> _msgDataTypes = null;

        protected MessageType(params Type[] msgDataTypes)
        {
            _msgDataTypes = new List<Type>(msgDataTypes);
        }

        public Type MessageDataType 
        {
            // Returns the first listed type; an instance defined with no types throws
            // ArgumentOutOfRangeException here.
            get { return _msgDataTypes[0]; }
        }

        public IEnumerable<Type> MessageDataTypes
        {
            get { return _msgDataTypes; }
        }

        /// <summary>
        /// Copies the given types into a new list, keeping their order.
        /// </summary>
        public static MessageType Define(params Type[] msgDataTypes)
        {
            return new MessageType(msgDataTypes);
        }

        public static MessageType Define<T>()
        {
            return new MessageType(typeof(T));
        }

        public static MessageType Define<TReturn, TParam>()
        {
            return new MessageType(typeof(TReturn), typeof(TParam));
        }

        /// <summary>
        /// Compares GetHashCode values; this class does not override GetHashCode, so it uses the
        /// runtime's per-object hash, and two separate instances defined with the same types are
        /// generally not equal.
        /// </summary>
        public bool Equals(MessageType other)
        {
            return other != null && other.GetHashCode() == GetHashCode();
        }
    }
}
