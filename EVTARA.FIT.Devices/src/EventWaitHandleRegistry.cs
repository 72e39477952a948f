/*
 * Collects wait handles so that one Set call signals all of them at once. A lock guards the
 * collection across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	public class EventWaitHandleRegistry
	{
		#region Data Members

		private Dictionary<int, EventWaitHandle> _waitHandles = new Dictionary<int, EventWaitHandle>();
		private object _lock = new object();

		#endregion // Data Members

		#region Methods

		public void Set()
		{
			IEnumerable<EventWaitHandle> handles;
			lock (_lock)
			{
				// The handles are copied under the lock and signalled outside it, so Add or Remove
				// on another thread cannot disturb the loop.
				handles = _waitHandles.Values.ToList();
			}

			foreach (var h in handles)
			{
				h.Set();
			}
		}

		public void Add(EventWaitHandle h)
		{
			if (h == null)
			{
				throw new ArgumentNullException();
			}

			lock (_lock)
			{
				// Handles are keyed by their hash code, and adding a handle whose key is already
				// present does nothing.
				if (!_waitHandles.ContainsKey(h.GetHashCode()))
				{
					_waitHandles.Add(h.GetHashCode(), h);
				}
			}
		}

		public void Remove(EventWaitHandle h)
		{
			if (h == null)
			{
				throw new ArgumentNullException();
			}

			lock (_lock)
			{
				_waitHandles.Remove(h.GetHashCode());
			}
		}

		#endregion // Methods
	}

}
