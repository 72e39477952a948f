using System;
using System.Collections.Generic;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>Helper class to keep track of discovered objects, including adding/removing them and raising events.
	/// Instead of sending notifications for every single item, use Append then Send (this class) which will only send
	/// notifications for items that aren't already in its collection.</summary>
	/// <typeparam name="T">The type of items being searched for.</typeparam>
	/// <typeparam name="K">Determines how we'll distinguish between two instances of T (think dictionary key)</typeparam>
	public class DiscoveryHelper<T, K> : DiscoveryBase<T, K>, IDiscovery<T> 
	{
		/// <summary>
		/// Uses the default equality of K to decide whether two items are the same item.
		/// </summary>
		public DiscoveryHelper(Func<T, K> keySelector) : this(keySelector, EqualityComparer<K>.Default) { }

		/// <summary>
		/// Two items whose selected keys compare equal under keyComparer are treated as one entry.
		/// </summary>
		public DiscoveryHelper(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
			: base(keySelector, keyComparer) { }

		/// <summary>Adds the specified item to the dictionary. If item is already in the dictionary, replaces it with new instance.</summary>
		/// <param name="item">New, arriving item to be added to the dictionary.</param>
		/// <returns>True if previous item with matching key did not exist in dictionary.</returns>
		/// <remarks>Implements AddItemProgrammatic. The difference between AddItem and Append is that Append waits until you call Send() to make
		/// 'this' instance visible to the outside world.</remarks>
		public bool AddItem(T item)
		{
			// Publicly exposes the base class's protected add; the returned flag tells the caller
			// whether this was a new key.
			return base.AddItem(item);
		}

		/// <summary>Removes an item from the dictionary.</summary>
		/// <param name="item">Item to be removed.</param>
		/// <returns>True if item was found in dictionary and removed.</returns>
		/// <remarks>Implements RemoveItemProgrammatic.</remarks>
		public bool RemoveItem(T item)
		{
			// Publicly exposes the base removal; returns false when no entry had the item's key.
			return base.RemoveItem(item);
		}

		/// <summary>Returns the items associated with this DiscoveryHelper. Changes made to collection will alter 'this' DiscoveryHelper's
		/// notion of which objects are available.</summary>
		/// <remarks>Implements ItemDictionary.</remarks>
		public IDictionary<K, T> Items
		{
			// This is the live dictionary, not a copy, so edits here change which items are
			// considered available.
			get { return base.Items; }
		}
	}
}
