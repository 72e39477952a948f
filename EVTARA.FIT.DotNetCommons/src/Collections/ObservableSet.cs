using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A set that fires off events when the contents of the set change
    /// </summary>
    public class ObservableSet<T> : Set<T>
    {
        /// <summary>
        /// Is hit when an item is added
        /// </summary>
        public event EventHandler<SetChangedEventArgs<T>> ItemAdded;
        /// <summary>
        /// Is hit when an item is removed
        /// </summary>
        public event EventHandler<SetChangedEventArgs<T>> ItemRemoved;

        /// <summary>
        /// Injected code to raise ItemAdded.
        /// </summary>
        public override bool Add(T item)
        {
            // ItemAdded is raised even when the item was already present; check the returned value
            // to tell if the set changed.
            bool retValue = base.Add(item);
            if(ItemAdded != null) ItemAdded(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemAdded));

            return retValue;
        }

        /// <summary>
        /// Injected code to raise ItemRemoved.
        /// </summary>
        public override bool Remove(T item)
        {
            // ItemRemoved is raised even when the item was not in the set.
            bool retValue = base.Remove(item);
            if(ItemRemoved != null) ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));

            return retValue;
        }

        /// <summary>
        /// Injected code to raise ItemRemoved for clearing the set
        /// </summary>
        public override void Clear()
        {
            // need to copy out the keys since the collection would be cleared when we enumerate for raising
            // the events
            List<T> oldItems = _dict.Keys.ToList();
            // Cleared before the events run, so handlers see an empty set. Nothing is raised for a
            // set that was already empty.
            base.Clear();
            if(ItemRemoved != null)
            {
                foreach(T item in oldItems)
                {
                    ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));
                }
            }
        }
    }

    /// <summary>
    /// The types of operation that caused the ObservableSet to change.
    /// </summary>
    public enum SetChangeType
    {
        /// <summary>
        /// The element was added
        /// </summary>
        ItemAdded,
        /// <summary>
        /// The element was removed
        /// </summary>
        ItemRemoved,
    }

    /// <summary>
    /// A class that describes the change that was made to the ObservableSet.
    /// </summary>
    public class SetChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Constructs the SetChangedEventArgs class
        /// </summary>
        /// <param name="item">The affected item</param>
        /// <param name="changeType">The change that occurred to the collection</param>
        public SetChangedEventArgs(T item, SetChangeType changeType)
        {
            Item = item;
            SetChangeType = changeType;
        }

        /// <summary>
        /// Gets the affected item for the change in the collection
        /// </summary>
        public T Item { get; private set; }

        /// <summary>
        /// Gets the way in which the collection was changed
        /// </summary>
        public SetChangeType SetChangeType { get; private set; }
    }
}
