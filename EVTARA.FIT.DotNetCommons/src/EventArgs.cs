using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// EventArgs class that allows specification of a strongly typed
    /// value for the data packet;
    /// </summary>
    /// <typeparam name="T">type of value that is carried as part of this EventArgs object</typeparam>
    public class EventArgs<T>
        : EventArgs
    {
        /// <summary>
        /// The event data packet
        /// </summary>
        public T Item { get; protected set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">item to set the data packet to</param>
        public EventArgs(T item)
        {
            // Item has a protected setter, so outside a subclass it keeps the value given here.
            Item = item;
        }
    }

    /// <summary>
    /// EventArgs that allow return of a value covered
    /// by the query (similar to returning a datapack object)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QueryEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The event data packet
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public QueryEventArgs()
        {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The value</param>
        public QueryEventArgs(T value)
        { Value = value;  }
    }

    /// <summary>
    /// An event arg class that includes a flag indicating whether
    /// the event was 'handled'.  Usueful for letting an event send
    /// info back to sender or terminating further dispatch of an event
    /// </summary>
    public class HandleableEventArgs : EventArgs
    {
        /// <summary>
        /// Is the event handled
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Handled starts false. A handler sets it to pass information back to the sender or to
        /// signal that dispatch should stop.
        /// </summary>
        public HandleableEventArgs()
        {
        }
    }
}
