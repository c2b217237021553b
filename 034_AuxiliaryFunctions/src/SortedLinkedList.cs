using System;
using System.Collections;
using System.Collections.Generic;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// A linked list kept in the order of its comparer. Not thread safe: callers lock around it.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class SortedLinkedList<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> m_list = new LinkedList<T>();

        public SortedLinkedList(IComparer<T> comparer)
        {
            Comparer = comparer;
        }

        public IComparer<T> Comparer { get; }

        public int Count => m_list.Count;

        public void Add(T value)
        {
            // Items mostly arrive in order, so the insert point is searched from the tail; equal
            // items keep their arrival order.
            var node = m_list.Last;
            while (node != null && Comparer.Compare(node.Value, value) > 0)
            {
                node = node.Previous;
            }

            if (node == null)
            {
                m_list.AddFirst(value);
            }
            else
            {
                m_list.AddAfter(node, value);
            }
        }

        public void Clear()
        {
            m_list.Clear();
        }

        public int RemoveWhere(Predicate<T> match)
        {
            int removed = 0;
            var node = m_list.First;
            while (node != null)
            {
                var next = node.Next;
                if (match(node.Value))
                {
                    m_list.Remove(node);
                    removed++;
                }

                node = next;
            }

            return removed;
        }

        /// <summary>
        /// Walks from the head up to <paramref name="to"/>; the walk ends with the first item
        /// ordered after it, which is yielded too so the caller sees what comes next.
        /// </summary>
        public IEnumerable<T> UpTo(T to)
        {
            foreach (var value in m_list)
            {
                yield return value;

                if (Comparer.Compare(value, to) > 0)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Yields the items ordered from <paramref name="from"/> (inclusive) to
        /// <paramref name="to"/> (inclusive), in order.
        /// </summary>
        public IEnumerable<T> FromTo(T from, T to)
        {
            foreach (var value in m_list)
            {
                if (Comparer.Compare(value, from) < 0)
                {
                    continue;
                }

                if (Comparer.Compare(value, to) > 0)
                {
                    yield break;
                }

                yield return value;
            }
        }

        /// <summary>
        /// Removes the items at the head ordered up to <paramref name="to"/> (inclusive) and
        /// returns them in order.
        /// </summary>
        public List<T> RemoveTruncHead(T to)
        {
            var removed = new List<T>();
            while (m_list.First != null && Comparer.Compare(m_list.First.Value, to) <= 0)
            {
                removed.Add(m_list.First.Value);
                m_list.RemoveFirst();
            }

            return removed;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
