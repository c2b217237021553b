/*
 * Wraps an ObservableCollection, exposes it through the generic and non-generic list interfaces,
 * and forwards its add, remove, replace and move events to its own CollectionChanged. When created
 * with subscribe set, it hooks each item's PropertyChanged as items are added or replaced and
 * unhooks it when they are removed or replaced. Each item property change is re-raised as a
 * property change of the collection. Reset notifications are refused, so emptying goes through
 * Clear, which removes items one by one and keeps subscriptions balanced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TubeContracts.Infrastructure.Observables.Collection
{
    public class NotifyingCollection<T> : TubeContracts.Pattern.NotifyPropertyChanged, IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged
        where T : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// All list members delegate here, so every change, whichever interface made it, passes
        /// through OnCollectionChanged.
        /// </summary>
        private ObservableCollection<T> m_Collection;

        /// <summary>
        /// False after the parameterless constructor, in which case Subscribe and Unsubscribe
        /// return at once and items are never hooked.
        /// </summary>
        private bool m_Subscribe;
        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

        #endregion

        #region Methods

        [Obsolete("Only for Serializing")]
        public NotifyingCollection()
        {
            m_Collection = new ObservableCollection<T>();
            m_Collection.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the inner collection and its handler exist
        /// before the flag is set.
        /// </summary>
        public NotifyingCollection(bool subscribe) : this()
        {
            m_Subscribe = subscribe;
        }

        public void Clear()
        {
            // Iterates a snapshot because Remove changes the collection. Per-item removal raises
            // Remove events that unhook each item, whereas the inner Clear would raise Reset,
            // which OnCollectionChanged throws on.
            foreach (var item in m_Collection.ToList())
                m_Collection.Remove(item);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, Remove and Add each do their subscription bookkeeping first, then jump to
            // Move, which forwards the original event unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                    // Unsubscribe old items
                    Unsubscribe(e.OldItems);
                    // Subscribe new items
                    Subscribe(e.NewItems);
                    goto case NotifyCollectionChangedAction.Move;

                case NotifyCollectionChangedAction.Remove:
                    // Unsubscribe old items
                    Unsubscribe(e.OldItems);
                    goto case NotifyCollectionChangedAction.Move;

                case NotifyCollectionChangedAction.Add:
                    // Subscribe new items
                    Subscribe(e.NewItems);
                    goto case NotifyCollectionChangedAction.Move;

                // A Reset event carries no list of removed items, so their handlers could not be
                // detached; it is rejected instead.
                case NotifyCollectionChangedAction.Reset:
                default:
                    throw new NotSupportedException(@"Resetting the collection is not allowed! Each item has a subscription that must be removed first.");

                case NotifyCollectionChangedAction.Move:
                    CollectionChanged(sender, e);
                    break;
            }
        }

        private void Subscribe(IList items)
        {
            if (!m_Subscribe)
                return;

            // The cast in the loop rests on the T : INotifyPropertyChanged constraint.
            foreach (INotifyPropertyChanged item in items)
                item.PropertyChanged += OnNestedPropertyChanged;
        }

        private void Unsubscribe(IList items)
        {
            if (!m_Subscribe)
                return;

            foreach (INotifyPropertyChanged item in items)
                item.PropertyChanged -= OnNestedPropertyChanged;
        }

        /// <summary>
        /// Only the item's property name is passed on, not which item raised it.
        /// </summary>
        private void OnNestedPropertyChanged(object sender, PropertyChangedEventArgs e) => NotifyPropertyChange(e.PropertyName);

        #endregion

        #region IList<T> members

        public int IndexOf(T item) => m_Collection.IndexOf(item);
        public void Insert(int index, T item) => m_Collection.Insert(index, item);
        public void RemoveAt(int index) => m_Collection.RemoveAt(index);

        public T this[int index] { get => m_Collection[index]; set => m_Collection[index] = value; }
        #endregion

        #region ICollection<T> members
        public void Add(T item) => m_Collection.Add(item);

        public bool Contains(T item) => m_Collection.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => m_Collection.CopyTo(array, arrayIndex);
        public int Count { get => m_Collection.Count; }
        public bool IsReadOnly { get => ((ICollection<T>)m_Collection).IsReadOnly; }
        public bool Remove(T item) => m_Collection.Remove(item);
        #endregion

        #region IEnumerable<T> members

        public IEnumerator<T> GetEnumerator() => m_Collection.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Collection.GetEnumerator();
        #endregion

        #region IList members

        /// <summary>
        /// Non-generic members go through the inner collection's IList view, which rejects values
        /// of the wrong type before anything changes.
        /// </summary>
        public int Add(object value) => ((IList)m_Collection).Add(value);

        object IList.this[int index] { get => ((IList)m_Collection)[index]; set => ((IList)m_Collection)[index] = value; }

        public bool Contains(object value) => ((IList)m_Collection).Contains(value);
        public int IndexOf(object value) => ((IList)m_Collection).IndexOf(value);
        public void Insert(int index, object value) => ((IList)m_Collection).Insert(index, value);
        public bool IsFixedSize { get => ((IList)m_Collection).IsFixedSize; }
        public void Remove(object value) => ((IList)m_Collection).Remove(value);
        #endregion

        #region ICollection members

        public void CopyTo(Array array, int index) => ((ICollection)m_Collection).CopyTo(array, index);

        public object SyncRoot { get => ((ICollection)m_Collection).SyncRoot; }

        public bool IsSynchronized { get => ((ICollection)m_Collection).IsSynchronized; }
        #endregion
    }
}
