/*
 * Singly linked ring of reference values with a movable current node. Insert, Remove, MoveNext and
 * Count lock on the list instance, while CurrentValue and PeekValue read the current node without
 * locking. An empty list has a null current node, and a single node links to itself.
 */
namespace AuxiliaryFunctions
{
    [System.Diagnostics.DebuggerDisplay("Count = {Count()}, CurrentValue = {CurrentValue}, Next = {Next}")]
    public class CircularLinkedList<T> where T : class
    {
        CircularLinkedList<T>.Node<T> m_currentNode;
		CircularLinkedList<T>.Node<T> Next { get => m_currentNode == null ? null : m_currentNode.Next; }

		public T CurrentValue { get {
                var ret = m_currentNode;
				return ret == null ? null : ret.Value;
			} }

		public T PeekValue
		{
			get
			{
				var ret = m_currentNode;
                // With one node this returns the current value again, since that node's Next is
                // itself.
                return ret == null ? null : ret.Next.Value;
			}
		}

		[System.Diagnostics.DebuggerDisplay("Value = {Value}, Next = {Next}")]
		internal class Node<U> where U : class
		{
			public Node(U value) : this(value, null) { }
			public Node(U value, Node<U> nextNode)
			{
				Value = value;
				if (nextNode == null)
					Next = this;
				else
					Next = nextNode;
			}
			public U Value { get; private set; }
			public Node<U> Next { get; set; }
		}

        public CircularLinkedList() { }
		public CircularLinkedList(T value)
		{
			m_currentNode = new Node<T>(value);
		}

		/// <summary>
		/// New nodes go directly after the current node, which does not move, so inserting a, b, c
		/// into an empty list gives the ring a, c, b.
		/// </summary>
		public T Insert(T value)
		{
			lock (this) { 
				if (m_currentNode == null)
				{
					var newNode = new Node<T>(value);
					m_currentNode = newNode;
				}
				else
				{
					var newNode = new Node<T>(value);
					var nextNode = m_currentNode.Next;
					m_currentNode.Next = newNode;
					newNode.Next = nextNode;
				}
				return value;
			}
		}

		/// <summary>
		/// Each Insert takes the lock on its own, so the range is not added as one locked step.
		/// </summary>
		public void InsertRange(T[] values)
		{
			for (int i = 0; i < values.Length; i++)
				Insert(values[i]);
		}

		public bool Remove()
		{
			lock (this)
			{
				// Unlinks the node after the current one. On an empty list Next and m_currentNode
				// are both null, and on a single node Next is itself, so both cases return false
				// and the current node is never removed.
				if (Next == m_currentNode)
					return false;
				var nextNode = Next;
				m_currentNode.Next = nextNode.Next;
			}
			return true;
		}
		
		/// <summary>
		/// Returns the value the list was on before advancing. On an empty list it returns null and
		/// the list stays empty.
		/// </summary>
		public T MoveNext()
		{
			lock (this)
			{
				var ret = CurrentValue;
				m_currentNode = Next;
				return ret;
			}
		}
		
		public int Count()
		{
			lock (this)
			{
				int count = 0;
				var startNode = m_currentNode;
				if (startNode == null)
					return 0;
				var node = startNode;
				do
				{
					++count;
					node = node.Next;
				} while (node != startNode);
				return count;
			}
		}
	}
}
