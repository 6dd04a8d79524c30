/*
 * Implements the non-generic IList on top of a List<object> held in m_list, so most members either
 * forward straight to that list or add argument checks around it. The constructors differ only in
 * how m_list is first filled: empty, presized, copied from another ArrayList, or copied from any
 * ICollection. Sort and BinarySearch adapt a non-generic IComparer through the nested
 * ObjectComparerWrapper, and InsertRange and AddRange pass a collection through IEnumerableWrapper
 * first. The static methods near the end give callers that hold only long handles access to the
 * same members: each turns the instance handle back into an ArrayList, reads its arguments from a
 * slot array and returns the result as a handle.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using WinRTBridge;

namespace System.Collections
{
    /// <summary>
    /// Holds no state beyond m_list; IsReadOnly and IsFixedSize are always false and no member
    /// takes a lock.
    /// </summary>
    public class ArrayList : IList
    {
        /// <summary>
        /// Backing list that keeps the elements in index order; List&lt;object&gt; accepts null and
        /// duplicate entries, so this class does too.
        /// </summary>
        private List<object> m_list;

        public ArrayList()
        {
            m_list = new List<object>();
        }

        public ArrayList(ArrayList other)
        {
            // Copies the element references of other into a new list, so later adds or removes on
            // either list do not affect the other, while the element objects themselves stay
            // shared; a null other throws NullReferenceException when other.m_list is read.
            m_list = new List<object>(other.m_list);
        }

        public ArrayList(ICollection values)
        {
            // Presizes to values.Count and then fills through the non-generic enumerator, because
            // List<object> cannot take a plain ICollection as its source; the elements keep the
            // collection's enumeration order.
            m_list = new List<object>(values.Count);

            IEnumerator en = values.GetEnumerator();

            while (en.MoveNext())
            {
                m_list.Add(en.Current);
            }
        }

        public ArrayList(int capacity)
        {
            // Capacity only reserves space and Count stays 0; a negative capacity throws
            // ArgumentOutOfRangeException from List<object>.
            m_list = new List<object>(capacity);
        }

        protected internal ArrayList(UIntPtr dummy)
        {
        }

        public IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        /// <summary>
        /// Checks run in this order: null array, negative index, multidimensional array, index past
        /// the end, then room for Count elements. With array.Length 0 the index-past-end check is
        /// skipped, so an empty list copied to an empty array at index 0 passes every check, while
        /// a non-empty list then fails the room check.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (array.Rank > 1)
            {
                throw new ArgumentException("array is multidimensional");
            }

            if (array.Length > 0 && index >= array.Length)
            {
                throw new ArgumentException("index is equal to or greater than array.Length");
            }

            // Example: array.Length 5, index 3 and Count 3 give 3 + 3 = 6 > 5, so
            // ArgumentException is thrown before anything is copied; with Count 2 the sum is 5 and
            // slots 3 and 4 are filled.
            if (index + Count > array.Length)
            {
                throw new ArgumentException("Not enough room from index to end of array for this Hashtable");
            }

            // Elements go through Array.SetValue, so a typed target array throws
            // InvalidCastException at the first element it cannot hold, after the earlier elements
            // are already written.
            IEnumerator enumerator = GetEnumerator();
            int i = index;
            while (enumerator.MoveNext())
            {
                array.SetValue(enumerator.Current, i++);
            }
        }

        /// <summary>
        /// Setting a value below Count throws ArgumentOutOfRangeException from List&lt;object&gt;;
        /// a larger value only grows the reserved storage.
        /// </summary>
        public int Capacity
        {
            get
            {
                return m_list.Capacity;
            }
            set
            {
                m_list.Capacity = value;
            }
        }

        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        /// <summary>
        /// Returns the list itself, so code that locks on SyncRoot locks the same object as code
        /// that locks the ArrayList; IsSynchronized is false because no member here takes that
        /// lock.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public int Add(object value)
        {
            m_list.Add(value);
            // The new element's index, read after the add: a list that held 2 elements returns 2.
            return m_list.Count - 1;
        }

        /// <summary>
        /// Matching uses Equals through List&lt;object&gt;, so a null value finds a stored null.
        /// </summary>
        public bool Contains(object value)
        {
            return m_list.Contains(value);
        }

        public void Clear()
        {
            m_list.Clear();
        }

        public virtual int IndexOf(object value)
        {
            return m_list.IndexOf(value);
        }

        /// <summary>
        /// Searches from startIndex to the end and returns -1 when nothing matches; a startIndex
        /// greater than Count throws ArgumentOutOfRangeException. Example: for [a, b, a], value a
        /// and startIndex 1 the result is 2.
        /// </summary>
        public virtual int IndexOf(object value, int startIndex)
        {
            return m_list.IndexOf(value, startIndex);
        }

        /// <summary>
        /// Searches only count elements starting at startIndex; startIndex + count must not pass
        /// Count.
        /// </summary>
        public virtual int IndexOf(object value, int startIndex, int count)
        {
            return m_list.IndexOf(value, startIndex, count);
        }

        /// <summary>
        /// index may equal Count, which appends; a larger index throws ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, object value)
        {
            m_list.Insert(index, value);
        }

        /// <summary>
        /// Removes only the first matching element and does nothing when none matches.
        /// </summary>
        public void Remove(object value)
        {
            m_list.Remove(value);
        }

        public void RemoveAt(int index)
        {
            m_list.RemoveAt(index);
        }

        public virtual void RemoveRange(int index, int count)
        {
            m_list.RemoveRange(index, count);
        }

        /// <summary>
        /// Valid indexes are 0 to Count - 1 for both get and set, so the setter cannot append; Add
        /// does that.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return m_list[index];
            }
            set
            {
                m_list[index] = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shallow copy through the copy constructor: a new backing list that holds the same
        /// element references.
        /// </summary>
        public object Clone()
        {
            return new ArrayList(this);
        }

        /// <summary>
        /// Always a new array sized to Count, so an empty list yields a zero-length array.
        /// </summary>
        public object[] ToArray()
        {
            object[] toReturn = new object[m_list.Count];

            m_list.CopyTo(toReturn, 0);

            return toReturn;
        }
        
        /// <summary>
        /// Builds an array of elementType and copies through an intermediate object[]; Array.Copy
        /// casts each element and throws InvalidCastException when one cannot be stored as
        /// elementType. Example: [1, 2] with typeof(int) gives an int[] holding 1 and 2.
        /// </summary>
        public Array ToArray(Type elementType)
        {
            Array toReturn = Array.CreateInstance(elementType, m_list.Count);
            Array.Copy(m_list.ToArray(), toReturn, m_list.Count);
            return toReturn;
        }

        /// <summary>
        /// Uses the default comparer, so every element must be comparable with the others;
        /// otherwise List&lt;object&gt;.Sort throws InvalidOperationException.
        /// </summary>
        public void Sort()
        {
            m_list.Sort();
        }

        public ArrayList GetRange(int index, int count)
        {
            // The List<object> from m_list.GetRange binds to the ICollection constructor, so its
            // elements are copied once more and the result is an independent list rather than a
            // view of this one.
            return new ArrayList(m_list.GetRange(index, count));
        }

        public void Reverse()
        {
            m_list.Reverse();
        }

        public void Sort(IComparer comparer)
        {
            // A null comparer is passed on as null so List<object> falls back to its default
            // comparer; any other comparer is adapted by ObjectComparerWrapper.
            m_list.Sort(comparer != null ? new ObjectComparerWrapper(comparer) : null);
        }

        public void InsertRange(int index, ICollection c)
        {
            // The collection's items are first gathered into a new List<object> through
            // IEnumerableWrapper and then inserted as one block at index; index may equal Count.
            m_list.InsertRange(index, new List<object>(new IEnumerableWrapper(c)));
        }

        public void AddRange(ICollection c)
        {
            // Inserting at Count appends the items after the last element.
            InsertRange(m_list.Count, c);
        }

        public virtual int BinarySearch(object value)
        {
            // The list must already be sorted by the comparer in use; the result is the match
            // index or, when the value is absent, the bitwise complement of its insertion point.
            // Example: [1, 3, 5] searched for 4 returns ~2, which is -3.
            return BinarySearch(0, Count, value, null);
        }

        public virtual int BinarySearch(Object value, IComparer comparer)
        {
            return BinarySearch(0, Count, value, comparer);
        }

        public virtual int BinarySearch(int index, int count, object value, IComparer comparer)
        {
            // index and count bound the searched range as in List<object>.BinarySearch, and a null
            // comparer again selects the default.
            return m_list.BinarySearch(index, count, value, comparer != null ? new ObjectComparerWrapper(comparer) : null);
        }

      /// <summary>
      /// Static entry points that take an instance handle and a pointer to 64-bit argument slots:
      /// object arguments are handles turned back into objects with GCHandleToObject, int arguments
      /// are read as the int at the start of their slot, results of any type go through
      /// ObjectToGCHandle, and members with no result return -1.
      /// </summary>
      static public unsafe long bex(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Add(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bey(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).AddRange((ICollection)GCHandledObjects.GCHandleToObject(*args)); return -1; }
      static public unsafe long bez(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).BinarySearch(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bfa(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).BinarySearch(GCHandledObjects.GCHandleToObject(*args), (IComparer)GCHandledObjects.GCHandleToObject(*(args + 1)))); }
      /// <summary>
      /// Slot order follows the parameter list: index, count, value handle, comparer handle.
      /// </summary>
      static public unsafe long bfb(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).BinarySearch(*(int*)args, *(int*)(args + 1), GCHandledObjects.GCHandleToObject(*(args + 2)), (IComparer)GCHandledObjects.GCHandleToObject(*(args + 3)))); }
      static public unsafe long bfc(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Clear(); return -1; }
      static public unsafe long bfd(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Clone()); }
      static public unsafe long bfe(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Contains(GCHandledObjects.GCHandleToObject(*args))); }
      /// <summary>
      /// Slot 0 holds the array handle and slot 1 the start index.
      /// </summary>
      static public unsafe long bff(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).CopyTo((Array)GCHandledObjects.GCHandleToObject(*args), *(int*)(args + 1)); return -1; }
      static public unsafe long bfg(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Capacity); }
      static public unsafe long bfh(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Count); }
      static public unsafe long bfi(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IsFixedSize); }
      static public unsafe long bfj(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IsReadOnly); }
      static public unsafe long bfk(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IsSynchronized); }
      static public unsafe long bfl(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance))[*(int*)args]); }
      static public unsafe long bfm(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).SyncRoot); }
      static public unsafe long bfn(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).GetEnumerator()); }
      static public unsafe long bfo(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).GetRange(*(int*)args, *(int*)(args + 1))); }
      static public unsafe long bfp(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IndexOf(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bfq(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IndexOf(GCHandledObjects.GCHandleToObject(*args), *(int*)(args + 1))); }
      static public unsafe long bfr(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).IndexOf(GCHandledObjects.GCHandleToObject(*args), *(int*)(args + 1), *(int*)(args + 2))); }
      static public unsafe long bfs(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Insert(*(int*)args, GCHandledObjects.GCHandleToObject(*(args + 1))); return -1; }
      static public unsafe long bft(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).InsertRange(*(int*)args, (ICollection)GCHandledObjects.GCHandleToObject(*(args + 1))); return -1; }
      static public unsafe long bfu(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Remove(GCHandledObjects.GCHandleToObject(*args)); return -1; }
      static public unsafe long bfv(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).RemoveAt(*(int*)args); return -1; }
      static public unsafe long bfw(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).RemoveRange(*(int*)args, *(int*)(args + 1)); return -1; }
      static public unsafe long bfx(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Reverse(); return -1; }
      /// <summary>
      /// Setter form of Capacity: slot 0 holds the new capacity.
      /// </summary>
      static public unsafe long bfy(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Capacity = *(int*)args; return -1; }
      /// <summary>
      /// Indexer setter: slot 0 holds the index and slot 1 the value handle.
      /// </summary>
      static public unsafe long bfz(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance))[*(int*)args] = GCHandledObjects.GCHandleToObject(*(args + 1)); return -1; }
      static public unsafe long bga(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Sort(); return -1; }
      static public unsafe long bgb(long instance, long* args) { ((ArrayList)GCHandledObjects.GCHandleToObject(instance)).Sort((IComparer)GCHandledObjects.GCHandleToObject(*args)); return -1; }
      static public unsafe long bgc(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).ToArray()); }
      static public unsafe long bgd(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((ArrayList)GCHandledObjects.GCHandleToObject(instance)).ToArray((Type)GCHandledObjects.GCHandleToObject(*args))); }

        /// <summary>
        /// Adapts a non-generic IComparer to IComparer&lt;object&gt; so that
        /// List&lt;object&gt;.Sort and BinarySearch can use it.
        /// </summary>
        private sealed class ObjectComparerWrapper : IComparer<object>
        {
            /// <summary>
            /// The caller's comparer; Sort and BinarySearch pass null on directly instead of
            /// wrapping it, so it is never null here.
            /// </summary>
            private readonly IComparer m_comparer;

            public ObjectComparerWrapper(IComparer comparer)
            {
                m_comparer = comparer;
            }

            /// <summary>
            /// Returns the wrapped comparer's result unchanged, including for null arguments.
            /// </summary>
            public int Compare(object x, object y)
            {
                return m_comparer.Compare(x, y);
            }
        }


    }
}
