using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Discovery
{
    /// <summary>
    /// Filters items from an inner discovery stream using the specified filter function. This
    /// discovery object only comes with whatever items it is it allowed to (those which pass 
    /// IsMatch) really, nothing more.
    /// 
    /// This is an IDiscovery implementation that acts as a simple "pass-through" for another
    /// discovery object (TInner) and only passes on items it hears about if the filter allows
    /// it. 
    /// </summary>
    /// <typeparam name="T">Item to be found by 'this' instance.</typeparam>
    public class DiscoveryFilter<T> : IDiscovery<T>, IDetachable, IDisposable
    {
        /// <summary>
        /// Wrapped source; set to null by Detach, after which GetAvailableItems returns an empty
        /// sequence.
        /// </summary>
        protected IDiscovery<T> _innerDiscovery;
        /// <summary>
        /// May be null, in which case every item passes.
        /// </summary>
        protected Func<T, bool> _discoveryFilter;

        /// <summary>Creates an instance of DiscoveryFilter, passing the cooresponding arguments.</summary>
        /// <param name="innerDiscovery">The object to wrap with 'this' discovery object. Will raise ItemArrived/ItemRemoved
        /// based on it.</param>
        /// <param name="discoveryFilter">Function that returns true if an instance of T will be advertised via
        /// 'this' object's ItemArrived or GetAvailableItems (and removed from the same if hidden/removed later). A
        /// null value means all items pass through the filter.</param>
        public DiscoveryFilter(IDiscovery<T> innerDiscovery, Func<T, bool> discoveryFilter)
        {
            // Only the inner discovery is required; a null filter is allowed and means "pass
            // everything".
            if (innerDiscovery == null) { throw new ArgumentNullException("innerDiscovery"); }
            _innerDiscovery = innerDiscovery;
            _discoveryFilter = discoveryFilter;
            // Subscribing here means events begin flowing as soon as the constructor returns,
            // before the caller can attach its own handlers.
            _innerDiscovery.ItemArrived += innerDiscovery_ItemArrived;
            _innerDiscovery.ItemRemoved += innerDiscovery_ItemRemoved;
        }


        #region Event Handlers

        private void innerDiscovery_ItemArrived(object sender, T item)
        {
            // The filter runs only when someone is listening, so a filter with side effects is not
            // called for unobserved arrivals.
            if (ItemArrived != null && IsMatch(item))
            {
                ItemArrived(this, item);
            }
        }

        private void innerDiscovery_ItemRemoved(object sender, T item)
        {
            // Removals go through the same filter, so an item hidden on arrival is also hidden on
            // removal, provided the filter gives the same answer for that item both times.
            if (ItemRemoved != null && IsMatch(item))
            {
                ItemRemoved(this, item);
            }
        }

        #endregion


        #region Properties

        /// <summary>Determines whether or not the given item will be allowed to persist in 'this' object.</summary>
        /// <param name="item">The item to be tested.</param>
        /// <returns>True if item is allowed to pass through, false if it is to be excluded.</returns>
        protected bool IsMatch(T item)
        {
            // Null filter: every item matches.
            if (_discoveryFilter == null) { return true; }
            return _discoveryFilter(item);
        }

        #endregion


        #region IDiscovery<T> Members

        /// <summary>
        /// Returns and filters items from the inner discovery object. Returned list may change without notice to interface (e.g. item
        /// arrived, item removed).
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> GetAvailableItems()
        {
            if (_innerDiscovery == null) { return Enumerable.Empty<T>(); }
            // Where is lazy, so the filter runs each time the result is enumerated, against
            // whatever the inner discovery holds at that moment.
            return _innerDiscovery.GetAvailableItems().Where(item => IsMatch(item));
        }

        #endregion


        #region IDiscovery<T> Events

        public event EventHandler<T> ItemArrived;

        public event EventHandler<T> ItemRemoved;

        #endregion


        #region IDetachable Members

        /// <summary>
        /// Unhooks our handlers before clearing the reference; recursive also detaches the inner
        /// object if it is IDetachable. Calling it twice is harmless because the second call sees a
        /// null inner discovery.
        /// </summary>
        public virtual void Detach(bool recursive = true)
        {
            if (_innerDiscovery != null)
            {
                _innerDiscovery.ItemArrived -= innerDiscovery_ItemArrived;
                _innerDiscovery.ItemRemoved -= innerDiscovery_ItemRemoved;
                IDetachable detachable = _innerDiscovery as IDetachable;
                if (detachable != null && recursive)
                {
                    detachable.Detach();
                }
                _innerDiscovery = null;
            }
        }

        #endregion


        #region IDisposable Members

        public virtual void Dispose()
        {
            if (_innerDiscovery != null)
            {
                // The inner object must be captured before Detach, because Detach nulls
                // _innerDiscovery and the disposable reference would be lost.
                IDisposable innerDisposable = _innerDiscovery as IDisposable;
                // Detaches recursively (default true) before disposing, so the inner object is
                // unhooked first and then disposed.
                this.Detach();
                if (innerDisposable != null) { innerDisposable.Dispose(); }
            }
        }

        #endregion
    }
}
