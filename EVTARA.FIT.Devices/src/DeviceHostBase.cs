using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Reflection;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// This is the abstract base class for any user class that requires access to a message-based device.
	/// </summary>
	/// <remarks>
	/// This class serves two purposes. First, it exposes means to allow the implementing class to
	/// register "response handler" for any device messages. Typically the implementers provide 
	/// various functions to send a device-specific message and early on register the "response handler"
	/// to take care of the incoming response message.
	/// Second, this class is the source of PropertyChanged notification for the implementers.
	/// 
	/// The member variables of the implementing class which implement <see cref="IInputMessageHandler"/>
	/// interface will be automatically registered as a response handler. For any member variables
	/// which are supposed to provide property change notification either need to be registered
	/// explicitly via <see cref="RegisterProperty"/> method or just let your implementation
	/// of this class to call <see cref="RegisterAllMembers"/> method to automatically register.
	/// 
	/// Once the member variables are registered as described above, the implementaion of this
	/// class handles everything else to let the implementer access the device.
	/// </remarks>
	[Obsolete]
	public abstract class DeviceHostBase : INotifyPropertyChanged
	{
		#region Data Members

		protected IDeviceInterface _deviceInterface;

		/// <summary>
		/// One handler per message type. A later registration for the same type replaces the
		/// earlier one.
		/// </summary>
		protected Dictionary<object, IInputMessageHandler> _intputMsgHandlers;

		/// <summary>
		/// Set on disconnect. Nothing in this class resets it, so after the first disconnect, waits
		/// that include it end at once.
		/// </summary>
		protected ManualResetEvent _abortAllWaitingHandle;

		#endregion // Data Members

		#region Construction

		protected DeviceHostBase(IDeviceInterface deviceInterface)
		{
			_deviceInterface = deviceInterface;
			_intputMsgHandlers = new Dictionary<object, IInputMessageHandler>();
			_deviceInterface.InterfaceMessageReceived += deviceInterface_InterfaceMessageReceived;

			_abortAllWaitingHandle = new ManualResetEvent(false);
			_deviceInterface.Disconnected += deviceInterface_Disconnected;
		}

		/// <summary>
		/// Unsubscribes so the interface stops delivering messages to this host and no longer holds
		/// a reference to it. The interface itself is not disposed.
		/// </summary>
		protected void DetatchDeviceInterface()
		{
			if (_deviceInterface != null)
			{
				_deviceInterface.InterfaceMessageReceived -= deviceInterface_InterfaceMessageReceived;
				_deviceInterface.Disconnected -= deviceInterface_Disconnected;
				_deviceInterface = null;
			}
		}

		#endregion // Construction

		#region Event handlers

		private void deviceInterface_Disconnected(object sender, EventArgs e)
		{
			// Abort waiting response messages from the device.
			_abortAllWaitingHandle.Set();
		}

		private void deviceInterface_InterfaceMessageReceived(object sender, InterfaceMessageEventArgs e)
		{
			// Dispatch the event.
			OnInputMessage(e.Message);
		}

		#endregion // Event handlers

		#region Registration

		protected void RegisterInputHandler(IInputMessageHandler h)
		{
			_intputMsgHandlers[h.MessageType] = h;
		}

		/// <summary>
		/// Messages whose type has no registered handler are dropped.
		/// </summary>
		protected virtual void OnInputMessage(InterfaceMessage msg)
		{
			if (_intputMsgHandlers.ContainsKey(msg.MessageType))
			{
				_intputMsgHandlers[msg.MessageType].OnInputMessage(msg);
			}
		}

		protected void RegisterProperty(INotifyPropertyChanged property)
		{
			property.PropertyChanged += property_PropertyChanged;
		}

		/// <summary>
		/// Forwards the member's own args with this host as sender. The property name is the
		/// member's, not the name of the host field.
		/// </summary>
		protected void property_PropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, args);
			}
		}

		/// <summary>
		/// A member can be both a handler and a property source. A null member registers nothing.
		/// </summary>
		protected void RegisterMember(object member)
		{
			// Any response handler registration
			if (member is IInputMessageHandler)
			{
				RegisterInputHandler(member as IInputMessageHandler);
			}

			// Any property change listener registration
			if (member is INotifyPropertyChanged)
			{
				RegisterProperty(member as INotifyPropertyChanged);
			}
		}

		/// <summary>
		/// Iterate through all member variables in the request type and register
		/// the input message handlers and property change sources found.
		/// </summary>
		protected void RegisterAllMembers(Type currentType)
		{
			// DeclaredOnly limits this to fields declared on currentType, so call it once for each
			// level of the hierarchy. Public fields are skipped. Fields must already be assigned.
			// Calling it twice subscribes property sources twice.
			foreach (FieldInfo fieldInfo in
				currentType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic))
			{
				object fieldObj = fieldInfo.GetValue(this);

				RegisterMember(fieldObj);
			}
		}

		#endregion // Registration

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
