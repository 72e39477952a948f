/*
 * Keeps a private ObservableCollection<V> filled with converted copies of a source
 * ReadOnlyObservableCollection<T>, exposed read-only as Target. SetSource fills the target and
 * subscribes to the source's CollectionChanged, and the handler then applies each Replace, Add,
 * Remove, Move or Reset to the target at the same positions. If a Dispatcher is set, a change
 * raised on another thread is marshalled onto the dispatcher's thread before being applied. A
 * flag, _collectionChanging, is set while a rebuild or an update runs, and a change event arriving
 * meanwhile is ignored.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A binder for connecting 2 ReadOnlyObservableCollections
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="V"></typeparam>
    public class ReadOnlyObservableCollectionBinder<T, V>
    {
        #region Fields
        private ReadOnlyObservableCollection<T> _source;
        private ObservableCollection<V> _target;
        private Func<T, V> _toTargetConversion;
        /// <summary>
        /// True while SetSource or the change handler is updating the target; a change event
        /// arriving then returns without doing anything.
        /// </summary>
        private bool _collectionChanging;
        #endregion

        #region Constructors
        public ReadOnlyObservableCollectionBinder(Func<T, V> toTargetConversion)
            : this(null, toTargetConversion)
        { }


        public ReadOnlyObservableCollectionBinder(ReadOnlyObservableCollection<T> source,
            Func<T, V> toTargetConversion)
        {
            if (toTargetConversion == null)
                throw new ArgumentNullException("toTargetConversion");
            // _source is set before SetSource runs, so its first branch executes: removing a
            // handler that was never added does nothing, and clearing the still empty target
            // changes nothing.
            _source = source;
            _toTargetConversion = toTargetConversion;
            _target = new ObservableCollection<V>();
            // Target wraps _target, so every change made to _target is visible to, and raised by,
            // Target.
            Target = new ReadOnlyObservableCollection<V>(_target);
            SetSource(source);
        }
        #endregion

        #region Methods
        private void SetSource(ReadOnlyObservableCollection<T> source)
        {
            _collectionChanging = true;
            try
            {
                if (_source != null)
                {
                    ((INotifyCollectionChanged)_source).CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                    // Items converted from the old source are dropped before the new source is
                    // loaded.
                    _target.Clear();
                }
                _source = source;
                if (_source != null)
                {
                    // The target is filled before subscribing, so the existing items are converted
                    // once and later changes arrive as events.
                    foreach (T item in _source)
                    {
                        _target.Add(_toTargetConversion(item));
                    }
                    ((INotifyCollectionChanged)_source).CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            #region Checks for multi-threaded access
            // Dispatcher.Invoke runs the handler synchronously on the dispatcher's thread and
            // blocks until it finishes; with no Dispatcher set, the handler runs on whatever
            // thread raised the event.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                       new Action<object, NotifyCollectionChangedEventArgs>(source_CollectionChanged),
                       new object[] { sender, e });
                return;
            }
            if (_collectionChanging) return;
            else _collectionChanging = true;
            #endregion

            try
            {
                switch (e.Action)
                {
                    // Replaced items are converted again and written over the target entries at
                    // the same positions, starting at NewStartingIndex.
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (T item in e.NewItems)
                            {
                                _target[index++] = _toTargetConversion(item);
                            }
                        }
                        break;
                    // Add, Remove and Move share one path: old items are removed first, then new
                    // items are inserted. For a Move of one item from 0 to 2, RemoveAt(0) runs and
                    // then the converted item is inserted at 2; an Add has no OldItems and a
                    // Remove has no NewItems.
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Move:
                        if (e.OldItems != null)
                        {
                            var index = e.OldStartingIndex;
                            foreach (T item in e.OldItems)
                            {
                                // The same index is used on every pass, because each removal
                                // shifts the following items down into it; removing two items from
                                // index 3 calls RemoveAt(3) twice.
                                _target.RemoveAt(index);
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
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // On Reset the event carries no items, so the whole target is rebuilt from
                        // the source's current contents.
                        _target.Clear();
                        foreach (T item in _source)
                        {
                            _target.Add(_toTargetConversion(item));
                        }
                        break;
                }
            }
            finally
            {
                // Cleared in finally, so a conversion that throws does not leave later change
                // events ignored.
                _collectionChanging = false;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Source collection
        /// </summary>
        public ReadOnlyObservableCollection<T> Source
        {
            get { return _source; }
            // Assigning a source detaches the old one, clears the target and refills it from the
            // new source; assigning null leaves the target empty.
            set
            {
                SetSource(value);
            }
        }


        /// <summary>
        /// Target collection
        /// </summary>
        public ReadOnlyObservableCollection<V> Target { get; private set; }


        /// <summary>
        /// Function that specifies the conversion from source to target
        /// </summary>
        public Func<T, V> ToTargetConversion { get { return _toTargetConversion; } }


        /// <summary>
        /// Specifies the dispatcher method to use for changing collections in the other thread
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        #endregion
    }
}
