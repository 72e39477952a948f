/*
 * Exercises the EVTARA.FIT.DotNetCommons collection types: dictionaries and property bags,
 * comparers and list extension methods, observable collections, and the binders that keep a target
 * collection in step with a source. RoundTrip serializes a value with BinaryFormatter into memory
 * and reads it back, so the returned copies show what survives serialization. The private Wrapper
 * and RangeCollection types supply two things: an IWrapper that reports every change, and a source
 * that raises one Remove event for several items. The last test uses RangeCollection against all
 * three binder kinds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using Xunit;

namespace EVTARAFIT.Tests.DotNetCommons
{
    public class CollectionsTests
    {
        /// <summary>
        /// Position is reset to 0 after writing because Deserialize reads from the current
        /// position, which would otherwise be the end of the stream.
        /// </summary>
        internal static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, value);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }

        [Fact]
        public void DictionariesAndBags_AutoAddListDictionaryWrapperReadOnlyArraysPropertyBag()
        {
            // AutoAddDictionary: by constructor arguments and by factory with a key comparer
            var byCtor = new AutoAddDictionary<string, StringBuilder>("x");
            // The missing key "a" gets a StringBuilder built from the stored argument "x", so
            // appending "y" gives "xy". TryGetValue doesn't add "b", which Single then confirms.
            byCtor["a"].Append("y");
            Assert.Equal("xy", byCtor["a"].ToString());
            StringBuilder missing;
            Assert.False(byCtor.TryGetValue("b", out missing));
            Assert.Single(byCtor);
            // The factory runs for each new key, and the comparer makes "Key" and "KEY" one entry,
            // so the list reads {0, 1}.
            var byFunc = new AutoAddDictionary<string, List<int>>(() => new List<int> { 0 }, StringComparer.OrdinalIgnoreCase);
            byFunc["Key"].Add(1);
            Assert.Equal(new[] { 0, 1 }, byFunc["KEY"]);
            // No StringBuilder constructor takes a double, and Assert.Throws requires the thrown
            // type to be exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new AutoAddDictionary<string, StringBuilder>(1.5));

            // ListDictionary
            var lists = new ListDictionary<string, int>();
            lists["a"].Add(1);
            lists["a"].Add(2);
            Assert.Equal(2, lists.ItemCount("a"));
            // Items and ItemCount for a missing key return empty and 0 without adding it, so "a"
            // stays the only key.
            Assert.Empty(lists.Items("z"));
            Assert.Equal(0, lists.ItemCount("z"));
            Assert.Single(lists);

            // DictionaryWrapper over a dictionary, serialized and back
            var inner = new Dictionary<string, int>();
            var wrapper = new DictionaryWrapper<string, int>(inner);
            wrapper["one"] = 1;
            Assert.Equal(1, inner["one"]);
            // The deserialized copy still holds "one", so the wrapped entries travel with the
            // wrapper.
            var copy = RoundTrip(wrapper);
            Assert.True(copy.ContainsKey("one"));
            Assert.Equal(1, copy["one"]);

            // ReadOnlyDictionary reads through, refuses writes
            var ro = new EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, int>(inner);
            inner["two"] = 2;
            Assert.Equal(2, ro["two"]);
            Assert.True(ro.IsReadOnly);
            IDictionary<string, int> roAsDict = ro;
            Assert.Throws<NotSupportedException>(() => roAsDict.Add("three", 3));
            Assert.Throws<NotSupportedException>(() => roAsDict["one"] = 5);

            // ImmutableArray copies; ReadOnlyArray wraps a list live unless fixed length
            var source = new List<int> { 1, 2, 3 };
            // After source gains 4: the ImmutableArray still has 3 items, the ReadOnlyArray built
            // with false sees 4, and the one built with true keeps 3. The one built from a query
            // reports IsFixedLength even though false was passed.
            var imm = new ImmutableArray<int>(source);
            var live = new ReadOnlyArray<int>(source, false);
            var fixedArr = new ReadOnlyArray<int>(source, true);
            var fromSeq = new ReadOnlyArray<int>(source.Select(i => i * 10), false);
            source.Add(4);
            Assert.Equal(3, imm.Length);
            Assert.Equal(new[] { 1, 2, 3 }, imm.ToArray());
            Assert.Equal(4, live.Length);
            Assert.Equal(4, live[3]);
            Assert.Equal(3, fixedArr.Length);
            Assert.True(fromSeq.IsFixedLength);
            Assert.Equal(30, fromSeq[2]);
            Assert.Throws<ArgumentOutOfRangeException>(() => fixedArr[3]);

            // PropertyBag: names are case-insensitive, typed getters convert or default
            var bag = new PropertyBag();
            bag.Set("Width", 3.7);
            bag.Set("flag", true);
            bag.Set("Name", "n");
            Assert.True(bag.HasProperty("WIDTH"));
            // GetInt32 rounds 3.7 to 4 and returns 0 for text that is no number. GetBool and
            // GetDateTime return false and DateTime.MinValue for an absent name.
            Assert.Equal(4, bag.GetInt32("width"));
            Assert.Equal(3.7, bag.GetDouble("Width"));
            Assert.Equal(0, bag.GetInt32("Name"));
            Assert.True(bag.GetBool("FLAG"));
            Assert.False(bag.GetBool("absent"));
            Assert.Equal(DateTime.MinValue, bag.GetDateTime("absent"));
            Assert.Equal("n", bag.GetString("name"));
            var other = new PropertyBag();
            other.Set("old", 1);
            // CopyFrom replaces the bag's contents: "old" is gone and only the three copied
            // properties remain.
            other.CopyFrom(bag);
            Assert.False(other.HasProperty("old"));
            Assert.Equal(3, other.PropertyCount);
            var bagCopy = RoundTrip(bag);
            Assert.Equal("n", bagCopy.GetString("NAME"));
            bag.Remove("name");
            // After Remove, Get returns null, with the name matched regardless of case.
            Assert.Null(bag.Get("Name"));
        }

        [Fact]
        public void ComparersAndCollectionExtensions_SortedInsertBinarySearchDistinctByTransformCollection()
        {
            // Each SortedInsert places the item where the descending order holds: 3, then 9 before
            // it, 1 at the end, and 5 between 9 and 3, giving 9, 5, 3, 1.
            var descending = new ComparerByFunc<int>((a, b) => b.CompareTo(a));
            var list = new List<int>();
            foreach (int i in new[] { 3, 9, 1, 5 })
                list.SortedInsert(i, descending);
            Assert.Equal(new[] { 9, 5, 3, 1 }, list);
            Assert.True(list.IsSorted(descending));
            // IsSorted without a comparer checks ascending order, so the descending list fails it.
            Assert.False(list.IsSorted());
            // With false, an equal item already present blocks the insert and false is returned.
            // With true, the second 5 goes in next to the first.
            Assert.False(list.SortedInsert(5, descending, false));
            Assert.True(list.SortedInsert(5, descending, true));
            Assert.Equal(new[] { 9, 5, 5, 3, 1 }, list);

            var asc = new List<int> { 1, 3, 5 };
            // A miss returns the bitwise complement of the insertion index. 4 belongs before 5 at
            // index 2, 6 belongs at the end at index 3, and an empty list gives ~0, which is -1.
            Assert.Equal(1, CollectionExtensions.BinarySearch(asc, 3));
            Assert.Equal(~2, CollectionExtensions.BinarySearch(asc, 4));
            Assert.Equal(~3, CollectionExtensions.BinarySearch(asc, 6));
            Assert.Equal(~0, CollectionExtensions.BinarySearch(new List<int>(), 6));

            // BubbleSort keeps equal items in their order
            var pairs = new List<Tuple<int, string>> { Tuple.Create(2, "a"), Tuple.Create(1, "b"), Tuple.Create(2, "c"), Tuple.Create(0, "d") };
            pairs.BubbleSort(new ComparerByFunc<Tuple<int, string>>((x, y) => x.Item1.CompareTo(y.Item1)));
            // The sort orders by number and keeps "a" before "c" for the two 2s: d(0), b(1), a(2),
            // c(2).
            Assert.Equal("dbac", string.Concat(pairs.Select(p => p.Item2)));

            var words = new[] { "apple", "avocado", "banana", "blueberry", "cherry" };
            // DistinctBy keeps the first word seen for each first letter.
            Assert.Equal(new[] { "apple", "banana", "cherry" }, words.DistinctBy(w => w[0]).ToArray());

            // TransformCollection: same set of values, then same order
            var coll = new List<string> { "x", "b", "a" };
            // Without the ordering flag only the set of values must match: "x" is removed and "c"
            // added, in any order.
            coll.TransformCollection(new[] { "a", "b", "c" });
            Assert.True(coll.SetEquals(new[] { "a", "b", "c" }));
            coll = new List<string> { "c", "a", "b" };
            // With true the list also takes the target's order. Here "d" is added, and in the next
            // case "b, c, a" is rearranged to "a, b, c".
            coll.TransformCollection(new[] { "a", "b", "c", "d" }, true);
            Assert.Equal(new[] { "a", "b", "c", "d" }, coll);
            coll = new List<string> { "b", "c", "a" };
            coll.TransformCollection(new[] { "a", "b", "c" }, true);
            Assert.Equal(new[] { "a", "b", "c" }, coll);
            coll = new List<string> { "z", "X", "y" };
            // With the extra "X" argument the expected result is exactly the target: z and y are
            // removed and X ends at index 2.
            coll.TransformCollection(new[] { "a", "b", "X", "c" }, true, "X");
            Assert.Equal(new[] { "a", "b", "X", "c" }, coll);
            // a value held twice can't stand at one index: the call still returns
            coll = new List<string> { "a", "b", "a" };
            // Runs on a task with a 5000 ms limit, so a call that never finishes fails the test
            // instead of blocking it. Only set equality is checked afterwards.
            Assert.True(System.Threading.Tasks.Task.Run(() => coll.TransformCollection(new[] { "a", "b" }, true)).Wait(5000));
            Assert.True(coll.SetEquals(new[] { "a", "b" }));
            // every copy of a value target lacks is removed
            coll = new List<string> { "x", "a", "x" };
            coll.TransformCollection(new[] { "a" }, true);
            Assert.Equal(new[] { "a" }, coll);

            var ints = new List<int> { 1, 2, 1, 3 };
            // ClearExcept keeps every copy of the given value.
            ints.ClearExcept(1);
            Assert.Equal(new[] { 1, 1 }, ints);
            // GetIndexMap maps each value to its index, and Except with one value drops all its
            // occurrences. Put overwrites an existing key, and Get returns default(int) 0 for a
            // missing key. Insert returns a new array with 9 at index 1.
            Assert.Equal(2, new[] { "p", "q", "r" }.GetIndexMap()["r"]);
            Assert.Equal(new[] { 1, 3 }, new[] { 1, 2, 3, 2 }.Except(2).ToArray());
            var dict = new Dictionary<string, int>();
            dict.Put("k", 1);
            dict.Put("k", 2);
            Assert.Equal(2, dict.Get("k"));
            Assert.Equal(0, dict.Get("none"));
            var added = new[] { 1, 2 }.Insert(9, 1);
            Assert.Equal(new[] { 1, 9, 2 }, added);

            // Equality comparers
            var byLength = new EqualityComparerByFunc<string>((a, b) => a.Length == b.Length, s => s.Length);
            // With a hash function given, "aa" and "bb" share length 2 and so one entry, giving 2
            // entries along with "ccc". Without one, GetHashCode throws NotSupportedException. Get
            // builds a comparer that compares by the selected key.
            Assert.Equal(2, new HashSet<string>(new[] { "aa", "bb", "ccc" }, byLength).Count);
            Assert.Throws<NotSupportedException>(() => new EqualityComparerByFunc<string>((a, b) => true).GetHashCode("x"));
            Assert.True(EqualityComparerByFunc<string>.Get(s => s.Length).Equals("ab", "cd"));
            // Case is ignored and null stays a separate member, so the set has 2 items. Null
            // compared with "a" is unequal.
            var ci = new HashSet<string>(new CaseInsensitiveStringComparer()) { "Hello", "HELLO", null };
            Assert.Equal(2, ci.Count);
            Assert.False(new CaseInsensitiveStringComparer().Equals(null, "a"));
            var s1 = new string('a', 2);
            var s2 = new string('a', 2);
            // Two separately built strings with the same text are different objects, so the
            // reference comparer finds them unequal.
            Assert.False(ReferenceEqualityComparer<string>.Instance.Equals(s1, s2));
            // Numbers of different types compare by value. Text against a number is unequal, null
            // against 0 is unequal, and equal DateTimes are equal.
            Assert.True(SpecificEqualityComparer.Instance.Equals(1, 1.0));
            Assert.True(SpecificEqualityComparer.Instance.Equals((byte)2, 2L));
            Assert.False(SpecificEqualityComparer.Instance.Equals("1", 1));
            Assert.False(SpecificEqualityComparer.Instance.Equals(null, 0));
            Assert.True(SpecificEqualityComparer.Instance.Equals(new DateTime(2026, 12, 13), new DateTime(2026, 12, 13)));
            // numbers it finds equal hash alike; chars compare by their code
            Assert.Single(new HashSet<object>(SpecificEqualityComparer.Instance) { 1, 1.0, 1L });
            Assert.True(SpecificEqualityComparer.Instance.Equals('a', 'a'));
            Assert.True(SpecificEqualityComparer.Instance.Equals('a', 97));
        }

        /// <summary>
        /// An IWrapper whose setter raises ItemChanged on every assignment. The tests below expect
        /// WrapperCollection to copy the new value back into its source.
        /// </summary>
        private class Wrapper : IWrapper<string>
        {
            private string _item;
            public event EventHandler ItemChanged;
            public string Item
            {
                get { return _item; }
                set
                {
                    _item = value;
                    if (ItemChanged != null) ItemChanged(this, EventArgs.Empty);
                }
            }
        }

        [Fact]
        public void ObservableCollectionsAndBinders_ResetSetEventsTwoWayBindersWrapperCollection()
        {
            // ObservableCollectionEx.Reset: one Reset notification, new contents
            var ex = new ObservableCollectionEx<int>(new[] { 1, 2 });
            var actions = new List<NotifyCollectionChangedAction>();
            var counts = new List<int>();
            // The handler records the count at event time, which shows the single Reset event
            // fires after all three new items are in.
            ex.CollectionChanged += (s, e) => { actions.Add(e.Action); counts.Add(ex.Count); };
            ex.Reset(new[] { 7, 8, 9 });
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
            Assert.Equal(3, Assert.Single(counts));
            Assert.Equal(new[] { 7, 8, 9 }, ex);
            // Reset with null empties the collection.
            ex.Reset(null);
            Assert.Empty(ex);

            // ObservableSet
            var set = new ObservableSet<string>();
            var events = new List<string>();
            set.ItemAdded += (s, e) => events.Add("+" + e.Item);
            set.ItemRemoved += (s, e) => events.Add("-" + e.Item + set.Count);
            // The expected events show ItemAdded raised for the duplicate "a" although Add returns
            // false. ItemRemoved is raised for "z" while the set still has 2 items, although
            // Remove returns false. Clear raises one ItemRemoved per item, with the count already
            // 0.
            Assert.True(set.Add("a"));
            Assert.False(set.Add("a"));
            set.AddRange(new[] { "b" });
            Assert.False(set.Remove("z"));
            set.Clear();
            Assert.Equal(new[] { "+a", "+a", "+b", "-z2", "-a0", "-b0" }, events);

            // ObservableCollectionBinder: both directions, with conversion
            var source = new ObservableCollection<int> { 1, 2 };
            // Converts each int to text for Target and parses text back to int for Source.
            var binder = new ObservableCollectionBinder<int, string>(source, i => i.ToString(), int.Parse);
            Assert.Equal(new[] { "1", "2" }, binder.Target);
            // Traced: {1,2} plus 3 gives {1,2,3}, moving index 0 to 2 gives {2,3,1}, and setting
            // index 0 gives {20,3,1}, mirrored as text.
            source.Add(3);
            source.Move(0, 2);
            source[0] = 20;
            Assert.Equal(new[] { "20", "3", "1" }, binder.Target);
            // The other direction: {20,3,1} loses index 1 to become {20,1}, gets 5 at the front
            // for {5,20,1}, and index 2 becomes 10, giving {5,20,10}.
            binder.Target.RemoveAt(1);
            binder.Target.Insert(0, "5");
            binder.Target[2] = "10";
            Assert.Equal(new[] { 5, 20, 10 }, source);
            // Replacing Source rebuilds Target from the new collection, and the old source's later
            // Add is no longer followed.
            binder.Source = new ObservableCollection<int> { 42 };
            source.Add(99);
            Assert.Equal(new[] { "42" }, binder.Target);
            // with no source yet, target edits are kept until a source replaces them
            var loose = new ObservableCollectionBinder<string, string>(s => s.ToUpper(), s => s.ToLower());
            loose.Target.Add("Q");
            loose.Source = new ObservableCollection<string> { "a" };
            Assert.Equal(new[] { "A" }, loose.Target);

            // ReadOnlyObservableCollectionBinder follows the source one way
            var inner = new ObservableCollectionEx<int> { 1 };
            var roBinder = new ReadOnlyObservableCollectionBinder<int, int>(new ReadOnlyObservableCollection<int>(inner), i => i * 10);
            // Traced: {1} plus 2 gives {1,2}, removing index 0 gives {2}, inserting 3 at 0 gives
            // {3,2}, and setting index 1 gives {3,4}, each times ten.
            inner.Add(2);
            inner.RemoveAt(0);
            inner.Insert(0, 3);
            inner[1] = 4;
            Assert.Equal(new[] { 30, 40 }, roBinder.Target);
            // A Reset from ObservableCollectionEx makes the binder rebuild Target from the whole
            // new contents.
            inner.Reset(new[] { 5, 6 });
            Assert.Equal(new[] { 50, 60 }, roBinder.Target);

            // WrapperCollection: wrappers follow the source and write item changes back
            var items = new ObservableCollection<string> { "a", "b" };
            var wrappers = new WrapperCollection<string>(items, s => new Wrapper { Item = s });
            Assert.Equal(new[] { "a", "b" }, wrappers.Target.Select(w => w.Item));
            // Setting a wrapper's Item writes the value into the source at that wrapper's
            // position, and the wrapper made for the added "c" does the same.
            wrappers.Target[1].Item = "B";
            Assert.Equal(new[] { "a", "B" }, items);
            items.Add("c");
            wrappers.Target[2].Item = "C";
            Assert.Equal(new[] { "a", "B", "C" }, items);
            var removed = wrappers.Target[0];
            items.RemoveAt(0);
            // A wrapper whose item was removed from the source no longer writes back, so "gone"
            // changes nothing.
            removed.Item = "gone";
            Assert.Equal(new[] { "B", "C" }, items);
            // Adding and removing wrappers in Target adds and removes the matching source items:
            // {B,C} gains d and loses B, giving {C,d}. The added wrapper writes back as well.
            wrappers.Target.Add(new Wrapper { Item = "d" });
            wrappers.Target.RemoveAt(0);
            Assert.Equal(new[] { "C", "d" }, items);
            wrappers.Target[1].Item = "D";
            Assert.Equal("D", items[1]);
        }

        /// <summary>
        /// Raises one Remove event for several items, as range-capable collections do.
        /// </summary>
        private class RangeCollection<T> : ObservableCollection<T>
        {
            public RangeCollection(IEnumerable<T> items) : base(items) { }

            public void RemoveRange(int index, int count)
            {
                // The removed items are captured before Items changes. Items is edited directly,
                // so no per-item events fire, and the single Remove event then lists all of them
                // at the start index.
                var removed = this.Skip(index).Take(count).ToList();
                for (int i = 0; i < count; i++)
                    Items.RemoveAt(index);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
            }
        }

        [Fact]
        public void Binders_MultiItemRemoveFromSource_RemovesEveryItemAtTheStartingIndex()
        {
            var source = new RangeCollection<string>(new[] { "a", "b", "c", "d" });
            var binder = new ObservableCollectionBinder<string, string>(source, s => s.ToUpper(), s => s.ToLower());
            var roBinder = new ReadOnlyObservableCollectionBinder<string, string>(new ReadOnlyObservableCollection<string>(source), s => s.ToUpper());
            var wrappers = new WrapperCollection<string>(source, s => new Wrapper { Item = s });
            // Removing b and c at index 1 must take both items out of each target, leaving only
            // the first and last.
            source.RemoveRange(1, 2);
            Assert.Equal(new[] { "A", "D" }, binder.Target);
            Assert.Equal(new[] { "A", "D" }, roBinder.Target);
            Assert.Equal(new[] { "a", "d" }, wrappers.Target.Select(w => w.Item));
        }
    }
}
