using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// Represents a C# BluetoothDeviceInfo-backed stream.
    /// </summary>
    public class BluetoothStream : IMessageStream<byte[]>
    {
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(BluetoothStream));

        public const string POWERCHEK_SERVICE = "AMP-SPP";

        private IntPtr _nativeHandle = IntPtr.Zero;
        private NetworkStream _baseStream;
        private BluetoothDeviceInfo _connectedBDIInfo;
        private ISet<int> _classOfDeviceFilter;
        private int _inputBufferLength = 256;
        private bool _isOpen;
        private bool _disposing;
        private System.Threading.ManualResetEvent btConnectionComplete = new System.Threading.ManualResetEvent(false);
        private BluetoothClient _blueToothClient = new BluetoothClient();
        private BluetoothWin32Authentication _btAuth;

        private BluetoothDeviceInfo _deviceInfo;
        private string _connectionString;
        
        private IDictionary<string, object> _properties;

        /// <summary>
        /// The single-argument form accepts pairing requests only from devices with the same class
        /// of device as the target, so a non-null deviceInfo is required here.
        /// </summary>
        public BluetoothStream(BluetoothDeviceInfo deviceInfo, int readBufferLength)
            : this(deviceInfo, new int[] { deviceInfo.ClassOfDevice.ValueAsInt32 }, readBufferLength)
        {
        }

        public BluetoothStream(BluetoothDeviceInfo deviceInfo, IEnumerable<int> classOfDeviceFilter, int readBufferLength)
        {
            // Copied into a set so the pairing handler can test membership on each request;
            // duplicate class values collapse to one.
            _classOfDeviceFilter = new HashSet<int>(classOfDeviceFilter);
            _inputBufferLength = readBufferLength;
            // The authentication handler is registered at construction, before any connect, so
            // that a pairing request raised during Connect is already answered. It stays active
            // until Dispose releases it.
            _btAuth = new BluetoothWin32Authentication(AuthenticationHandler);
            _deviceInfo = deviceInfo;

            // The connection string is the device address and is fixed at construction, even if
            // the connection later fails.
            _connectionString = deviceInfo.DeviceAddress.ToString();
        }

        /// <summary>
        /// Occurs when a message is received from the stream.
        /// </summary>
        public event EventHandler<byte[]> MessageReceived;

        /// <summary>
        /// Sends a message to the stream.
        /// </summary>
        /// <param name="bytes">The string to send.</param>
        public void Send(byte[] bytes)
        {
            // The derived-class hook runs before the open check, so it is called even when nothing
            // is written.
            var buffer = PreprocessWriteBuffer(bytes);
            try
            {
                // Writes made before Connect, or during or after Dispose, are dropped without an
                // error.
                if (_baseStream != null && !_disposing)
                {
                    _baseStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception err)
            {
                Logger.Debug(err.Message);
                // Any write failure is treated as a lost link, and the whole stream is torn down
                // instead of being retried.
                _isOpen = false;
                Dispose();
            }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public ConnectionType ConnectionType
        {
            get { return Communication.ConnectionType.Bluetooth; }
        }

        public BluetoothDeviceInfo DeviceInfo
        {
            // Stays null until a connect attempt has run; after that it holds the last device
            // tried, even if the attempt failed.
            get { return _connectedBDIInfo; }
        }

        public bool Connect()
        {
            // A failed connect leaves _baseStream null, so the result must be checked before Open,
            // which throws when not connected.
            _baseStream = ConnectDevice(_deviceInfo);
            return IsConnected;
        }

        public bool IsConnected
        {
            get { return ( _blueToothClient == null) ? (false) : (_blueToothClient.Connected); }
        }

        private void AuthenticationHandler(object sender, BluetoothWin32AuthenticationEventArgs e)
        {
            Logger.Debug("Entering Bluetooth authentication handler...");

            // Ignore non-applicable class of devices.
            if (!_classOfDeviceFilter.Contains(e.Device.ClassOfDevice.ValueAsInt32))
            {
                Logger.Debug("Ignoring class of device {0}", e.Device.ClassOfDevice.ValueAsInt32);
                return;
            }

            Logger.Debug("AuthenticationMethod = {0}", e.AuthenticationMethod);
            // Legacy pairing needs a PIN; the newer methods only need a confirmation.
            if (e.AuthenticationMethod == BluetoothAuthenticationMethod.Legacy)
            {
                Logger.Debug("Using pin \"1234\"");
                e.Pin = "1234";
            }
            else
            {
                e.Confirm = true;
            }
            Logger.Debug("NumberOrPassKey = {0}", e.NumberOrPasskey);
        }

        /// <summary>
        /// Connects to and returns a NetworkStream for the specified BluetoothDeviceInfo object.
        /// </summary>
        /// <param name="bdiDevice">The BluetoothDeviceInfo of the device to connect to.</param>
        /// <returns></returns>
        private NetworkStream ConnectDevice(BluetoothDeviceInfo bdiDevice)
        {
            if (bdiDevice == null)
                throw new ArgumentNullException("You passed in a null BluetoothDeviceInfo.");

            Logger.Debug("Connecting to device {0}", bdiDevice.DeviceName);

            if (!bdiDevice.Authenticated)
            {
                Logger.Debug("Not yet authenticated");
            }

            NetworkStream stream = null;

            try
            {
                // The first attempt looks up the Serial Port service by its UUID. If that fails,
                // the SDP channel lookup below is used instead.
                _blueToothClient.Connect(bdiDevice.DeviceAddress, BluetoothService.SerialPort);
                Logger.Debug("{0} Connection state {1}",bdiDevice.DeviceName, _blueToothClient.Connected);
                stream = _blueToothClient.GetStream();
            }
            catch (SocketException err)
            {
                Logger.Warn("Cannot get stream on socket on device {0} {1}",bdiDevice.DeviceName, err);
            }

            // A client that failed to connect is replaced with a new one before the fallback,
            // which makes its own Connect call.
            if (stream == null)
            {
                _blueToothClient.Dispose();
                _blueToothClient = new BluetoothClient();
                stream = ConnectDeviceOld(bdiDevice);
            }
            // Recorded even when both attempts fail and the method returns null.
            _connectedBDIInfo = bdiDevice;
            return stream;
        }
        /// <summary>
        /// Fallback connect: it reads the RFCOMM channel from the SDP service records and connects
        /// to that channel directly.
        /// </summary>
        private NetworkStream ConnectDeviceOld(BluetoothDeviceInfo bdiDevice)
        {

            // Get service records using SDP.

            string serviceName = POWERCHEK_SERVICE;
            Logger.Debug("Getting service records from device {0}", bdiDevice.DeviceName);
            ServiceRecord[] recs = null;
            try
            {
                // A SocketException here leaves recs null, and the method then returns null.
                recs = bdiDevice.GetServiceRecords(BluetoothService.SerialPort);
            }
            catch (SocketException err)
            {
                Logger.Warn("Socket exception on SDP request. Did the device turn off or move out of range? SocketErrorCode: " + err.SocketErrorCode.ToString());
            }

            if (recs == null)
            {
                Logger.Warn("Unable to retrieve service records from device {0}.", bdiDevice.DeviceName);
                return null;
            }

            // Iterate through each service record to find PowerCheck.
            string serviceAlias = "unknown";
            int channel = -1;
            // Stops at the named service; if none has that name, the last record's channel is used.
            foreach (ServiceRecord rec in recs)
            {
                channel = ServiceRecordHelper.GetRfcommChannelNumber(rec);

                try
                {
                    serviceAlias = rec.GetPrimaryMultiLanguageStringAttributeById(0);
                    Logger.Debug("The key found for record: " + rec.AttributeIds.Aggregate("", (string a, ServiceAttributeId b) => { return a + " " + b.ToString(); }));
                }
                catch(KeyNotFoundException e)
                { Logger.Warn("The key couldn't be found for record: " + rec.AttributeIds.Aggregate("", (string a, ServiceAttributeId b) => { return a + " " + b.ToString(); }), e); };

                if (serviceName.Equals(serviceAlias, StringComparison.InvariantCulture)) { break; }
            }
            if (serviceAlias == null)
                Logger.Warn("No service name for device {0}", bdiDevice.DeviceName);



            // Bails out only when the named service has no channel. Otherwise a channel of -1 goes
            // on to the cast below.
            if (serviceName.Equals(serviceAlias, StringComparison.InvariantCulture) && channel == -1)
            {
                Logger.Warn("No service port for device {0}", bdiDevice.DeviceName);
                return null;
            }
            else
                Logger.Debug("service port = {0}", channel.ToString());
            
            // The cast keeps only the low 8 bits, so -1 becomes 255.
            byte port = (byte)channel;

            // Create a client, passing the communication information we got from the
            // service record.
            NetworkStream netStream = null;
            try
            {
                var endpoint = new BluetoothEndPoint(bdiDevice.DeviceAddress,
                                                     BluetoothService.Empty, /* unused */
                                                     port);
                _blueToothClient.Connect(endpoint);
            }
            catch (SocketException err)
            {
                Logger.Warn("connect socket exception: {0}{1}", Environment.NewLine, err);
            }

            // The stream is requested only after a connect that succeeded, because a failed
            // Connect is only logged above.
            if (_blueToothClient.Connected)
            {
                try
                {
                    netStream = _blueToothClient.GetStream();
                }
                catch (SocketException err)
                {
                    Logger.Warn("Get stream socket exception: {0}", err);
                }
            }
            // The client is closed on failure, so IsConnected reports false afterwards; a new one
            // lets a later Connect retry.
            if (netStream == null)
            {
                _blueToothClient.Close();
                _blueToothClient = new BluetoothClient();
            }
            _connectedBDIInfo = bdiDevice;
            return netStream;
        }

        /// <summary>
        /// Attemtps to open this instance.
        /// </summary>
        /// <returns>true if this instance was opened.</returns>
        public bool Open()
        {
            // Callers must call Connect before Open.
            if (!IsConnected)
            {
                throw new InvalidOperationException("Cannot open stream because 'IsConnected' is false.");
            }
            // A second Open returns early and does not start a second read loop.
            if (_isOpen)
            {
                return true;
            }
            // The read starts before the flag is set, so data can arrive before IsOpen is true.
            BeginAsyncRead();
            _isOpen = true;

            OnOpened();

            return true;
        }

        protected virtual void OnOpened()
        {  }

        /// <summary>
        /// Gets a value indicating if this instance is open.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Gets a value indicating if this instance is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Each read gets a new buffer passed as the async state, so a buffer handed to listeners
        /// is never overwritten by a later read.
        /// </summary>
        private void BeginAsyncRead()
        {
            var buffer = new byte[_inputBufferLength];
            if (_baseStream != null)
            {
                _baseStream.BeginRead(buffer, 0, _inputBufferLength, 
                                      new AsyncCallback(ReadCompleted), buffer);
            }
        }

        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_baseStream != null && !_disposing)
                {
                    // EndRead returns 0 when the remote side closes: the stream is then disposed,
                    // and no empty message is raised.
                    var bytesRead = _baseStream.EndRead(iResult);
                    if (bytesRead == 0) { Dispose(); return; }
                    try
                    {
                        try
                        {
                            var buffer = (byte[])iResult.AsyncState;
                            byte[] preprocessedBuffer = PreprocessReadBuffer(buffer, bytesRead); // Allow derived classes to pre-process the buffer.

                            // Broadcast the newly read data in the buffer.
                            if (MessageReceived != null)
                            {
                                // Handlers are called one at a time, so a throwing handler stops
                                // those after it. The exception is logged and the read loop goes
                                // on.
                                foreach (EventHandler<byte[]> handler in MessageReceived.GetInvocationList())
                                {
                                    handler.Invoke(this, preprocessedBuffer);
                                }
                            }
                            OnDataRead(preprocessedBuffer);
                        }
                        catch (Exception err)
                        {
                            Logger.Debug(err.Message);
                        }
                    }
                    finally
                    {
                        // The next read is started even when preprocessing or a listener fails, so
                        // one bad message does not end reception.
                        BeginAsyncRead();
                    }
                }
            }
            catch (IOException err)
            {
                // An IOException from EndRead or BeginRead means the link is gone, and the stream
                // disposes itself.
                _isOpen = false;
                Logger.Debug(err.Message);
                Dispose();
            }
        }

        /// <summary>
        /// Derived classes may override this method to be notified when new data has been read.
        /// </summary>
        /// <param name="buffer">The new data in the stream.</param>
        /// <param name="bytesRead">The number of bytes read.</param>
        /// <returns>The count of bytes populated in the returned byte array.</returns>
        protected virtual byte[] PreprocessReadBuffer(byte[] buffer, int bytesRead)
        {
            // Trims the buffer to the bytes actually read; for example, 10 bytes read into a
            // 256-byte buffer give a 10-byte array.
            var preprocessedBuffer = new byte[bytesRead];
            Array.Copy(buffer, 0, preprocessedBuffer, 0, bytesRead);
            return preprocessedBuffer;
        }

        protected virtual void OnDataRead(byte[] buffer)
        {   }

        /// <summary>
        /// Derived classes may override this method to be notified when new data is about to be written.
        /// </summary>
        /// <param name="buffer">The new buffer.</param>
        /// <returns>The byte[] that will be written instead.</returns>
        protected virtual byte[] PreprocessWriteBuffer(byte[] buffer)
        {
            return buffer;
        }

        /// <summary>
        /// Disposes all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // _disposing is set before the stream is closed, so Send and ReadCompleted coming in
            // during disposal do nothing.
            if (_disposing || IsDisposed)
            {
                return;
            }

            _disposing = true;
            Logger.Debug("BluetoothStream.Dispose");
            try
            {
                if (_baseStream != null)
                {
                    // Closing the stream makes a pending BeginRead complete; ReadCompleted then
                    // sees _disposing and does not start another read.
                    _baseStream.Close();
                    _baseStream = null;
                }
            }
            catch (Exception err)
            {
                Logger.Warn(err.Message);
            }

            _isOpen = false;
            // Releases the pairing handler.
            _btAuth.Dispose();
            IsDisposed = true;

            // Disposed is raised once, after IsDisposed is already true.
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when this instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Returns the properties for this instance.
        /// </summary>
        public IDictionary<string, object> Properties
        {
            get {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, object>();
                }
                return _properties;
            }
        }
    }
}
