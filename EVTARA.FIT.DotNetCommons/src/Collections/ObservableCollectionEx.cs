/*
 * Extends ObservableCollection<T> with Reset, which swaps in a whole new set of items and raises a
 * single Reset notification instead of one event per added or removed item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items)
            : base(items)
        { }

        public ObservableCollectionEx(List<T> items)
            : base(items)
        { }

        public void Reset(IEnumerable<T> newItems)
        {
            // Refuses to change the collection while a CollectionChanged handler is in progress,
            // as the base class does for its own edits.
            CheckReentrancy();
            // Items.Clear rather than ClearItems, which would raise a Reset of its own.
            Items.Clear();
            var items = Items;
            // A null newItems leaves the collection empty, and the Count, indexer and Reset
            // notifications are still raised.
            if (newItems != null && items != null)
            {
                foreach (T item in newItems)
                    items.Add(item);
            }
            // These property names match the ones ObservableCollection raises, so bindings on
            // Count and on the indexer refresh.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
