/*
 * Exercises an ArrayList and Hashtable taken from the aliased SystemCollections assembly. Each
 * test reaches some entries through Bridge.Call, with arguments wrapped by H, and others through
 * the ordinary members, then checks the contents both routes leave behind. Every test builds its
 * own collections, so no state is shared between tests. Expected contents are traced from each
 * earlier step.
 */
extern alias SystemCollections;

using System;
using System.Collections;
using Xunit;
using static Tests.Bridge;
using ArrayList = SystemCollections::System.Collections.ArrayList;
using Hashtable = SystemCollections::System.Collections.Hashtable;

namespace Tests
{
    public unsafe class SystemCollectionsTests
    {
        /// <summary>
        /// Reverses the order by letting y compare itself to x, so y must implement IComparable.
        /// The same comparer type sorts and searches, so the search sees the order the sort made.
        /// </summary>
        private sealed class Descending : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((IComparable)y).CompareTo(x);
            }
        }

        [Fact]
        public void ArrayListAddsInsertsAndRemovesThroughTheBridge()
        {
            var list = new ArrayList();
            // The list starts empty, so appending "b" reports index 0. The next calls give b,c,d,
            // then a,b,c,d after "a" goes in at 0, then e,f inserted at index 4, which is how the
            // list reaches a to f.
            Assert.Equal(0, Call(ArrayList.bex, list, H("b")));
            Call(ArrayList.bey, list, H(new[] { "c", "d" }));
            Call(ArrayList.bfs, list, 0, H("a"));
            Call(ArrayList.bft, list, 4, H(new ArrayList(new[] { "e", "f" })));

            Assert.Equal(new object[] { "a", "b", "c", "d", "e", "f" }, list.ToArray());
            // "c" sits at index 2, and the range starting at 1 with count 2 is b,c.
            Assert.Equal(2, Call(ArrayList.bfp, list, H("c")));
            Assert.Equal(new object[] { "b", "c" }, ((ArrayList)Call(ArrayList.bfo, list, 1, 2)).ToArray());

            // Remove by value leaves b..f, RemoveAt(0) leaves c,d,e,f, and RemoveRange(0, 2)
            // leaves e,f.
            list.Remove("a");
            list.RemoveAt(0);
            list.RemoveRange(0, 2);
            Assert.Equal(new object[] { "e", "f" }, list.ToArray());

            // Appending the list to itself must copy only the two items present when the call
            // starts, giving four items rather than growing without end.
            Call(ArrayList.bey, list, H(list));
            Assert.Equal(new object[] { "e", "f", "e", "f" }, list.ToArray());
            var pair = new ArrayList(new[] { "a", "b" });
            // Inserting a list into itself at index 1 checks the overlapping move: a,b must be
            // read before b shifts right, giving a,a,b,b.
            Call(ArrayList.bft, pair, 1, H(pair));
            Assert.Equal(new object[] { "a", "a", "b", "b" }, pair.ToArray());
        }

        [Fact]
        public void ArrayListSortsWithAndWithoutAComparerAndSearches()
        {
            var list = new ArrayList(new[] { 3, 1, 2 });
            list.Sort();
            Assert.Equal(new object[] { 1, 2, 3 }, list.ToArray());
            // In 1,2,3 the value 3 is found at index 2, and an absent value gives a negative
            // result.
            Assert.Equal(2, list.BinarySearch(3));
            Assert.True(list.BinarySearch(4) < 0);

            list.Sort(new Descending());
            Assert.Equal(new object[] { 3, 2, 1 }, list.ToArray());
            // Searching the descending list needs the same comparer, and then 3 is at index 0.
            Assert.Equal(0, list.BinarySearch(3, new Descending()));

            // A null comparer falls back to each element's own CompareTo, which restores ascending
            // order.
            list.Sort(null);
            Assert.Equal(new object[] { 1, 2, 3 }, list.ToArray());
        }

        [Fact]
        public void ArrayListCopiesClonesAndConvertsToArrays()
        {
            var list = new ArrayList(new[] { 1, 2 });
            var target = new object[3];
            // Copying at offset 1 leaves slot 0 at its default, null.
            list.CopyTo(target, 1);
            Assert.Equal(new object[] { null, 1, 2 }, target);
            // Passing typeof(int) yields a typed int[], so the cast succeeds.
            Assert.Equal(new[] { 1, 2 }, (int[])list.ToArray(typeof(int)));

            // The clone has its own storage: adding to it leaves the original at two items.
            var clone = (ArrayList)list.Clone();
            clone.Add(3);
            Assert.Equal(2, list.Count);
            Assert.Equal(3, clone.Count);
        }

        [Fact]
        public void CopyToChecksItsArguments()
        {
            var list = new ArrayList(new[] { 1, 2, 3 });
            Assert.Throws<ArgumentNullException>(() => list.CopyTo(null, 0));
            // Each call breaks one rule: a negative index, a two-dimensional target, an index
            // equal to the length with three items still to copy, and index 3, which leaves two
            // slots for three items.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.CopyTo(new object[5], -1));
            Assert.Throws<ArgumentException>(() => list.CopyTo(new object[2, 2], 0));
            Assert.Throws<ArgumentException>(() => list.CopyTo(new object[5], 5));
            Assert.Throws<ArgumentException>(() => list.CopyTo(new object[5], 3));
            // An empty list copies into an empty array at index 0 without error, so the room check
            // counts items rather than rejecting an index at the end.
            new ArrayList().CopyTo(new object[0], 0);

            var table = new Hashtable();
            table.Add("a", 1);
            table.Add("b", 2);
            // Two entries copied from index 1 need three slots, but the target has two.
            Assert.Throws<ArgumentException>(() => table.CopyTo(new DictionaryEntry[2], 1));
            Assert.Throws<ArgumentNullException>(() => table.CopyTo(null, 0));
        }

        [Fact]
        public void HashtableAddsReadsAndRemovesThroughTheBridge()
        {
            var table = new Hashtable();
            // The later assertions show the first entry adds a key, while the second replaces an
            // existing one, leaving "two" mapped to 22. Add at the end still rejects that key.
            Call(Hashtable.bge, table, H("one"), H(1));
            Call(Hashtable.bgw, table, H("two"), H(2));
            Call(Hashtable.bgw, table, H("two"), H(22));

            Assert.Equal(22, Call(Hashtable.bgp, table, H("two")));
            // A missing key reads as null rather than throwing.
            Assert.Null(table["three"]);
            Assert.Equal(true, Call(Hashtable.bgi, table, H("one")));
            Assert.Equal(true, Call(Hashtable.bgj, table, H(22)));
            // With the default comparer, the reported hash equals the key's own GetHashCode.
            Assert.Equal("two".GetHashCode(), Call(Hashtable.bgu, table, H("two")));

            Call(Hashtable.bgv, table, H("one"));
            Assert.False(table.ContainsKey("one"));
            Assert.Single(table);
            Assert.Throws<ArgumentException>(() => table.Add("two", 3));
        }

        [Fact]
        public void HashtableEnumeratesAndCopiesEntries()
        {
            var table = new Hashtable();
            table["a"] = 1;
            table["b"] = 2;

            var seen = new Hashtable();
            // Casting to IEnumerable selects the non-generic enumerator, whose items are
            // DictionaryEntry values.
            foreach (DictionaryEntry entry in (IEnumerable)table)
            {
                seen[entry.Key] = entry.Value;
            }
            Assert.Equal(2, seen["b"]);

            var target = new DictionaryEntry[3];
            // Entry order is not fixed, so the test only checks that a copied entry appears
            // somewhere past offset 1.
            table.CopyTo(target, 1);
            Assert.Contains(new DictionaryEntry("a", 1), target);
        }

        [Fact]
        public void CloneKeepsTheComparer()
        {
            var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            table.Add("Key", 1);

            var clone = (Hashtable)table.Clone();

            // The clone must keep the OrdinalIgnoreCase comparer for "KEY" to match the stored
            // "Key", and GetHash must use that comparer's hash.
            Assert.True(clone.ContainsKey("KEY"));
            Assert.Equal(StringComparer.OrdinalIgnoreCase.GetHashCode("key"), clone.GetHash("KEY"));
            // The copy made from the synchronized wrapper still matches "KEY", so the
            // case-insensitive comparison carries through the wrapper into the copy.
            var copy = new Hashtable(Hashtable.Synchronized(table));
            Assert.Equal(1, copy["KEY"]);
            // With case-insensitive hashing and comparing, "kEY" collides with the copied "Key",
            // so Add throws.
            Assert.Throws<ArgumentException>(() => new Hashtable(table, CaseInsensitiveHashCodeProvider.DefaultInvariant, CaseInsensitiveComparer.DefaultInvariant).Add("kEY", 2));
        }

        [Fact]
        public void SynchronizedWrapsTheSameTable()
        {
            var table = new Hashtable();
            // The entry is called with a null target, and writes through the returned wrapper land
            // in the original table.
            var synchronized = (Hashtable)Call(Hashtable.bgx, null, H(table));

            synchronized["a"] = 1;

            Assert.True(synchronized.IsSynchronized);
            Assert.Equal(1, table["a"]);
            // The clone stays synchronized but is a snapshot: "b", added after cloning, is absent
            // from it.
            var clone = (Hashtable)synchronized.Clone();
            synchronized["b"] = 2;
            Assert.True(clone.IsSynchronized);
            Assert.Equal(1, clone["a"]);
            Assert.False(clone.ContainsKey("b"));
        }
    }
}
