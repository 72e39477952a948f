using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using EVTARA.FIT.Logging;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// Uses a SerialPort to send and receive messages.
    /// </summary>
    public class COMPortStream : IMessageStream<byte[]>
    {
        #region Private Members

        static private ILogger Logger = LoggingService.GetLogger("COMPortStream");

        private string _portName;
        private SerialPort _comPort;
        private object _lock;
        private bool _isOpen;
        
        private IDictionary<string, object> _properties;
        
        private bool _useByteArrayPool;
         private SystemIOStreamWrapper _streamWrapper;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of COMPortStream.
        /// </summary>
        /// <param name="portName">The name of the port to use.</param>
        public COMPortStream(string portName) : this(portName, null)
        {
        }

        /// <summary>
        /// Creates a new instance of COMPortStream.
        /// </summary>
        /// <param name="portName">The name of the port to use.</param>
        /// <param name="serialPort">An instance of a SerialPort that is created by the caller.</param>
        public COMPortStream(string portName, SerialPort serialPort)
        {
            _portName = portName;
            // A caller-supplied port is used as given; Open applies its own settings only when
            // this is null.
            _comPort = serialPort;
            _lock = new object();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// When enabled pools and recycles arrays for reading from the stream
        /// </summary>
        public bool UseByteArrayPool
        {
            get { return _useByteArrayPool; }
            set { _useByteArrayPool = value; }
        }
        /// <summary>
        /// Returns a dictionary of string/object pairs associated with this stream.
        /// </summary>
        public IDictionary<string,object> Properties
        {
            get
            { if ( _properties == null )
                 {	_properties = new Dictionary<string, object>();  }
              return _properties;
            }
        }
        public event EventHandler<byte[]> MessageReceived;


        public void Send(byte[] bytes)
        {
            try
            {
                // Writes go through only while the port is open. Errors, such as a device that was
                // removed, are logged and not thrown.
                if (_comPort.IsOpen)
                    _comPort.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Logger.Debug("Error Writing to COM Port (Device may have been removed). "+e.Message);
            }
        }

		/// <summary>
		/// Returns false only on a write timeout; other exceptions reach the caller. The port's
		/// previous WriteTimeout is restored either way.
		/// </summary>
		public bool Send(byte[] data, int timeout)
		{
			bool result = true;

			int origWriteTimeout = _comPort.WriteTimeout;
			try
    		{
	            if (_comPort.IsOpen)
                {
                    _comPort.WriteTimeout = timeout;
                    _comPort.Write(data, 0, data.Length);
                }
			}
            catch (TimeoutException)
			{
				result = false;
				Logger.Info("Timout expired writing to port {0}", _portName);
			}
			finally
			{
				_comPort.WriteTimeout = origWriteTimeout;
			}
			return result;
		}

        /// <summary>
        /// Flushes the input and output buffers.
        /// </summary>
        public void FlushBuffers()
        {
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
        }
        #endregion


        #region Stream Implementation
        /// <summary>
        /// Returns the connection string (name)of the stream.
        /// </summary>
        public string ConnectionString
        {
            get { return _portName; }
        }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if a dedicated receive loop should use used to deliver messages instead of the data received events
        /// </summary>
        public Boolean UseReadLoop { get; set; }
        /// <summary>
        /// Gets or sets a flag indicating if a dedicated thread should be used for the receive loop
        /// </summary>
        public Boolean UseReadLoopDedicatedThread { get; set; }
        /// <summary>
        /// Gets the size of the internal read buffer used for messages
        /// </summary>
        public int ReadLoopBufferSize { get; set; }
        /// <summary>
        /// Open this instance for communication.
        /// </summary>
        public bool Open()
        {
            // The lock keeps Open and Dispose apart.
            lock (_lock)
            {
                if (IsOpen)
                    return true;

                try
                {
                    if (string.IsNullOrEmpty(_portName))
                        return false;

                    // Use a locally defined port, rather than one passed in from the client.
                    if (_comPort == null)
                    {
                        _comPort = new SerialPort();
                        _comPort.DtrEnable = true;
                        _comPort.PortName = _portName;
                        _comPort.Handshake = Handshake.None;
                        _comPort.StopBits = StopBits.One;
                        _comPort.DataBits = 8;
                        _comPort.Parity = Parity.None;
                        _comPort.ReadBufferSize = 16 * 1024;
                        _comPort.Encoding = System.Text.Encoding.UTF8;
                        // Reads wait with no time limit.
                        _comPort.ReadTimeout = SerialPort.InfiniteTimeout;
                    }

                    // Exactly one delivery path is wired: the DataReceived event, or the wrapper's
                    // read loop. Dispose reads UseReadLoop to decide which one to unhook, so the
                    // flag must not change while the stream is open.
                    if (!UseReadLoop)
                    {
                        _comPort.DataReceived += comPort_DataReceived;
                    }


                    _comPort.Open();

                    // Bytes already waiting in the driver are dropped, so listeners only see data
                    // that arrives after Open.
                    _comPort.DiscardInBuffer();
                    _comPort.DiscardOutBuffer();

                    if (UseReadLoop)
                    {
                        _streamWrapper = new SystemIOStreamWrapper(_comPort.BaseStream, ConnectionString);
                        _streamWrapper.UseByteArrayPool = _useByteArrayPool;
                        // The buffer sizes and the dedicated-thread option are applied only when a
                        // positive size is given; otherwise the wrapper keeps its defaults,
                        // including its default threading.
                        if(ReadLoopBufferSize > 0)
                        {
                            _streamWrapper.SendBufferSize = ReadLoopBufferSize;
                            _streamWrapper.ReceiveBufferSize = ReadLoopBufferSize;
                            _streamWrapper.UseDedicatedReadThread = UseReadLoopDedicatedThread;
                        }
                        _streamWrapper.MessageReceived += streamWrapper_MessageReceived;
                        
                        _streamWrapper.Open();
                    }
                    
                    _isOpen = true;
                    return true;
                }
                catch (Exception err)
                {
                    // Any failure, including a bad port name or a port already in use, is logged
                    // and reported as false instead of thrown.
                    _isOpen = false;
                    // A failed open leaves no DataReceived handler behind.
                    _comPort.DataReceived -= comPort_DataReceived;

                    Logger.Warn(string.Format(
                            "Error opening SerialPort for port name {0}", _portName), err);
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if this instance is open.
        /// </summary>
        public bool IsOpen
        {
            // Also reports false when the port was closed underneath this instance, for example by
            // a device being unplugged.
            get { return _isOpen && _comPort != null && _comPort.IsOpen; }
        }

        /// <summary>
        /// Gets a value indicating if this instance is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Occurs when this instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        #region Events

        private void comPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                // Broadcast the newly read data in the buffer.
                if (_comPort.IsOpen && MessageReceived != null)
                {
                    // Reads only what is buffered at this moment, so one device message may arrive
                    // split over several events.
                    var count = _comPort.BytesToRead;
                    // Read may return fewer than count bytes; listeners get only the bytes read.
                    var buffer = _useByteArrayPool ? ByteArrayPool.Next(count) : new byte[count];
                    int read = _comPort.Read(buffer, 0, count);
                    if (read < count) { Array.Resize(ref buffer, read); }
                    if (MessageReceived != null)
                    {
                        foreach (EventHandler<byte[]> handler in MessageReceived.GetInvocationList())
                        {
                            handler.Invoke(this, buffer);
                        }
                    }
                }
            }
            catch { }
        }

        private void streamWrapper_MessageReceived(object sender, byte[] e)
        {
            // Broadcast the newly read data in the buffer.
            if (MessageReceived != null)
            {
                MessageReceived(this, e);
            }
        }

        #endregion Events

        #endregion



        #region SerialPort disposal hack

        /// <summary>
        /// Set this to true to use a work around for .NET SerialPort disposal bugs.
        /// </summary>
        /// <remarks>
        /// There is a significant risk that the SerialPort instance will no longer release the underlying
        /// native Comm port, so a process restart may be needed. But the .NET application itself should 
        /// not crash as long as some other measures are taken when running this hack. The hack is not 
        /// terribly safe, so use it with caution. Here is an example "hack script":
        /// 
        /// - Create a new .NET console application and make it managed code only.
        /// - Paste this sample into the Program.cs file and replace "com7" with a virtual serial port.
        /// - Open the Main thread exception settings dialog (Debug> Exceptions...).
        /// - Under "When the exception is thrown in managed code", select "End like."
        /// - Run the sample with unhandled exception catching enabled (Control-alt-E to see sample issues).
        /// 
        /// using System;
        /// using System.Collections.Generic;
        /// using System.Text;
        /// using System.IO.Ports;
        ///
        /// namespace SerialDisposeBug
        /// {
        ///     class Program
        ///     {
        ///         static void Main(string[] args)
        ///         {
        ///             // Find or create "com7" virtual port before running sample. Make sure some device
        ///             // is opening and closin the port continiously.
        ///             using (var ser = new SerialPort("COM7"))
        ///             {
        ///                 ser.Open();
        ///             }
        ///             // On a dual core machine the above SerialPort.Close() typically throws:
        ///             //   The thread '<No Name>' (0x714) has exited with code 1090650060 (0x40301ccc). 
        ///             // CLR issue:
        ///             // http://connect.microsoft.com/VisualStudio/feedback/details/101109/managed-thread-exited-with-no-error-code
        ///         }
        ///     }
        /// }
        ///
        /// </remarks>
        static public bool UseSafeDispose { get; set; }

        public void Dispose()
        {
            // If IsDisposed is true, the method returns before raising Disposed, so the event is
            // raised only once.
            lock (_lock)
            {
                // If already disposed - just skip.
                if (IsDisposed)
                    return;

                try
                {
                    if (_comPort != null && _comPort.IsOpen)
                    {
                        // The close runs on a pool thread with a 2-second wait, so a hanging
                        // SerialPort.Close cannot block Dispose for longer than that.
                        var closeFinished = new ManualResetEvent(false);
                        ThreadPool.QueueUserWorkItem((o) => 
                        { 
                            try
                            {
                                SafeDisconnect(_comPort);
                                 _comPort.Close();
                            }                        
                            catch { } 
                            closeFinished.Set (); 
                        });
                        closeFinished.WaitOne(2000);
                    }

                    // Unhooks whichever delivery path Open wired, based on the same UseReadLoop
                    // flag.
                    if (!UseReadLoop)
                    {
                        _comPort.DataReceived -= comPort_DataReceived;
                    }
                    else
                    {
                        if (_streamWrapper != null)
                        {
                            _streamWrapper.MessageReceived -= streamWrapper_MessageReceived;
                            _streamWrapper.Detach(true);
                        }
                    }

                    _isOpen = false;
                }
                catch {}
                IsDisposed = true;
            }

            // Raised outside the lock so that handlers calling back into this instance cannot
            // deadlock.
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }
        private static void SafeDisconnect(SerialPort port)
        {
            // Does nothing unless the static UseSafeDispose option is on, which affects every
            // instance.
            if (!UseSafeDispose)
                return;

            Logger.Debug("{0}: SafeDisconnect", port.PortName);

            Stream internalSerialStream = port.BaseStream;
            // Finalizers are suppressed so the framework does not try a second close of the port
            // or its stream later, on the finalizer thread.
            GC.SuppressFinalize(port);
            GC.SuppressFinalize(internalSerialStream);

            // The internal event thread must be ended before the stream is closed, because closing
            // releases the handle that thread waits on.
            ShutdownEventLoopHandler(internalSerialStream);

            // Shut down the internal .NET serial port stream (which would have terminated when
            // the event loop stream terminates).
            try
            {
                Logger.Trace("Disposing internal serial stream");
                internalSerialStream.Close();
            }
            catch (Exception err)
            {
                Logger.Trace("Exception in serial stream shutdown of port {0}: {1}", 
                                                port.PortName,
                                                (err.Message ?? "").TrimEnd('\n', '\r'));
            }

            // Now that the really bad .NET code is out of the way, we can do some final cleanup
            // in a 'standard' way.
            try
            {
                Logger.Trace("Disposing serial port");
                port.Close();
            }
            catch (Exception err)
            {
                Logger.Debug("Exception in port {0} shutdown: {1}",
                                                port.PortName,
                                                (err.Message ?? "").TrimEnd('\n', '\r'));
            }
        }

        private static void ShutdownEventLoopHandler(Stream internalSerialStream)
        {
            // This kicks the stupid SerialPort class in the butt so it actually kills its EventLoopRunner thread
            // before attempting to dispose(and crash).
            try
            {
                Logger.Trace("Working around .NET SerialPort class Dispose bug");

                // Reaches private framework fields by name. If a runtime lacks them, the lookup
                // gives null and only a warning is logged.
                var eventRunnerField = internalSerialStream.GetType().GetField("eventRunner", BindingFlags.Instance | BindingFlags.NonPublic);
                if (eventRunnerField == null)
                {
                    Logger.Warn("Unable to find EventLoopRunner field. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file.");
                }
                else
                {
                    // Poke the stupid thread object and ask it to terminate because the handle it is using
                    // is about to get released...
                    object eventRunner = eventRunnerField.GetValue(internalSerialStream);
                    var eventRunnerType = eventRunner.GetType();

                    // In theory, these could change since Reflector tells me they are "implementation" fields.
                    var endEventLoopField = eventRunnerType.GetField("endEventLoop", BindingFlags.Instance | BindingFlags.NonPublic);
                    var eventLoopEndedSignalField = eventRunnerType.GetField("eventLoopEndedSignal", BindingFlags.Instance | BindingFlags.NonPublic);
                    var waitCommEventWaitHandleField = eventRunnerType.GetField("waitCommEventWaitHandle", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (endEventLoopField == null || eventLoopEndedSignalField == null ||
                        waitCommEventWaitHandleField == null)
                    {
                        Logger.Warn("Unable to find the EventLoopRunner internal wait handle or loop signal fields. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file.");
                    }
                    else
                    {
                        // From Code Reflector (http://www.red-gate.com/products/reflector/) we see the EventLoopRunner 
                        // thread will exit (peacefully) if '_endEventLoop == true'. Then it sets the 
                        // '_eventLoopEndedSignal' event. But the thread will be sitting in a 
                        // WaitHandle.WaitAny waiting for a Comm event, the recycle event, or the 
                        // '_waitCommEventWaitHandle' event. Setting the _eventLoopEndedSignal to true will break the 
                        // infinite wait for an event. Unfortunately the internal SerialPort.Dispose method will 
                        // immediate release the Comm handle. To avoid corrupting the unmanaged runtime state,
                        // make sure that the event loop has definitely exited before continuing the Dispose
                        // cleanup operation.
                        Logger.Trace("Waiting for the SerialPort internal EventLoopRunner thread to finish...");
                        WaitHandle _eventLoopEndedSignal = (WaitHandle)eventLoopEndedSignalField.GetValue(eventRunner);
                        ManualResetEvent _waitCommEventWaitHandle = (ManualResetEvent)waitCommEventWaitHandleField.GetValue(eventRunner);
                        // Asks the loop to end, then keeps waking its wait handle every 2 seconds
                        // until it signals that it has exited. This wait has no upper bound.
                        endEventLoopField.SetValue(eventRunner, true);
                        do
                        {
                            // Just to be safe...
                            _waitCommEventWaitHandle.Set();
                        }
                        while (_eventLoopEndedSignal.WaitOne(2000) == false);
                        Logger.Trace("Wait completed. Now it is safe to continue disposal.");
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Warn("SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file: {0}", err);
            }
        }
        #endregion
    }
}
