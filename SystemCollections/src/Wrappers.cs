using System.Collections;
using System.Collections.Generic;

namespace WinRTLegacy
{
    /// <summary>
    /// Adapts a non-generic IEqualityComparer for Dictionary&lt;object, object&gt;. A null comparer
    /// means the keys' own Equals and GetHashCode.
    /// </summary>
    internal sealed class EqualityComparerWrapper : IEqualityComparer<object>
    {
        private readonly IEqualityComparer m_comparer;

        public EqualityComparerWrapper(IEqualityComparer comparer)
        {
            m_comparer = comparer;
        }

        public new bool Equals(object x, object y)
        {
            return m_comparer != null ? m_comparer.Equals(x, y) : object.Equals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return m_comparer != null ? m_comparer.GetHashCode(obj) : obj.GetHashCode();
        }
    }

    /// <summary>
    /// Joins a hash code provider and a comparer into one IEqualityComparer&lt;object&gt;: keys are
    /// equal when the comparer gives 0. A null provider or comparer means the keys' own methods.
    /// </summary>
    internal sealed class IComparerEqualityWrapper : IEqualityComparer<object>
    {
        private readonly IHashCodeProvider m_hcp;
        private readonly IComparer m_comparer;

        public IComparerEqualityWrapper(IHashCodeProvider hcp, IComparer comparer)
        {
            m_hcp = hcp;
            m_comparer = comparer;
        }

        public new bool Equals(object x, object y)
        {
            return m_comparer != null ? m_comparer.Compare(x, y) == 0 : object.Equals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return m_hcp != null ? m_hcp.GetHashCode(obj) : obj.GetHashCode();
        }
    }
}

namespace System.Collections
{
    /// <summary>
    /// Presents a non-generic collection as IEnumerable&lt;object&gt;, in its enumeration order.
    /// </summary>
    internal sealed class IEnumerableWrapper : IEnumerable<object>
    {
        private readonly ICollection m_collection;

        public IEnumerableWrapper(ICollection collection)
        {
            m_collection = collection;
        }

        public IEnumerator<object> GetEnumerator()
        {
            foreach (object item in m_collection)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }
    }
}
