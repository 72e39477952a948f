/*
 * Extension helpers for collections: copy-and-add or insert on sequences, bulk add and remove,
 * dictionary reads that do not throw, set-style comparisons, and routines for sorted lists.
 * BinarySearch returns either the index of a match or the bitwise complement of the insertion
 * point, and the SortedInsert overloads use that to keep a list in order. TransformCollection
 * brings a collection to a target's contents by adding and removing the differences, then can
 * reorder an IList using GetIndexMap and ClearExcept. The overloads with fewer parameters pass
 * Comparer<T>.Default or default values to the full versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public static class CollectionExtensions
    {
        #region ICollection
        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> enumerable)
        {
            foreach (T item in enumerable)
                list.Add(item);
        }

        /// <summary>
        /// Adds an argument to an enumerable and returns it as a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IList<T> Add<T>(this IEnumerable<T> e, T item)
        {
            // ToList builds a new list, so the source sequence is left as it was and the caller
            // gets the copy with the item appended.
            List<T> list = e.ToList<T>();
            list.Add(item);
            return list;
        }

        /// <summary>
        /// Inserts an argument to an enumerable and returns it as a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="item"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static IList<T> Insert<T>(this IEnumerable<T> e, T item, int index)
        {
            List<T> list = e.ToList<T>();
            // An index equal to the count appends; a negative index or one past the count makes
            // List.Insert throw ArgumentOutOfRangeException.
            list.Insert(index, item);
            return list;
        }

        public static void RemoveRange<T>(this ICollection<T> list, IEnumerable<T> enumerable)
        {
            // Each Remove call takes out at most one matching element, so a value listed once in
            // enumerable removes one copy from list.
            foreach (T item in enumerable)
                list.Remove(item);
        }
        #endregion


        #region Dictionary


        public static V Get<K, V>(this IDictionary<K, V> dictionary, K key)
        {
            // A null dictionary or a missing key yields default(V) instead of an exception, so
            // callers cannot tell a missing key from a stored default value.
            if (dictionary != null && dictionary.ContainsKey(key))
                return dictionary[key];
            else
                return default(V);
        }

        public static void Put<K, V>(this IDictionary<K, V> dictionary, K key, V value)
        {
            // The indexer setter adds the key if absent and overwrites the value if present,
            // unlike Add, which throws on an existing key.
            dictionary[key] = value;
        }

        #endregion

        #region IEnumerable
        /// <summary>
        /// Returns an enumarator that excludes the items given
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
        {
            // Enumerable.Except yields distinct elements, so besides dropping item the result
            // holds each remaining value only once.
            return source.Except(new T[] { item });
        }

        public static IEnumerable<T> DistinctBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            // Two elements count as equal when their selected keys are equal under the default key
            // comparer; Distinct then keeps the first element seen for each key.
            Func<T, T, bool> comparisonFunc = (t1, t2) => EqualityComparer<K>.Default.Equals(keySelector(t1), keySelector(t2));
            Func<T, int> hashCodeFunc = (t) => EqualityComparer<K>.Default.GetHashCode(keySelector(t));
            EqualityComparerByFunc<T> comparer = new EqualityComparerByFunc<T>(comparisonFunc, hashCodeFunc);
            return source.Distinct(comparer);
        }

        public static int BinarySearch<T>(IList<T> list, T item)
        {
            return BinarySearch<T>(list, item, Comparer<T>.Default);
        }

        public static int BinarySearch<T>(IList<T> list, T item, IComparer<T> comparer)
        {
            // The list must already be sorted by the same comparer. On an empty list upper starts
            // at -1, the loop never runs and the result is ~0, that is -1.
            int lower = 0;
            int upper = list.Count - 1;

            while (lower <= upper)
            {
                // Halving the distance from lower avoids the overflow that lower + upper could
                // reach on very large lists.
                int middle = lower + ((upper - lower) >> 1);
                int comparisonResult = comparer.Compare(list[middle], item);
                if (comparisonResult == 0)
                {
                    return middle;
                }
                else if (comparisonResult < 0)
                {
                    lower = middle + 1;
                }
                else
                {
                    upper = middle - 1;
                }
            }

            // The complement is always negative and ~result recovers the insertion point. For [1,
            // 3, 5] and item 4: middle 1 holds 3 < 4 so lower becomes 2; middle 2 holds 5 > 4 so
            // upper becomes 1; the loop ends and -3 is returned, which SortedInsert turns back
            // into index 2, giving [1, 3, 4, 5].
            return ~lower;
        }

        public static bool SortedInsert<T>(this IList<T> list, T item, bool allowDuplicates)
        {
            return SortedInsert<T>(list, item, Comparer<T>.Default, allowDuplicates);
        }

        public static void SortedInsert<T>(this IList<T> list, T item)
        {
            SortedInsert<T>(list, item, Comparer<T>.Default, true);
        }

        public static void SortedInsert<T>(this IList<T> list, T item, IComparer<T> comparer)
        {
            SortedInsert<T>(list, item, comparer, true);
        }

        public static bool SortedInsert<T>(this IList<T> list, T item, IComparer<T> comparer, bool allowDuplicates)
        {
            // When equal items exist the match found may be any of them, and inserting at that
            // index places the new item just before it. False is returned only when an equal item
            // exists and duplicates are not allowed.
            int result = BinarySearch<T>(list, item, comparer);
            if (result < 0)
            {
                list.Insert(~result, item);
                return true;
            }
            else if (allowDuplicates)
            {
                list.Insert(result, item);
                return true;
            }
            return false;
        }

        public static bool IsSorted<T>(this IList<T> list)
        {
            return IsSorted(list, Comparer<T>.Default);
        }

        public static bool IsSorted<T>(this IList<T> list, IComparer<T> comparer)
        {
            bool sorted = true;
            // The loop body is empty; the increment clause compares list[i] with list[i + 1] and
            // stops at the first pair in descending order. Lists of zero or one element skip the
            // loop and count as sorted.
            for (int i = 0;
                 sorted && (i < list.Count - 1);
                 sorted = (comparer.Compare(list[i], list[i + 1]) <= 0), i++) ;
            return sorted;
        }

        public static void BubbleSort<T>(this IList<T> list)
        {
            BubbleSort(list, Comparer<T>.Default);
        }

        public static void BubbleSort<T>(this IList<T> list, IComparer<T> comparer)
        {
            T larger = default(T);
            // Each pass carries the largest remaining element up to index n, so the tail from n
            // onward is final. RemoveAt followed by Insert at i swaps the pair, and only strictly
            // greater elements move, so equal elements keep their order. Every pass runs even if
            // the list is already sorted.
            for (int n = list.Count - 1; n >= 0; n--)
                for (int i = 1; i <= n; ++i)
                {
                    if (comparer.Compare(list[i - 1], list[i]) > 0)
                    {
                        larger = list[i - 1];
                        list.RemoveAt(i - 1);
                        list.Insert(i, larger);
                    }
                }
        }

        public static void Add<T>(this IList<T> list, params T[] args)
        {
            // A null params array is rejected before any element is added.
            if (args == null)
                throw new ArgumentNullException("args");
            foreach (T arg in args)
                list.Add(arg);
        }

        public static void TransformCollection<T>(this ICollection<T> collection
            , IEnumerable<T> target)
        {
            // default(bool) is false, so this overload only adds and removes and never reorders.
            TransformCollection(collection, target, default(bool), default(T));
        }

        public static void TransformCollection<T>(this ICollection<T> collection
            , IEnumerable<T> target, bool ensureOrder)
        {
            // Passing default(T) as the item to keep leaves the reordering to the move-into-place
            // loop when T is a reference type.
            TransformCollection(collection, target, ensureOrder, default(T));
        }

        /// <summary>
        /// Makes collection hold the same values as target, compared as sets because Except removes
        /// duplicates; every copy of a value target lacks is removed. Reordering needs an IList and a
        /// target without duplicates or nulls, because GetIndexMap builds a Dictionary.
        /// </summary>
        public static void TransformCollection<T>(this ICollection<T> collection
            , IEnumerable<T> target, bool ensureOrder, T avoidRemoveItem)
        {
            // Both differences are materialised with ToList before the collection changes, because
            // Except is lazy and enumerating the collection while adding to it or removing from it
            // would fail.
            List<T> insertTarget = target.Except(collection).ToList();
            List<T> removeTarget = collection.Except(target).ToList();
            foreach (var item in insertTarget)
                collection.Add(item);
            foreach (var item in removeTarget)
                while (collection.Remove(item)) { }
            if (ensureOrder && collection is IList<T>)
            {
                IList<T> list = collection as IList<T>;
                IDictionary<T, int> map = GetIndexMap(target);
                // Keeps one element in the list instead of removing and re-adding it: everything
                // else is cleared, target items before its index are inserted in order in front of
                // it, and later ones are appended. For target [a, b, c] with b kept: [b] becomes
                // [a, b], then [a, b, c].
                if (avoidRemoveItem != null && map.ContainsKey(avoidRemoveItem))
                {
                    IList<T> targetList;
                    if (target is IList<T>)
                        targetList = (IList<T>)target;
                    else
                        targetList = target.ToList();
                    list.ClearExcept(avoidRemoveItem);
                    int index = map[avoidRemoveItem];
                    for (int i = 0; i < targetList.Count; i++)
                    {
                        if (i < index)
                            list.Insert(i, targetList[i]);
                        else if (i != index)
                            list.Add(targetList[i]);
                    }
                }
                else
                {
                    // Each element is moved to its index in target. Every element has a map entry,
                    // because the steps above removed whatever target lacks. After a move the
                    // element now at i is checked again before going on. A value held twice is
                    // left where it is once an equal value stands at its index.
                    for (int i = 0; i < list.Count; i++)
                    {
                        T item = list[i];
                        int index = map[item];
                        // For list [c, a, b] and target [a, b, c]: c belongs at 2 where b stands,
                        // so c is moved there giving [a, b, c]; i steps back to 0 and a, b and c
                        // are then each found in place.
                        if (!EqualityComparer<T>.Default.Equals(list[index], item))
                        {
                            list.RemoveAt(i);
                            list.Insert(index, item);
                            i--;
                        }
                    }
                }
            }
        }

        public static void ClearExcept<T>(this IList<T> collection, T item)
        {
            IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
            // Walking from the end means each RemoveAt shifts only elements already visited. Every
            // element equal to item is kept, duplicates included.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (!comparer.Equals(collection[i], item))
                    collection.RemoveAt(i);
            }
        }

        public static void ClearExcept<T>(this ICollection<T> collection, T item)
        {
            // The list of values to remove is copied first, since removing from the collection
            // while its Except sequence is still being enumerated would fail.
            foreach (T except in collection.Except(item).ToList())
            {
                collection.Remove(except);
            }
        }

        public static IDictionary<T, int> GetIndexMap<T>(this IEnumerable<T> collection)
        {
            // Each element is mapped to its zero-based position. Dictionary.Add throws
            // ArgumentException on a repeated element and ArgumentNullException on a null one.
            Dictionary<T, int> map = new Dictionary<T, int>();
            int index = 0;
            foreach (var item in collection)
            {
                map.Add(item, index++);
            }
            return map;
        }

        /// <summary>
        /// Executes an action for each item in an enumerable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="action"></param>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // The action runs at once for each item in enumeration order, unlike LINQ operators,
            // which defer their work.
            foreach (T item in items)
                action(item);
        }
        #endregion

        #region  HashSet

        public static bool SetEquals<T>(this IEnumerable<T> set1, IEnumerable<T> set2)
        {
            // Order and repeated elements are ignored; both sides are compared with the default
            // equality comparer of T.
            return new HashSet<T>(set1).SetEquals(set2);
        }

        #endregion
    }
}
