/*
 * Recycles byte arrays of 1024 bytes or more, with one queue per exact length in a static
 * dictionary guarded by one lock. Next hands out a queued array or a new one, and Release zeroes
 * an array and queues it for reuse. Once released, an array can be handed to another caller, so
 * callers must stop using it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication
{
    /// <summary>
    /// Pools large byte arrays by size to reduce garbage collection.
    /// </summary>
    public class ByteArrayPool
    {
        /// <summary>
        /// A change affects later calls only. While pooling is off, Release drops arrays, and
        /// arrays already queued stay in the dictionary until pooling is turned back on.
        /// </summary>
        public static bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; }
        }

        public static byte[] Next(int arraySize)
        {
            byte[] retval = null;
            // Small requests and disabled pooling skip the dictionary, so Next(512) always
            // allocates. A negative size makes the allocation throw.
            if (arraySize < 1024 || !_IsEnabled)
                return new byte[arraySize];

            lock (_lock)
            {
                ByteArrayPool pool = null;
                // The first request for a length creates its pool, so every distinct size of 1024
                // or more keeps an entry from then on.
                if (_Pool.ContainsKey(arraySize))
                {
                    pool = _Pool[arraySize];
                }
                else
                {
                    pool = new ByteArrayPool(arraySize);
                    _Pool.Add(arraySize, pool);
                }

                // The instance Next runs inside the static lock, which also guards each Queue,
                // since Queue<T> is not thread-safe.
                retval = pool.Next();
            }
            return retval;
        }

        public static void Release(byte[] array)
        {
            if (!_IsEnabled)
                return;

            // A null array throws at this length check. Arrays under 1024 bytes are never pooled,
            // which matches Next.
            if (array.Length < 1024)
                return;

            lock (_lock)
            {
                // Only lengths already requested through Next have a pool, so arrays of other
                // lengths are dropped. An array of a matching length is accepted even if Next
                // never handed it out.
                if (_Pool.ContainsKey(array.Length))
                    _Pool[array.Length]._Release(array);
            }
        }

        #region Private Implementation
        private readonly int _arraySize;
        private Queue<byte[]> _queue;

        private int _index;

        #region Construction
        private ByteArrayPool(int arraySize)
        {
            this._arraySize = arraySize;

            _queue = new Queue<byte[]>();
        }
        #endregion

        private byte[] Next()
        {
            if (_queue.Count == 0)
            {
                return new byte[_arraySize];
            }

            return _queue.Dequeue();
        }

        const int MaxQueueSize = 16;

        private void _Release(byte[] array)
        {
            // Zeroing makes a reused array read like a freshly allocated one.
            Array.Clear(array, 0, array.Length);

            // A queue holds up to MaxQueueSize arrays. Further arrays are left to the garbage collector.
            if (_queue.Count < MaxQueueSize)
                _queue.Enqueue(array);
        }

        private static IDictionary<int, ByteArrayPool> _Pool = new ConcurrentDictionary<int, ByteArrayPool>();
        private static object _lock = new object();

        private static bool _IsEnabled = true;
        #endregion
    }
}
