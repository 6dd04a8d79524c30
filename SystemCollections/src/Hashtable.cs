/*
 * Implements the non-generic IDictionary over a Dictionary<object, object> in m_dict, with some
 * behaviour changed on the way: the indexer returns null for a missing key and its setter adds or
 * replaces, enumeration yields DictionaryEntry values through the nested Enumerator, and key
 * equality can come from an IEqualityComparer or from an IHashCodeProvider and IComparer pair,
 * each adapted by a wrapper type. Synchronized returns a SynchronizedHashtable that keeps the
 * original table in m_table and forwards its overridden members to it under a lock on the wrapper.
 * Because a wrapper's own m_dict stays empty, the copy constructor first unwraps any wrappers to
 * reach the table that holds the data. The static methods let callers holding long handles reach
 * these members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WinRTBridge;
using WinRTLegacy;

namespace System.Collections
{
    public class Hashtable : IDictionary
    {
        /// <summary>
        /// Adapts the dictionary's enumerator; Current returns Entry, so plain IEnumerator users
        /// such as foreach over the table see DictionaryEntry values rather than KeyValuePair
        /// pairs.
        /// </summary>
        private class Enumerator : IDictionaryEnumerator
        {
            private readonly IDictionaryEnumerator enumerator;

            /// <summary>
            /// Receives the dictionary's struct enumerator boxed as IDictionaryEnumerator, so
            /// MoveNext and Reset all act on that one boxed copy held in the field.
            /// </summary>
            public Enumerator(IDictionaryEnumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public DictionaryEntry Entry
            {
                get
                {
                    return enumerator.Entry;
                }
            }

            public object Key
            {
                get
                {
                    return enumerator.Key;
                }
            }

            public object Value
            {
                get
                {
                    return enumerator.Value;
                }
            }

            public object Current
            {
                get
                {
                    return Entry;
                }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }
        }

        /// <summary>
        /// Holds the pairs of a plain Hashtable; its Comparer decides key equality and hashing and
        /// is carried over by the copy constructor, while a SynchronizedHashtable leaves its own
        /// copy empty.
        /// </summary>
        private Dictionary<object, object> m_dict;

        public Hashtable()
        {
            m_dict = new Dictionary<object, object>();
        }

        public Hashtable(int capacity)
        {
            m_dict = new Dictionary<object, object>(capacity);
        }

        public Hashtable(Hashtable other)
        {
            // Follows m_table through nested wrappers until it reaches the table that holds the
            // data; Synchronized(Synchronized(t)) takes two steps to reach t.
            while (other is SynchronizedHashtable)
            {
                other = ((SynchronizedHashtable)other).m_table;
            }
            // Copies the pairs into a new dictionary with the same comparer, so the copy compares
            // keys as the source does; the key and value objects themselves are shared.
            m_dict = new Dictionary<object, object>(other.m_dict, other.m_dict.Comparer);
        }

        public Hashtable(IEqualityComparer comparer)
        {
            m_dict = new Dictionary<object, object>(new EqualityComparerWrapper(comparer));
        }

        public Hashtable(int capacity, IEqualityComparer comparer)
        {
            m_dict = new Dictionary<object, object>(capacity, new EqualityComparerWrapper(comparer));
        }

        public Hashtable(IDictionary d, IHashCodeProvider hcp, IComparer comparer)
            : this(d.Count, hcp,comparer)
        {
            // Each key of d goes through Add, so two keys of d that the new comparer treats as
            // equal throw ArgumentException from Dictionary.Add.
            foreach (object key in d.Keys)
            {
                Add(key, d[key]);
            }
        }

        public Hashtable(int capacity, IHashCodeProvider hcp, IComparer comparer)
        {
            // The hash code provider and comparer are combined by IComparerEqualityWrapper into
            // the dictionary's single equality comparer.
            m_dict = new Dictionary<object, object>(capacity, new IComparerEqualityWrapper(hcp, comparer));
        }

        protected internal Hashtable(UIntPtr dummy)
        {
        }

        /// <summary>
        /// Gives the same result as ContainsKey; a null key throws ArgumentNullException from
        /// Dictionary.
        /// </summary>
        public virtual bool Contains(object key)
        {
            return m_dict.ContainsKey(key);
        }

        public virtual bool ContainsKey(object key)
        {
            return m_dict.ContainsKey(key);
        }

        /// <summary>
        /// Scans every value with default equality, so it takes time linear in Count.
        /// </summary>
        public virtual bool ContainsValue(object value)
        {
            return m_dict.ContainsValue(value);
        }

        /// <summary>
        /// Throws ArgumentException when the key is already present; the indexer setter replaces
        /// instead.
        /// </summary>
        public virtual void Add(object key, object value)
        {
            m_dict.Add(key, value);
        }

        public virtual void Clear()
        {
            m_dict.Clear();
        }

        public virtual IDictionaryEnumerator GetEnumerator()
        {
            return new Enumerator(m_dict.GetEnumerator());
        }

        public virtual void Remove(object key)
        {
            m_dict.Remove(key);
        }

        public virtual object this[object key]
        {
            get
            {
                // A missing key returns null, so a null result does not tell a missing key from
                // one stored with a null value.
                if (m_dict.ContainsKey(key))
                {
                    return m_dict[key];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Adds the key when it is missing and replaces the value otherwise, so unlike Add
                // this never throws for an existing key.
                if (m_dict.ContainsKey(key))
                {
                    m_dict[key] = value;
                }
                else
                {
                    m_dict.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Returns the dictionary's live key collection, so later changes to the table show through
        /// it.
        /// </summary>
        public virtual ICollection Keys
        {
            get
            {
                return m_dict.Keys;
            }
        }

        public virtual ICollection Values
        {
            get
            {
                return m_dict.Values;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Routes non-generic enumeration through the virtual GetEnumerator, so a derived class
        /// such as SynchronizedHashtable supplies the enumerator here too.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Same argument checks as ArrayList.CopyTo, but each slot receives a DictionaryEntry, so
        /// the array must be able to hold that type, for example object[] or DictionaryEntry[].
        /// </summary>
        public virtual void CopyTo(Array array, int index)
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

            // Example: a table of 3 pairs copied to an array of length 4 at index 2 needs 2 + 3 =
            // 5 slots, so it throws before writing anything.
            if (index + Count > array.Length)
            {
                throw new ArgumentException("Not enough room from index to end of array for this Hashtable");
            }

            IDictionaryEnumerator enumerator = GetEnumerator();
            int i = index;
            while (enumerator.MoveNext())
            {
                // Entries are written in the dictionary's enumeration order, starting at slot
                // index.
                array.SetValue(enumerator.Entry, i++);
            }
        }

        public virtual int Count
        {
            get
            {
                return m_dict.Count;
            }
        }

        /// <summary>
        /// Returns the table itself; IsSynchronized is false because no member of Hashtable locks
        /// it.
        /// </summary>
        public virtual object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public virtual bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shallow copy through the copy constructor that keeps the comparer; SynchronizedHashtable
        /// overrides this to copy its inner table instead.
        /// </summary>
        public virtual object Clone()
        {
            return new Hashtable(this);
        }

        /// <summary>
        /// Hashes the key through the table's comparer, whether or not the key is stored.
        /// </summary>
        internal virtual int GetHash(object key)
        {
            return m_dict.Comparer.GetHashCode(key);
        }

        /// <summary>
        /// Wraps table without copying it, so writes through the wrapper and direct writes to table
        /// reach the same data, and only calls made through the wrapper take its lock.
        /// </summary>
        public static Hashtable Synchronized(Hashtable table)
        {
            return new SynchronizedHashtable(table);
        }

      /// <summary>
      /// Same calling scheme as the ArrayList entry points: handles in 64-bit slots, ints read from
      /// the start of a slot, results returned as handles, and -1 for members with no result.
      /// </summary>
      static public unsafe long bge(long instance, long* args) { ((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Add(GCHandledObjects.GCHandleToObject(*args), GCHandledObjects.GCHandleToObject(*(args + 1))); return -1; }
      static public unsafe long bgf(long instance, long* args) { ((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Clear(); return -1; }
      static public unsafe long bgg(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Clone()); }
      static public unsafe long bgh(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Contains(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bgi(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).ContainsKey(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bgj(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).ContainsValue(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bgk(long instance, long* args) { ((Hashtable)GCHandledObjects.GCHandleToObject(instance)).CopyTo((Array)GCHandledObjects.GCHandleToObject(*args), *(int*)(args + 1)); return -1; }
      static public unsafe long bgl(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Count); }
      static public unsafe long bgm(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).IsFixedSize); }
      static public unsafe long bgn(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).IsReadOnly); }
      static public unsafe long bgo(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).IsSynchronized); }
      static public unsafe long bgp(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance))[GCHandledObjects.GCHandleToObject(*args)]); }
      static public unsafe long bgq(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Keys); }
      static public unsafe long bgr(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).SyncRoot); }
      static public unsafe long bgs(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Values); }
      static public unsafe long bgt(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).GetEnumerator()); }
      static public unsafe long bgu(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((Hashtable)GCHandledObjects.GCHandleToObject(instance)).GetHash(GCHandledObjects.GCHandleToObject(*args))); }
      static public unsafe long bgv(long instance, long* args) { ((Hashtable)GCHandledObjects.GCHandleToObject(instance)).Remove(GCHandledObjects.GCHandleToObject(*args)); return -1; }
      /// <summary>
      /// Uses the indexer setter, so an existing key is replaced instead of throwing.
      /// </summary>
      static public unsafe long bgw(long instance, long* args) { ((Hashtable)GCHandledObjects.GCHandleToObject(instance))[GCHandledObjects.GCHandleToObject(*args)] = GCHandledObjects.GCHandleToObject(*(args + 1)); return -1; }
      /// <summary>
      /// Static member call: instance is ignored and the table to wrap comes from slot 0.
      /// </summary>
      static public unsafe long bgx(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(Synchronized((Hashtable)GCHandledObjects.GCHandleToObject(*args))); }
      /// <summary>
      /// Calls the explicit IEnumerable implementation, which yields the same Enumerator as bgt.
      /// </summary>
      static public unsafe long bgy(long instance, long* args) { return GCHandledObjects.ObjectToGCHandle(((IEnumerable)(Hashtable)GCHandledObjects.GCHandleToObject(instance)).GetEnumerator()); }
    }



    /// <summary>
    /// Forwards each member to m_table under lock(this). The base m_dict is the empty dictionary
    /// that the implicit base() makes and is never used, so every member used through this type
    /// must be overridden here, and the copy constructor reads m_table.
    /// </summary>
    internal class SynchronizedHashtable : Hashtable
    {
        /// <summary>
        /// The table that most overridden members forward to; it is shared with whoever passed it
        /// to Synchronized.
        /// </summary>
        internal Hashtable m_table;

        /// <summary>
        /// table is stored as given; passing another SynchronizedHashtable nests wrappers, each
        /// locking on itself.
        /// </summary>
        public SynchronizedHashtable(Hashtable table)
        {
            m_table = table;
        }

        public override bool Contains(object key)
        {
            lock (this)
            {
                // Calls ContainsKey on the inner table, which gives the same result as its
                // Contains.
                return m_table.ContainsKey(key);
            }
        }

        public override bool ContainsKey(object key)
        {
            lock (this)
            {
                return m_table.ContainsKey(key);
            }
        }

        public override bool ContainsValue(object value)
        {
            lock (this)
            {
                return m_table.ContainsValue(value);
            }
        }

        public override void Add(object key, object value)
        {
            lock (this)
            {
                m_table.Add(key, value);
            }
        }

        public override void Clear()
        {
            lock (this)
            {
                m_table.Clear();
            }
        }

        /// <summary>
        /// The lock covers only the creation of the enumerator; MoveNext calls that the caller
        /// makes later run without it.
        /// </summary>
        public override IDictionaryEnumerator GetEnumerator()
        {
            lock (this)
            {
                return m_table.GetEnumerator();
            }
        }

        public override void Remove(object key)
        {
            lock (this)
            {
                m_table.Remove(key);
            }
        }

        public override object this[object key]
        {
            get
            {
                lock (this)
                {
                    return m_table[key];
                }
            }
            set
            {
                lock (this)
                {
                    m_table[key] = value;
                }
            }
        }

        public override ICollection Keys
        {
            get
            {
                lock (this)
                {
                    // The returned collection is the inner table's live view, and any later read
                    // of it happens outside this lock.
                    return m_table.Keys;
                }
            }
        }

        public override ICollection Values
        {
            get
            {
                lock (this)
                {
                    return m_table.Values;
                }
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                lock (this)
                {
                    return m_table.IsReadOnly;
                }
            }
        }

        public override bool IsFixedSize
        {
            get
            {
                lock (this)
                {
                    return m_table.IsFixedSize;
                }
            }
        }

        public override void CopyTo(Array array, int index)
        {
            lock (this)
            {
                m_table.CopyTo(array, index);
            }
        }

        public override int Count
        {
            get
            {
                lock (this)
                {
                    return m_table.Count;
                }
            }
        }

        public override object SyncRoot
        {
            get
            {
                // Returns the wrapper, so a caller that locks on SyncRoot uses the same monitor as
                // each member here that locks this.
                lock (this)
                {
                    return this;
                }
            }
        }

        public override bool IsSynchronized
        {
            get
            {
                lock (this)
                {
                    // Always true, whatever the inner table reports.
                    return true;
                }
            }
        }

        /// <summary>
        /// The clone wraps a copy of m_table, so changes through either wrapper stay in its own
        /// table.
        /// </summary>
        public override object Clone()
        {
            lock (this)
            {
                // m_table.Clone dispatches virtually, so when the inner table is itself a wrapper
                // it copies its own inner table in turn.
                return new SynchronizedHashtable((Hashtable)m_table.Clone());
            }
        }

        internal override int GetHash(object key)
        {
            lock (this)
            {
                // Hashes with the inner table's comparer, since this wrapper's own dictionary only
                // has the default one.
                return m_table.GetHash(key);
            }
        }
    }



}
