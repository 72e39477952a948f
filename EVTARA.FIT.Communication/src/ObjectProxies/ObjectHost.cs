/*
 * Base for objects that mirror a remote interface. Incoming interface messages are routed by
 * header to registered handler members, and property-change events from members are re-raised with
 * the host as sender. One InterfaceMessageSynchronizer, built over the same interface, serves
 * outgoing requests. Derived classes register their member proxies through RegisterMember or
 * RegisterAllMembers, and Detach tears the wiring down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    public abstract class ObjectHost : INotifyPropertyChanged, IDetachable
    {
        private IObjectInterface _objectInterface;
        private InterfaceMessageSynchronizer _synchronizer;
        private IDictionary<string, IList<IReceivedMessageHandler>> _msgHandlers;

        public ObjectHost(IObjectInterface objectInterface)
        {
            _objectInterface = objectInterface;
            _objectInterface.MessageReceived += objectInterface_MessageReceived;
            _synchronizer = new InterfaceMessageSynchronizer(_objectInterface);
            _msgHandlers = new Dictionary<string, IList<IReceivedMessageHandler>>();
        }

        private void objectInterface_MessageReceived(object sender, InterfaceMessage msg)
        {
            OnInterfaceMsgRecevied(msg);
        }

        protected virtual void OnInterfaceMsgRecevied(InterfaceMessage msg)
        {
            // Headers with no registered handler are dropped silently. Otherwise each handler for
            // the header runs in registration order on the thread that raised MessageReceived.
            if (_msgHandlers.ContainsKey(msg.Header))
            {
                foreach (IReceivedMessageHandler handler in _msgHandlers[msg.Header])
                {
                    handler.OnMessageReceived(msg);
                }
            }
        }

        protected void RegisterReceivedMsgHandler(IReceivedMessageHandler handler)
        {
            IList<IReceivedMessageHandler> handlerList;
            if (_msgHandlers.ContainsKey(handler.MessageHeader))
            {
                handlerList = _msgHandlers[handler.MessageHeader];
            }
            else
            {
                handlerList = new List<IReceivedMessageHandler>();
                _msgHandlers.Add(handler.MessageHeader, handlerList);
            }
            // Registering the same handler twice adds it twice, so it is called twice per message.
            handlerList.Add(handler);
        }

        protected void RegisterProperty(INotifyPropertyChanged property)
        {
            property.PropertyChanged += property_PropertyChanged;
        }

        protected void property_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                // The member's own args are forwarded unchanged, so subscribers see the member's
                // property name with the host as sender.
                PropertyChanged(this, args);
            }
        }

        protected void RegisterMember(object member)
        {
            // Both checks run, so a member that is both a handler and a change notifier is wired
            // both ways. A null field matches neither check and is skipped.
            if (member is IReceivedMessageHandler)
            {
                RegisterReceivedMsgHandler((IReceivedMessageHandler)member);
            }
            if (member is INotifyPropertyChanged)
            {
                RegisterProperty((INotifyPropertyChanged)member);
            }
        }

        protected void RegisterAllMembers(Type currentType)
        {
            // Only non-public instance fields declared on exactly currentType are read, so
            // inherited fields need a call with their own declaring type. Fields that are still
            // null at call time are not registered.
            var allFields = currentType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var field in allFields)
            {
                object member = field.GetValue(this);
                RegisterMember(member);
            }
        }

        protected IObjectInterface ObjectInterface { get { return _objectInterface; } }
        protected InterfaceMessageSynchronizer Synchronizer { get { return _synchronizer; } }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void Detach(bool recursive = true)
        {
            // A null interface means the host is already detached, so later calls do nothing.
            if (_objectInterface != null)
            {
                _objectInterface.MessageReceived -= objectInterface_MessageReceived;

                if (recursive && _objectInterface is IDetachable)
                {
                    ((IDetachable)_objectInterface).Detach();
                }
                _objectInterface = null;

                // The synchronizer is detached with the same recursive flag and then dropped, so
                // Synchronizer returns null afterwards.
                _synchronizer.Detach(recursive);
                _synchronizer = null;
            }
        }

    }
}
