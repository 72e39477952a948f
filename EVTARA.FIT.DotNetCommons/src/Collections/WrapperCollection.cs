/*
 * Keeps an observable collection of items and an observable collection of wrappers around them in
 * step, position for position. Source changes create, drop or update wrappers, and target changes
 * push the wrapped items back into the source. A wrapper's ItemChanged event copies its new item
 * into the source slot at that wrapper's target index. One shared flag, _collectionChanging, is
 * set while either side is being updated, so the events raised by that update are ignored instead
 * of echoing back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// This class serves as a bridge between an ObservableCollection of items and an ObservableCollection
    /// of IWrapper instances that wrap those items. The target's collection is changed to 
    /// reflect changes in the source collection. Likewise, when the target or a wrapped item is changed,
    /// the source is changed accordingly.
    /// </summary>
    public class WrapperCollection<T>
    {
        private ObservableCollection<T> _source;
        private ObservableCollection<IWrapper<T>> _target;
        private Func<T, IWrapper<T>> _createWrapperFunc;
        /// <summary>
        /// Every handler returns at once while this is true, which stops an update from bouncing
        /// between the two collections.
        /// </summary>
        private bool _collectionChanging = false;

        /// <summary>
        /// Attach and Detatch change a wrapper's subscription only when adding it to, or removing
        /// it from, this set succeeds.
        /// </summary>
        private WeakReferenceSet<IWrapper<T>> _attachedWrappers;

        /// <summary>
        /// Constructs the wrapper collection
        /// </summary>
        /// <param name="createWrapperFunc">Function that wraps a source collection item</param>
        public WrapperCollection(Func<T, IWrapper<T>> createWrapperFunc)
            : this(null, createWrapperFunc)
        { }

        /// <summary>
        /// Constructs the wrapper collection, and sets the source collection
        /// </summary>
        /// <param name="source">Source collection</param>
        /// <param name="createWrapperFunc">Function that wraps a source collection item</param>
        public WrapperCollection(ObservableCollection<T> source, Func<T, IWrapper<T>> createWrapperFunc)
        {
            // A null source is allowed and leaves the target empty until Source is set.
            if (createWrapperFunc == null) throw new ArgumentNullException("createWrapperFunc");

            _createWrapperFunc = createWrapperFunc;
            _attachedWrappers = new WeakReferenceSet<IWrapper<T>>();

            // The target must exist before SetSource fills it, and its handler is added only after
            // that initial fill.
            _target = new ObservableCollection<IWrapper<T>>();
            SetSource(source);

            _target.CollectionChanged += new NotifyCollectionChangedEventHandler(target_CollectionChanged);
        }

        private void SetSource(ObservableCollection<T> source)
        {
            _collectionChanging = true;
                // When replacing a source, the old one stops being observed and the target is
                // emptied; on first construction there is no old source.
                if (_source != null)
                {
                    _source.CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                    _target.Clear();
                }

                _source = source;

                // Each source item gets a new attached wrapper, added in order, so target index i
                // wraps source index i.
                if (_source != null)
                {
                    // now fill the target initially
                    foreach (T item in _source)
                    {
                        IWrapper<T> wrapper = _createWrapperFunc(item);
                        Attach(wrapper);
                        _target.Add(wrapper);
                    }

                    _source.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
                }
            _collectionChanging = false;
        }

        /// <summary>
        /// Subscribes only when the attached set's Add returns true; the target Reset branch calls
        /// Attach on every wrapper, including ones that may already be attached.
        /// </summary>
        private void Attach(IWrapper<T> wrapper)
        {
            if (_attachedWrappers.Add(wrapper))
            {
                wrapper.ItemChanged += new EventHandler(wrapper_ItemChanged);
            }
        }

        
        private void Detatch(IWrapper<T> wrapper)
        {
            if (_attachedWrappers.Remove(wrapper))
            {
                wrapper.ItemChanged -= new EventHandler(wrapper_ItemChanged);
            }
        }

        /// <summary>
        /// Copies a changed wrapper's item into the source at the wrapper's target position; a
        /// wrapper at target index 2 writes its Item to _source[2]. A wrapper that is no longer in
        /// the target gets -1 from IndexOf and changes nothing.
        /// </summary>
        private void wrapper_ItemChanged(object sender, EventArgs e)
        {
            if (_collectionChanging)
                return;

            _collectionChanging = true;
            try
            {
                int ix = _target.IndexOf((IWrapper<T>)sender);
                if (ix >= 0)
                {
                    // This raises the source's Replace event, which source_CollectionChanged
                    // ignores because the flag is set.
                    _source[ix] = ((IWrapper<T>)sender).Item;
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
                    // Reuses the existing wrapper at the same index by setting its Item; any
                    // ItemChanged this raises is ignored while the flag is set.
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (T item in e.NewItems)
                            {
                                _target[index++].Item = item;
                            }
                        }
                        return;

                    // A Move drops the old wrapper and creates a new one: moving index 0 to 2 in
                    // source [a,b,c] makes the target [wb,wc] after the removal, then [wb,wc,wa']
                    // with a fresh wrapper wa'.
                    case NotifyCollectionChangedAction.Move:       // move is handled as a remove then an add
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            // Not advanced, because each RemoveAt shifts later wrappers down onto
                            // the same start index.
                            int tgtIndex = e.OldStartingIndex;
                            foreach (T item in e.OldItems)
                            {
                                // detach the wrapper first
                                Detatch(_target[tgtIndex]);
                                _target.RemoveAt(tgtIndex);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (T item in e.NewItems)
                            {
                                IWrapper<T> wrapper = _createWrapperFunc(item);
                                Attach(wrapper);
                                _target.Insert(index++, wrapper);
                            }
                        }
                        return;

                    // The whole target is rebuilt from the current source: old wrappers are
                    // detached first, then every item is wrapped anew.
                    case NotifyCollectionChangedAction.Reset:
                        // just remove all target items, after detatching wrappers
                        foreach (IWrapper<T> item in _target)
                        {
                            Detatch(item);
                        }

                        _target.Clear();
                        foreach (T item in _source)
                        {
                            IWrapper<T> wrapper = _createWrapperFunc(item);
                            Attach(wrapper);
                            _target.Add(wrapper);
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
        /// Pushes direct edits of the target back into the source by unwrapping each wrapper's
        /// Item, and keeps subscriptions matched to the wrappers in the target.
        /// </summary>
        private void target_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_collectionChanging)
                return;

            _collectionChanging = true;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        // The replaced wrapper is detached and the new one attached, so only
                        // wrappers currently in the target report item changes.
                        if (e.OldItems != null)
                        {
                            foreach (IWrapper<T> item in e.OldItems)
                            {
                                Detatch(item);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            int index = e.NewStartingIndex;
                            foreach (IWrapper<T> item in e.NewItems)
                            {
                                Attach(item);
                                _source[index++] = item.Item;
                            }
                        }
                        return;

                    case NotifyCollectionChangedAction.Move:       // move is handled as a remove then an add
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            int srcIndex = e.OldStartingIndex;
                            foreach (IWrapper<T> item in e.OldItems)
                            {
                                Detatch(item);
                                _source.RemoveAt(srcIndex++);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            // Wrappers inserted from outside are attached, so their later item
                            // changes also reach the source.
                            int index = e.NewStartingIndex;
                            foreach (IWrapper<T> item in e.NewItems)
                            {
                                Attach(item);
                                _source.Insert(index++, item.Item);
                            }
                        }
                        return;

                    // The source is rebuilt from the target's current wrappers.
                    case NotifyCollectionChangedAction.Reset:
                        // just remove all source items, then copy all target items
                        _source.Clear();
                        foreach (IWrapper<T> item in _target)
                        {
                            Attach(item);
                            _source.Add(item.Item);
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
        /// Gets/Sets the source collection of items to be wrapped
        /// </summary>
        public ObservableCollection<T> Source 
        { 
            get { return _source; } 
            // Rebuilds the target with new wrappers and moves the subscription to the new
            // collection; null leaves the target empty.
            set { SetSource(value); } 
        }

        /// <summary>
        /// Gets the wrapped collection of items stored in the source collection
        /// </summary>
        public ObservableCollection<IWrapper<T>> Target 
        { 
            get { return _target; } 
        }

        /// <summary>
        /// Gets the function used to wrap source collection items
        /// </summary>
        public Func<T, IWrapper<T>> CreateWrapperFunc { get { return _createWrapperFunc; } }
    }
}
