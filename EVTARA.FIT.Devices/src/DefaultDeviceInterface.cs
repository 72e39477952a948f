using System;
using System.Text;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Links a device stream to listeners. Raw data goes through an input queue, then either a
	/// converter or a message processor turns it into interface messages. The constructor used
	/// decides which one is set, and the other stays null.
	/// </summary>
	[Obsolete]
	public class DefaultDeviceInterface : IDeviceInterface
	{
		#region Data members

		protected IDeviceIOStream _ioStream;
		protected IInputStreamAdapter _inAdapter;
		protected InputStreamQueue _inputThreadFunnel;
		
		protected OutputMessageQueue _outMsgQueue;
		
		protected IMessageConverter _msgConverter;
		protected IMessageProcessor _msgProcessor;

		protected string _modelInfo;

		protected readonly object _lock;
		protected bool _isReconnecting;

		protected object _discoverer;

		#endregion // Data members

		#region Public events

		public event EventHandler Disconnected;

		public event EventHandler Reconnected;

		/// <summary>
		/// Subscriptions are attached to the input queue itself. With only the protected
		/// constructor, the queue is null until a subclass creates it.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> InputProcException
		{
			add
			{
				_inputThreadFunnel.MessageProcException += value;
			}
			remove
			{
				_inputThreadFunnel.MessageProcException -= value;
			}
		}

		public event EventHandler<ExceptionEventArgs> OutputProcException
		{
			add
			{
				_outMsgQueue.MessageProcException += value;
			}
			remove
			{
				_outMsgQueue.MessageProcException -= value;
			}
		}

		#endregion // Public events

		#region Construction

		/// <summary>
		/// Creates only the lock. Subclasses that use this must set the stream, the queues and the
		/// converter or processor themselves.
		/// </summary>
		protected DefaultDeviceInterface()
		{
			_lock = new object();
		}

		public DefaultDeviceInterface(
				IDeviceIOStream ioStream,
				IInputStreamAdapter inAdapter,
				IMessageConverter msgConverter
				)
			: this(ioStream, inAdapter, null, msgConverter)
		{
		}

		public DefaultDeviceInterface(
				IDeviceIOStream ioStream,
				IInputStreamAdapter inAdapter,
				IOutputStreamAdapter outAdapter,
				IMessageConverter msgConverter
				)
			: this()
		{
			_ioStream = ioStream;
			_inAdapter = inAdapter;
			_outMsgQueue = new OutputMessageQueue(_ioStream, outAdapter);
			_inputThreadFunnel = new InputStreamQueue(ioStream, inAdapter);
			// The queue forwards this subscription to the input adapter's event, so device
			// messages come from the adapter.
			_inputThreadFunnel.DeviceMessageReceived += inAdapter_DeviceMessageReceived;
			_msgConverter = msgConverter;
		}

		public DefaultDeviceInterface(
				IDeviceIOStream ioStream,
				IInputStreamAdapter inAdapter,
				IMessageProcessor msgProcessor
				)
			: this(ioStream, inAdapter, null, msgProcessor)
		{
		}

		public DefaultDeviceInterface(
				IDeviceIOStream ioStream,
				IInputStreamAdapter inAdapter,
				IOutputStreamAdapter outAdapter,
				IMessageProcessor msgProcessor
				)
			: this()
		{
			_ioStream = ioStream;
			_inAdapter = inAdapter;
			_outMsgQueue = new OutputMessageQueue(_ioStream, outAdapter);
			_inputThreadFunnel = new InputStreamQueue(ioStream, inAdapter);
			_inputThreadFunnel.DeviceMessageReceived += inAdapter_DeviceMessageReceived;

			_msgProcessor = msgProcessor;
			// The processor raises one event for device messages to send and one for interface
			// messages to pass to listeners.
			_msgProcessor.DeviceMessageReady += msgProcessor_DeviceMessageReady;
			_msgProcessor.InterfaceMessageReady += msgProcessor_InterfaceMessageReady;
		}

		#endregion // Construction

		#region Message handlers

		protected virtual void msgProcessor_InterfaceMessageReady(object sender, InterfaceMessageEventArgs e)
		{
			// Pass on the outgoing interface message to IDeviceInterface event listeners.
			if (InterfaceMessageReceived != null)
			{
				InterfaceMessageReceived(this, new InterfaceMessageEventArgs(e.Message));
			}
		}
		
		protected virtual void msgProcessor_DeviceMessageReady(object sender, DeviceMessageEventArgs e)
		{
			// Send the outgoing device message after it has been processed.
			_outMsgQueue.SendDeviceMessage(e.Message);
		}

		/// <summary>
		/// The converter wins over the processor. Conversion is skipped when nobody listens. The
		/// converted message is disposed after the handlers return, so listeners must not keep it
		/// or its Data.
		/// </summary>
		protected virtual void inAdapter_DeviceMessageReceived(object sender, DeviceMessageEventArgs e)
		{
			if (_msgConverter != null)
			{
				// The converter combined with the class
				// InterfaceMessageExchangeHelper provides a simple but universal
				// mechanism to send messages in a round trip style.

				if (InterfaceMessageReceived != null)
				{
					using (var newMsg = _msgConverter.Convert(e.Message))
					{
						if (newMsg != null)
						{
							InterfaceMessageReceived(this, new InterfaceMessageEventArgs(newMsg));
						}
					}
				}
			}
			else if (_msgProcessor != null)
			{
				// The message processor is a powerful mechanism with the problem that
				// the device's functions are scattered around a few classes.
				_msgProcessor.ProcessMessage(e.Message);
			}
		}

		/// <summary>
		/// Lets subclasses raise the event. A null message is dropped.
		/// </summary>
		protected void SendInterfaceMessageReceived(InterfaceMessage msg)
		{
			if ((InterfaceMessageReceived != null) && msg != null)
			{
				InterfaceMessageReceived(this, new InterfaceMessageEventArgs(msg));
			}
		}

		#endregion // Message handlers

		#region IDeviceInterface Members

		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;

		/// <summary>
		/// Returns false while reconnecting, when the stream is closed, or when the converter
		/// yields no device message. With a processor, or with neither set, it returns true
		/// whatever happens.
		/// </summary>
		public virtual bool SendInterfaceMessage(InterfaceMessage msg)
		{
			if (_isReconnecting)
			{
				return false;
			}

			if (!IsConnected)
			{
				return false;
			}

			if (_msgConverter != null)
			{
				// See the comment for the event handler
				// inAdapter_DeviceMessageReceived for more explanation.
				var devMsg = _msgConverter.Convert(msg);
				if (devMsg == null)
				{
					return false;
				}
				_outMsgQueue.SendDeviceMessage(devMsg);
			}
			else if (_msgProcessor != null)
			{
				// The message processor finds and invokes the sending function of
				// this device.
				_msgProcessor.ProcessMessage(msg);
			}

			return true;
		}

		public virtual void Connect()
		{
			_ioStream.Open();
		}

		/// <summary>
		/// DeviceHostBase uses Disconnected to release threads still waiting for a response.
		/// </summary>
		public virtual void Disconnect()
		{
			_ioStream.Close();

			if (Disconnected != null)
			{
				Disconnected(this, EventArgs.Empty);
			}
		}

		public virtual bool IsConnected
		{
			get
			{
				return _ioStream.IsOpen;
			}
		}

		public virtual bool IsDisposed
		{
			get
			{
				return _ioStream.IsDisposed;
			}
		}

		public virtual object ConnectionPathID
		{
			get
			{
				return _ioStream.ConnectionPathID;
			}
		}

		/// <summary>
		/// The old stream may already be broken, so errors while closing and disposing it are
		/// ignored. Both queues are rebound before the new stream opens. Sends during the swap see
		/// _isReconnecting and return false. If Open throws, the exception reaches the caller and a
		/// later Connect can open the new stream. Reconnected is raised outside the lock.
		/// </summary>
		public void Reconnect(IDeviceIOStream ioStream)
		{
			// Kept so OnReconnected can tell subclasses which stream was replaced.
			IDeviceIOStream disconnectedStream = _ioStream;

			lock (_lock)
			{
				_isReconnecting = true;

				try
				{
					if (_ioStream.IsOpen)
					{
						_ioStream.Close();
					}
					_ioStream.Dispose();
				}
				catch
				{
				}

				_ioStream = ioStream;
				_outMsgQueue.Reconnect(_ioStream);
				_inputThreadFunnel.Reconnect(_ioStream);

				try
				{
					_ioStream.Open();
				}
				finally
				{
					_isReconnecting = false;
				}
			}

			OnReconnected(disconnectedStream, _ioStream);
		}

		public virtual void Dispose()
		{
			if (_inputThreadFunnel != null)
			{
				_inputThreadFunnel.DeviceMessageReceived -= inAdapter_DeviceMessageReceived;
				_inputThreadFunnel.Dispose();
			}

			if (_outMsgQueue != null)
			{
				_outMsgQueue.Dispose();
			}
			
			if (_ioStream != null)
			{
				_ioStream.Dispose();
			}

			if (Disconnected != null)
			{
				Disconnected(this, EventArgs.Empty);
			}
		}

		public virtual string ModelInfo
		{
			get
			{
				return _modelInfo;
			}
		}

		public virtual object Discoverer
		{
			get
			{
				return _discoverer;
			}
		}

		/// <summary>
		/// Receives both streams. By this point the disconnected one has already been disposed.
		/// </summary>
		protected virtual void OnReconnected(IDeviceIOStream disconnectedStream, IDeviceIOStream connectedStream)
		{
			if (Reconnected != null)
			{
				Reconnected(this, EventArgs.Empty);
			}
		}

		#endregion // IDeviceInterface Members
	}
	
}
