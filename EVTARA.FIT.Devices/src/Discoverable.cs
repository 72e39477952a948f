/*
 * Wraps a single value of T so it can be handled as an IDiscoverable, with implicit conversions
 * both ways and equality against a raw T.
 */
using System;
using System.Collections.Generic;

using System.Management;
using System.Linq.Expressions;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices
{
	public class Discoverable<T> : IDiscoverable, IEquatable<T>
	{
		public Discoverable()
		{
		}

		public Discoverable(T item)
		{
			Item = item;
		}

		public T Item
		{
			get;
			set;
		}

		private IEqualityComparer<T> _comparer = EqualityComparer<T>.Default;
		/// <summary>
		/// Equality goes through the default comparer for T, so it follows T's own Equals; a
		/// Discoverable holding null equals a null other.
		/// </summary>
		bool IEquatable<T>.Equals(T other)
		{
			return _comparer.Equals(Item, other);
		}

		public static implicit operator T(Discoverable<T> d)
		{
			return d.Item;
		}

		public static implicit operator Discoverable<T>(T item)
		{
			return new Discoverable<T>(item);
		}
	}

}
