/*
 * Fans each interface or device message out to a list of child processors and merges the
 * children's output events into its own. ProcessMessage calls every child in the order it was
 * added. Each child's InterfaceMessageReady and DeviceMessageReady are re-raised here with the
 * child as sender. AddChild and RemoveChild keep the list and the event subscriptions in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public class CompositeMessageProcessor : IMessageProcessor
    {
        private IList<IMessageProcessor> _children;

        public CompositeMessageProcessor()
        {
            _children = new List<IMessageProcessor>();

            // Children is a read-only view over the live list, so later adds and removes show
            // through it.
            Children = new ReadOnlyCollection<IMessageProcessor>(_children);
        }

        /// <summary>
        /// There is no duplicate check: a child added twice is called twice per message and has its
        /// events forwarded twice.
        /// </summary>
        public void AddChild(IMessageProcessor child)
        {
            _children.Add(child);

            child.InterfaceMessageReady += child_InterfaceMessageReady;
            child.DeviceMessageReady += child_DeviceMessageReady;
        }

        public void RemoveChild(IMessageProcessor child)
        {
            // Removes only the first occurrence and one pair of subscriptions; a child not in the
            // list is ignored.
            int index = _children.IndexOf(child);
            if (index >= 0)
            {
                _children.RemoveAt(index);

                child.InterfaceMessageReady -= child_InterfaceMessageReady;
                child.DeviceMessageReady -= child_DeviceMessageReady;
            }
        }

        /// <summary>
        /// Copies child messages to event listeners.
        /// </summary>
        private void child_InterfaceMessageReady(object sender, InterfaceMessageEventArgs e)
        {
            if (InterfaceMessageReady != null)
            {
                // The child, not the composite, is passed on as sender.
                InterfaceMessageReady(sender, e);
            }
        }

        /// <summary>
        /// Copies child messages to event listeners.
        /// </summary>
        private void child_DeviceMessageReady(object sender, DeviceMessageEventArgs e)
        {
            if (DeviceMessageReady != null)
            {
                DeviceMessageReady(sender, e);
            }
        }

        #region IMessageProcessor Members

        public ReadOnlyCollection<IMessageProcessor> Children { get; private set; }

        #endregion

        #region IMessageProcessor Members

    public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;

    public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

    #endregion

        #region IInterfaceMessageProcessor Members

        public void ProcessMessage(InterfaceMessage interfaceMsg)
        {
            // Children run in list order; an exception from one stops the rest.
            foreach (var child in _children)
            {
                child.ProcessMessage(interfaceMsg);
            }
        }

        #endregion

        #region IDeviceMessageProcessor Members

        public void ProcessMessage(DeviceMessage deviceMsg)
        {
            foreach (var child in _children)
            {
                child.ProcessMessage(deviceMsg);
            }
        }

        #endregion
    }
}
