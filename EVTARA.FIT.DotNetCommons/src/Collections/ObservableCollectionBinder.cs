using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// This class serves as a bridge between two ObservableCollection instances. It converts 
    /// items of type T in the source to items of type V in the target. The target's collection is changed to 
    /// reflect changes in the source collection. Likewise, when the target is changed, the source is changed
    /// accordingly.
    /// </summary>
    public class ObservableCollectionBinder<T, V>
    {
        /// <summary>
        /// The target always mirrors the source index for index, so every event index in one list
        /// is used directly in the other.
        /// </summary>
        private ObservableCollection<T> _source;
        private ObservableCollection<V> _target;
        private Func<T, V> _toTargetConversion;
        private Func<V, T> _toSourceConversion;
        /// <summary>
        /// Reentrancy guard: while one side is being updated, events raised by that update are
        /// ignored so changes never echo back.
        /// </summary>
        private bool _collectionChanging = false;

        /// <summary>
        /// Constructs the binder
        /// </summary>
        /// <param name="toTargetConversion">Conversion func from source collection to target collection</param>
        /// <param name="toSourceConversion">Conversion func from target collection to source collection</param>
        public ObservableCollectionBinder(Func<T, V> toTargetConversion, Func<V, T> toSourceConversion)
            :this(null, toTargetConversion, toSourceConversion)
        { }

        /// <summary>
        /// Constructs the binder, and sets the source collection
        /// </summary>
        /// <param name="source">Source collection</param>
        /// <param name="toTargetConversion">Conversion func from source collection to target collection</param>
        /// <param name="toSourceConversion">Conversion func from target collection to source collection</param>
        public ObservableCollectionBinder(ObservableCollection<T> source, Func<T, V> toTargetConversion, Func<V, T> toSourceConversion)
        {
            if(toTargetConversion == null) throw new ArgumentNullException("toTargetConversion");
            if(toSourceConversion == null) throw new ArgumentNullException("toSourceConversion");

            _source = source;
            _toTargetConversion = toTargetConversion;
            _toSourceConversion = toSourceConversion;

            // The binder owns the target list; callers get it through Target and never supply
            // their own.
            _target = new ObservableCollection<V>();
            SetSource(source);

            // Subscribed after the initial fill, so copying the source in does not get sent back
            // to the source.
            _target.CollectionChanged += new NotifyCollectionChangedEventHandler(target_CollectionChanged);
        }

        /// <summary>
        /// Swaps the source: unhooks the old one, empties the target, then refills it from the new
        /// source. A null source leaves the target empty.
        /// </summary>
        private void SetSource(ObservableCollection<T> source)
        {
            _collectionChanging = true;
            try
            {
                if (_source != null)
                {
                    _source.CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                }
                _target.Clear();

                _source = source;

                if (_source != null)
                {
                    // now fill the target initially
                    foreach (T item in _source)
                    {
                        _target.Add(_toTargetConversion(item));
                    }

                    // Subscribed only after the copy is complete, so the initial fill is never
                    // handled as a source change.
                    _source.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_collectionChanging)
                return;

            _collectionChanging = true;
            try
            {
                switch (e.Action)
                {
                    // Replace keeps the count the same, so each converted item overwrites the
                    // target slot at the same index.
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (T item in e.NewItems)
                            {
                                _target[index++] = _toTargetConversion(item);
                            }
                        }
                        return;

                    case NotifyCollectionChangedAction.Move:       // move is handled as a remove then an add
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        // Old items are removed first, all at OldStartingIndex: RemoveAt shifts
                        // later items down. For a Move from 2 to 5 this removes at 2, then inserts
                        // at 5.
                        if (e.OldItems != null)
                        {
                            int tgtIndex = e.OldStartingIndex;
                            foreach (T item in e.OldItems)
                            {
                                _target.RemoveAt(tgtIndex);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (T item in e.NewItems)
                            {
                                _target.Insert(index++, _toTargetConversion(item));
                            }
                        }
                        return;

                    // Reset gives no item list, so the whole target is rebuilt from the current
                    // source contents.
                    case NotifyCollectionChangedAction.Reset:
                        // just remove all target items, then copy all source items
                        _target.Clear();
                        foreach (T item in _source)
                        {
                            _target.Add(_toTargetConversion(item));
                        }
                        return;
                }
            }
            finally
            {
                _collectionChanging = false;
            }

        }

        /// <summary>
        /// Mirror of source_CollectionChanged in the other direction, converting with the to-source
        /// function.
        /// </summary>
        void target_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no source there is nothing to mirror into; setting a source replaces the target.
            if (_collectionChanging || _source == null)
                return;

            _collectionChanging = true;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (V item in e.NewItems)
                            {
                                _source[index++] = _toSourceConversion(item);
                            }
                        }
                        return;

                    case NotifyCollectionChangedAction.Move:       // move is handled as a remove then an add
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            int srcIndex = e.OldStartingIndex;
                            foreach (V item in e.OldItems)
                            {
                                _source.RemoveAt(srcIndex);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (V item in e.NewItems)
                            {
                                _source.Insert(index++, _toSourceConversion(item));
                            }
                        }
                        return;

                    case NotifyCollectionChangedAction.Reset:
                        // just remove all source items, then copy all target items
                        _source.Clear();
                        foreach (V item in _target)
                        {
                            _source.Add(_toSourceConversion(item));
                        }
                        return;
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        /// <summary>
        /// Setting Source rebuilds Target in place; the Target instance itself never changes.
        /// </summary>
        public ObservableCollection<T> Source { get { return _source; } set { SetSource(value); } }
        public ObservableCollection<V> Target { get { return _target; } }

        public Func<T, V> ToTargetConversion { get { return _toTargetConversion; } }
        public Func<V, T> ToSourceConversion { get { return _toSourceConversion; } }
    }
}
