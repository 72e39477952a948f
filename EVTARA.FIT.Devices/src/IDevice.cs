using EVTARA.FIT.SST;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Specifies the device family.
    /// </summary>
    public enum DeviceFamily
    {
        /// <summary>
        /// Values up to Raven run 0 to 7 by position; Minnow, Lamprey and ENI have fixed values, so
        /// insert new members only where they keep those numbers.
        /// </summary>
        Unknown,
        P5000i,
        Orca,
        Sturgeon,
        Tantor,
        Pacu,
        Sidewinder,
        Raven,
        /// <summary>
        /// Explicit values leave gaps, so do not treat these as consecutive indices.
        /// </summary>
        Minnow = 11,
        Lamprey = 12,
        ENI = 21
    }

    /// <summary>
    /// Implemented by classes that contain device specific identifiers 
    /// such as model, serialnumber etc.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Returns the immutable hardware ID object. Never returns null.
        /// </summary>
        HardwareID HardwareID { get; }

        /// <summary>
        /// Role of the owner of this object (may be null). In this context
        /// object ownership is to inform the owner, of events that affect 
        /// owning device object in case the owner was not able to get those
        /// notifications from other sources.  
        /// 
        /// When a critical event is detected (e.g. communication lost with
        /// the device), an attempt should be made to notify the owner so
        /// that the owner can take appropriate action.
        /// </summary>
        IDeviceOwner Owner { get; set; }

        /// <summary>
        /// Object that unqiuely identifies this device instance. Every user for this object is
        /// responsible for managing the Dictionary<HardwareID, IDevice> object that maps 
        /// all device instances. This object based on the singleton design pattern, ensures
        /// that double intialization is preventted.
        /// </summary>
        object UniqueID { get; }
    }

    /// <summary>
    /// Represents an object that owns a device object.
    /// </summary>
    public interface IDeviceOwner
    {
        /// <summary>
        /// To be called to activate the foreground GUI element
        /// associated with this device.
        /// </summary>
        /// <param name="optionalData">Optional data to be provided to the app. Must be serializable.</param>
        void RequestActivate(object optionalData);
    }

    /// <summary>
    /// Common interface for all types of device properties.
    /// 
    /// IDeviceProperty corresponds to a writable device property. It maps
    /// to the Modem type of properties (status properties and calibration properties) 
    /// of the legacy Minnow firmware.
    /// 
    /// There is no meaning associated with the actual string value of the Name property- except
    /// that it be unique for the corresponding interface.
    /// 
    /// The MessageType of an IDeviceProperty object, must be the system wide unique
    /// Name property of the StatusID or CalibrationID object.
    /// 
    /// Interface implementations are required to call the PropertyChanged event whenever
    /// the property value changes  - for any reason. By exposing this event, implementations
    /// also provide support for thread synchronization for the main GUI thread.
    /// </summary>
    [Obsolete("Use IObjectProperty<T> in EVTARA.FIT.Communication.")]
    public interface IDeviceProperty<T> : IReadOnlyDeviceProperty<T>
    {
        /// <summary>
        /// Requests for a change in the property value.
        /// </summary>
        void RequestSetValue(T value);

        /// <summary>
        /// Synchronous version of RequestSetValue.
        /// </summary>
        /// <returns>True if there was no communication failure.</returns>
        bool SetValue(WaitTimeOut timeOut, T value);
    }

    /// <summary>
    /// Common interface type for all types of device properties.
    /// 
    /// IReadOnlyDeviceProperty corresponds to a read-only device property. 
    /// It maps to the Server type of properties (status properties and calibration properties) 
    /// of the legacy Minnow firmware.
    /// 
    /// There is no meaning associated with the actual string value of the Name property- except
    /// that it be unique for the corresponding interface.
    /// 
    /// The MessageType of an IReadOnlyDeviceProperty object, must be the system wide unique
    /// Name property of the StatusID or CalibrationID object.
    /// 
    /// Interface implementations are required to call the PropertyChanged event whenever
    /// the property value changes  - for any reason. By exposing this event, implementations
    /// also provide support for thread synchronization for the main GUI thread.
    /// </summary>
    [Obsolete("Use IReadOnlyObjectProperty<T> in EVTARA.FIT.Communication.")]
    public interface IReadOnlyDeviceProperty<T> : IInputMessageHandler, INotifyPropertyChanged<T>
    {
        /// <summary>
        /// The name of the property.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the cached value of the property.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Requests for an update of the property value.
        /// </summary>
        void RequestValue();

        /// <summary>
        /// Synchronous version of RequestValue. Sets value and returns true
        /// if successful. On return the passed WaitTimeOut object indicates whether the call timed
        /// out, and if so how much time was taken for the call.
        /// </summary>
        bool GetValue(WaitTimeOut timeOut, out T value);

        /// <summary>
        /// Returns true if initial Value is now set. 
        /// Could check Value != null only if type is reference type.
        /// </summary>
        bool ValueInitialized { get; }
    }

    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.IReceiveMessage<byte[]>.
    /// </summary>
    [Obsolete("Use IReceiveMessage<byte[]> in EVTARA.FIT.Communication.")]
    public interface IDeviceInputStream
    {
        /// <summary>
        /// Event raised when data is available to be read from the stream.
        /// </summary>
        event EventHandler<DataEventArgs> DataRead;
    }

    /// <summary>
    /// Provides access to communication APIs exposed by the device communication interface.
    /// PLEASE DO NOT EXPOSE APIs SPECIFIC TO THE INTERFACE IMPLEMENTATION.
    /// In summary, implementations must have ctors and Connect()/Disconnect() functions.
    /// Encryption is recommended for ISerialDeviceInterface as Connect API is public.
    /// </summary>
    [Obsolete]
    public interface IDeviceInterface : ISendInterfaceMessage, IInterfaceMessageReceived, IDisposable, IDiscoverable
    {
        /// <summary>
        /// Creates a connection to the endpoint that can transport packets in either direction.
        /// </summary>
        void Connect();

        /// <summary>
        /// Destroys the connection to the endpoint. 
        /// </summary>
        void Disconnect();

        /// <summary>
        /// True if connection is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// True if underlying stream has been disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Identifies the transport technology that is used for communication, e.g. TCP/UDP, 
        /// Serial port, Bluetooth, USB etc. The communication medium must be specific enough to isolate 
        /// the device package (TCP/UDP, USB, Bluetooth etc.).
        /// 
        /// ConnectionPathID is an ID that uniquely represents the level of connectivity provided by 
        /// an implementation of a interface. The property value doesn't have to be unique across 
        /// interface instances.
        /// 
        /// Examples include: "COM1", "USB" etc.
        /// </summary>
        object ConnectionPathID { get; }

        /// <summary>
        /// Provides a string representation of the device model - Saw, Orca etc.
        /// </summary>
        string ModelInfo { get; }

        /// <summary>
        /// Returns the IDeviceInterfaceDiscovery implementation object that created this interface (may be null).
        /// </summary>
        Object Discoverer { get; }

        /// <summary>
        /// Event raised when the interface is disconnected.
        /// </summary>
        event EventHandler Disconnected;
    }

    /// <summary>
    /// Represents a device. The interface is good for most common devices.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// Device model such as SPC, or Tantor2.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Device serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Version of the device firmware.
        /// </summary>
        Version FirmwareVersion { get; }

        /// <summary>
        /// Date on wich the device was last calibrated.
        /// </summary>
        DateTime? CalibrationDate { get; }
    }

    /// <summary>
    /// A common interface for all types of device interface discovery implementations. Note that this interface
    /// does not define how discovery happens, just that it can be asked for when it's done.
    /// </summary>
    [Obsolete]
    public interface IDiscoveryBase<T>
    {
        /// <summary>
        /// Returns all currently discovered items.
        /// </summary>
        IEnumerable<T> GetAvailableItems();

        /// <summary>
        /// Event raised when a new item is discovered.
        /// </summary>
        event EventHandler<DiscoveryEventArgs<T>> ItemArrived;

        /// <summary>
        /// Event raised when an item is removed.
        /// </summary>
        event EventHandler<DiscoveryEventArgs<T>> ItemRemoved;
    }

    /// <summary>
    /// A common interface for both local and remote device discovery mechanisms. Note that this interface
    /// does not define how discovery happens, just that it can be asked for when it's done and that you
    /// get notifications of new devices arriving and existing ones leaving.
    /// </summary>
    [Obsolete]
    public interface IDeviceInterfaceDiscovery<T> : IDiscoveryBase<T>, IDisposable where T : IDeviceInterface
    {
        /// <summary>
        /// Returns all currently discovered devices.
        /// </summary>
        IEnumerable<T> GetAvailableDevices();

        /// <summary>
        /// Event raised when a new device is discovered.
        /// </summary>
        event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceArrived;

        /// <summary>
        /// Event raised when a device is removed.
        /// </summary>
        event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceRemoved;
    }

    /// <summary>
    /// Interface for adapting device interfaces to actually work with a device object. This interface is used
    /// both in the inbound and outbound direction. Inbound will receive messages from a physical device and
    /// must translate those to DeviceMessages for the device objects to handle. 
    /// Outbound direction provides proper InterfaceMessages
    /// for the physical interface to send to a physical device.
    /// </summary>
    [Obsolete]
    public interface IMessageConverter
    {
        /// <summary>
        /// Converts an interface message coming from the physical device interface to a device message
        /// to be handled by the device objects.
        /// </summary>
        DeviceMessage Convert(InterfaceMessage msg);

        /// <summary>
        /// Converts a device message to be sent by the device objects to one that the physical device
        /// interface can send.
        /// </summary>
        InterfaceMessage Convert(DeviceMessage msg);
    }

   /// <summary>
   /// Defines a common interface for device input message handling. This interface is used to notify
   /// interested clients that a message arrived from a communication channel. Since all comm channels deal
   /// with the same type of messages (tagged name-value-pair), all clients (GUI controllers,
   /// business entities) will deal with the same type of message processors. Members of this type of
   /// service also provide caller synchronization mechanisms.
   /// Examples include device properties and device functions and events. 
   /// </summary>
    [Obsolete]
    public interface IInputMessageHandler
    {
        /// <summary>
        /// Type of the message handled by this object. Must not change over the lifetime of
        /// the object, and must never be null.
        /// </summary>
        object MessageType { get; }

        /// <summary>
        /// Provides an interface for device interfaces to notify this object.
        /// </summary>
        void OnInputMessage(InterfaceMessage msg);

        /// <summary>
        /// Adds a synchronization handle to be signalled when events of interest occur.
        /// </summary>
        void RegisterWaitHandle(EventWaitHandle h);

        /// <summary>
        /// Removes a registered synchronization handle.
        /// </summary>
        void UnregisterWaitHandle(EventWaitHandle h);
    }

    /// <summary>
    /// Defines a common interface for output device messages.
    /// </summary>
    [Obsolete("Use ISendMessage<IMessage<object,byte[]>> in EVTARA.FIT.Communication.")]
    public interface ISendDeviceMessage
    {
        /// <summary>
        /// Sends a device message through the output side of a stream adapter.
        /// </summary>
        void SendDeviceMessage(DeviceMessage msg);
    }

    /// <summary>
    /// Implemented by device interfaces that send InterfaceMessages to the physical endpoint.
    /// </summary>
    [Obsolete]
    public interface ISendInterfaceMessage
    {
        /// <summary>
        /// Sends InterfaceMessages to interface. Returns false if some error occurs.
        /// </summary>
        bool SendInterfaceMessage(InterfaceMessage msg);
    }

    /// <summary>
    /// Defines a common interface for all types of message processors that process 
    /// device messages.
    /// </summary>
    [Obsolete]
    public interface IDeviceMessageProcessor
    {
        /// <summary>
        /// Handles one device message; any outbound result is delivered through
        /// InterfaceMessageReady.
        /// </summary>
        void ProcessMessage(DeviceMessage deviceMsg);
        /// <summary>
        /// Raised when processing produces an interface message ready to send.
        /// </summary>
        event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;
    }

    /// <summary>
    /// Defines a common interface for all types of message processors that process 
    /// interface messages.
    /// </summary>
    [Obsolete]
    public interface IInterfaceMessageProcessor
    {
        /// <summary>
        /// Handles one interface message; any resulting device message is delivered through
        /// DeviceMessageReady.
        /// </summary>
        void ProcessMessage(InterfaceMessage interfaceMsg);
        /// <summary>
        /// Raised when processing produces a device message for the device objects.
        /// </summary>
        event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
    }

    /// <summary>
    /// Declares an interface for interface message notification. Exposed by the IDeviceInterface. 
    /// This mechanism is used to notify interface message handlers of new interface messages.
    /// </summary>
    [Obsolete]
    public interface IInterfaceMessageReceived
    {
        /// <summary>
        /// Raised for each interface message arriving from the physical interface.
        /// </summary>
        event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
    }

    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.IMessageReceived<IMessage<object,byte[]>>.
    /// </summary>
    [Obsolete("Use IMessageReceived<IMessage<object,byte[]>> in EVTARA.FIT.Communication.")]
    public interface IDeviceMessageReceived
    {
        /// <summary>
        /// Raised when device messages are received.
        /// </summary>
        event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;
    }

    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.StreamAdapter.
    /// </summary>
    [Obsolete("Use StreamAdapter in EVTARA.FIT.Communication.")]
    public interface IInputStreamAdapter : IDeviceMessageReceived
    {
        /// <summary>
        /// Attaches to the input stream so its data is delivered as DeviceMessageReceived events.
        /// </summary>
        void Adapt(IDeviceInputStream inStream);
    }

    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.StreamAdapter.
    /// </summary>
    [Obsolete("Use StreamAdapter in EVTARA.FIT.Communication.")]
    public interface IOutputStreamAdapter : ISendDeviceMessage
    {
        /// <summary>
        /// Attaches to the output stream that SendDeviceMessage writes to.
        /// </summary>
        void Adapt(IDeviceOutputStream outStream);
    }
    
    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.IMessageStream<byte[]>.
    /// </summary>
    [Obsolete("Use IMessageStream<byte[]> in JDUS.FIT.Communication.")]
    public interface IDeviceIOStream : IDeviceInputStream, IDeviceOutputStream, IDisposable
    {
        /// <summary>
        /// Opens a communication channel.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes communication channel. Property IsOpen must return false after this is called.
        /// </summary>
        void Close();

        /// <summary>
        /// Returns true if the communication channel is open.
        /// </summary>
        bool IsOpen { get; }
        
        /// <summary>
        /// Returns true if underlying stream has been disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Identifies the transport technology that is used for communication, e.g. TCP/UDP, 
        /// Serial port, Bluetooth, USB etc. The communication medium must be specific enough to isolate 
        /// the package (TCP, USB, Bluetooth etc.).
        /// 
        /// ConnectionPathID is an ID that uniquely represents the level of connectivity provided by 
        /// an implementation of a stream class. The property value doesn't have to be unique across 
        /// stream instances.
        /// 
        /// Examples are "COM1", "USB" etc.
        /// </summary>
        object ConnectionPathID { get; }

        /// <summary>
        /// Event raised when the stream is closed.
        /// </summary>
        event EventHandler Closed;
    }

    /// <summary>
    /// Deprecated in favor of EVTARA.FIT.Communication.ISendMessage<byte[]>.
    /// </summary>
    [Obsolete("Use ISendMessage<byte[]> in EVTARA.FIT.Communication.")]
    public interface IDeviceOutputStream
    {
        /// <summary>
        /// Sends byte array data to the device.
        /// </summary>
        void Write(byte[] bytes, int startIndex, int length);

        /// <summary>
        /// Blocks until all previously written data is physically sent by the interface.
        /// </summary>
        void FlushBuffers();
    }

    /// <summary>
    /// Deprecated in favor of PropertyChangedEventHandler<T> in DotNetCommons.
    /// </summary>
    [Obsolete("Duplicate of delegate PropertyChangedEventHandler<T> in DotNetCommons.")]
    public delegate void PropertyChangeEventHandler<T>(Object sender, PropertyChangedEventArgs<T> args);

    /// <summary>
    /// Deprecated in favor of INotifyPropertyChanged<T> in DotNetCommons.
    /// </summary>
    [Obsolete("Duplicate of interface INotifyPropertyChanged<T> in DotNetCommons.")]
    public interface INotifyPropertyChanged<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Typed change notification declared alongside the untyped event inherited from
        /// INotifyPropertyChanged.
        /// </summary>
        event PropertyChangeEventHandler<T> PropertyChanged;
    }
}
