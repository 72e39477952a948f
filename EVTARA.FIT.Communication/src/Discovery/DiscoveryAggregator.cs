/*
 * Merges several discovery sources into one. Items from every added source are reported through
 * this aggregator's own ItemArrived and ItemRemoved events, with the aggregator as sender. Adding
 * a source replays its current items as arrivals before subscribing to it. Removing one replays
 * its items as removals before unsubscribing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication.Discovery
{
    public class DiscoveryAggregator<T> : IDiscovery<T>
    {
        IList<IDiscovery<T>> _discoveries = new List<IDiscovery<T>>();

        public DiscoveryAggregator() { }
        public DiscoveryAggregator(IDiscovery<T> disco1) { AddDiscovery(disco1); }
        public DiscoveryAggregator(IDiscovery<T> disco1, IDiscovery<T> disco2) { AddDiscovery(disco1); AddDiscovery(disco2); }
        public DiscoveryAggregator(params IDiscovery<T>[] discos) { foreach (var disco in discos) { AddDiscovery(disco); } }

        public void AddDiscovery(IDiscovery<T> disco)
        {
            // Adding the aggregator to itself would make its own events feed back into themselves
            // and make GetAvailableItems recurse without end.
            if (this == disco) { return; }
            
            // A source already in the list is ignored, so its items are not announced twice.
            if (!_discoveries.Contains(disco))
            {
                _discoveries.Add(disco);
                foreach (var item in disco.GetAvailableItems()) { OnItemArrived(item); }
                disco.ItemArrived += innerDisco_ItemArrived;
                disco.ItemRemoved += innerDisco_ItemRemoved;
            }
        }

        public void RemoveDiscovery(IDiscovery<T> disco)
        {
            if (this == disco) { return; }
            if (_discoveries.Remove(disco))
            {
                foreach (var item in disco.GetAvailableItems()) { OnItemRemoved(item); }
                disco.ItemArrived -= innerDisco_ItemArrived;
                disco.ItemRemoved -= innerDisco_ItemRemoved;
            }
        }

        private void innerDisco_ItemArrived(object sender, T item)
        {
            OnItemArrived(item);
        }

        private void innerDisco_ItemRemoved(object sender, T item)
        {
            OnItemRemoved(item);
        }

        private void OnItemArrived(T item)
        {
            if (ItemArrived != null) { ItemArrived(this, item); }
        }

        private void OnItemRemoved(T item)
        {
            if (ItemRemoved != null) { ItemRemoved(this, item); }
        }

        public IEnumerable<T> GetAvailableItems()
        {
            // This is a deferred concatenation of each source's items in insertion order. An item
            // reported by two sources appears twice.
            return _discoveries.SelectMany(d => d.GetAvailableItems());
        }

        public event System.EventHandler<T> ItemArrived;
        public event System.EventHandler<T> ItemRemoved;
    }
}
