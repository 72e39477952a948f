/*
 * Holds actions typed on T or a subtype of T and calls each with one T argument. Invoke copies the
 * list under the lock and calls the copy outside it.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
	public class CovariantAction<T>
	{
		public void Add<U>(Action<U> action) where U : T
		{
			lock (_lock)
			{
				_invocationList.Add(action);
			}
		}

		public void Remove<U>(Action<U> action) where U : T
		{
			lock (_lock)
			{
				_invocationList.Remove(action);
			}
		}

		public void RemoveAll()
		{
			_invocationList.Clear();
		}

		public void Invoke(T arg)
		{
			List<Delegate> ourInvocationList;
			lock (_lock)
			{
				ourInvocationList = new List<Delegate>(_invocationList);
			}
			foreach (var delegateItem in ourInvocationList)
			{
				// DynamicInvoke throws ArgumentException when arg is not a U for this delegate.
				delegateItem.DynamicInvoke(arg);
			}
		}

		private List<Delegate> _invocationList = new List<Delegate>();
		private object _lock = new object();
	}
}
