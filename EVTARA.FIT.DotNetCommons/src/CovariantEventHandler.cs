/*
 * Holds event handlers for T or subtypes of T and calls each with a sender and args. Invoke copies
 * the list under the lock, so handlers may add or remove during a call.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
	public class CovariantEventHandler<T> where T : EventArgs
	{
		public void Add<U>(EventHandler<U> handler) where U : T
		{
			lock (_lock) { _invocationList.Add(handler); }
		}

		public void Remove<U>(EventHandler<U> handler) where U : T
		{
			lock (_lock) { _invocationList.Remove(handler); }
		}

		public void RemoveAll()
		{
			_invocationList.Clear();
		}

		public void Invoke(object sender, T args)
		{
			List<Delegate> ourInvocationList;
			lock (_lock)
			{
				ourInvocationList = new List<Delegate>(_invocationList);
			}
			foreach (var delegateItem in ourInvocationList)
			{
				// An exception from a handler comes back wrapped in TargetInvocationException and
				// skips the handlers after it.
				delegateItem.DynamicInvoke(sender, args);
			}
		}

		private List<Delegate> _invocationList = new List<Delegate>();
		private object _lock = new object();
	}
}
