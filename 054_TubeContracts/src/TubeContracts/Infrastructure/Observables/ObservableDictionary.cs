/*
 * Wraps a Dictionary and raises PropertyChanged and DictionaryChanged when entries are added,
 * removed, replaced or cleared. Adds, removes and Clear raise PropertyChanged for Count, Keys and
 * Values. A replaced value raises it for Values only. In every case the property notifications
 * come first and the DictionaryChanged event last. The generic indexer setter adds missing keys
 * through AddProxy and raises ValueChanged only when the stored value differs. Lookups,
 * enumeration and serialization are forwarded unchanged to the inner dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TubeContracts.Infrastructure.Observables
{
    public class ObservableDictionary<TKey, TValue> 
        : IDictionary<TKey, TValue>, IObservableDictionary, IDictionary, INotifyDictionaryChanged, IReadOnlyDictionary<TKey, TValue>,
          System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every entry; capacity and comparer given to the constructors are applied here.
        /// </summary>
        private Dictionary<TKey, TValue> m_Dictionary;

        /// <summary>
        /// Both events start with an empty delegate so they can be raised without null checks.
        /// </summary>
        public event NotifyDictionaryChangedEventHandler DictionaryChanged = delegate { };
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public ObservableDictionary() => m_Dictionary = new Dictionary<TKey, TValue>(); 
        public ObservableDictionary(int capacity) => m_Dictionary = new Dictionary<TKey, TValue>(capacity);
        public ObservableDictionary(IEqualityComparer<TKey> comparer) => m_Dictionary = new Dictionary<TKey, TValue>(comparer);
        /// <summary>
        /// Copies the given entries at construction; later changes to the source are not seen, and
        /// the initial entries raise no events.
        /// </summary>
        public ObservableDictionary(IDictionary<TKey, TValue> dictionary) => m_Dictionary = new Dictionary<TKey, TValue>(dictionary); 
        public ObservableDictionary(int capacity, IEqualityComparer<TKey> comparer) => m_Dictionary = new Dictionary<TKey, TValue>(capacity, comparer); 
        public ObservableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) => m_Dictionary = new Dictionary<TKey, TValue>(dictionary, comparer); 

        public void Add(KeyValuePair<TKey, TValue> item) => AddProxy(item);
        public void Add(TKey key, TValue value) => AddProxy(new KeyValuePair<TKey, TValue>(key, value));
        /// <summary>
        /// Casts to TKey and TValue, so mismatched types throw before anything is added.
        /// </summary>
        public void Add(object key, object value) => Add((TKey)key, (TValue)value);

        private void AddProxy(KeyValuePair<TKey, TValue> item)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Add(item);

            // countされた件数を再通知
            NotifyPropertyChange("Count");
            // Keysを再通知
            NotifyPropertyChange("Keys");
            // Valuesを再通知
            NotifyPropertyChange("Values");

            DictionaryChanged(this, new NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction.Add, item.Key, item.Value));
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => RemoveProxy(item);
        /// <summary>
        /// Looks up the current value to build the pair. A missing key returns false without
        /// removing anything or raising events.
        /// </summary>
        public bool Remove(TKey key) => m_Dictionary.TryGetValue(key, out var current) && RemoveProxy(new KeyValuePair<TKey, TValue>(key, current));
        public void Remove(object key) => Remove((TKey)key);

        private bool RemoveProxy(KeyValuePair<TKey, TValue> item)
        {
            // Removes the pair only when both key and value match the stored entry.
            var result = ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Remove(item);

            // countされた件数を再通知
            NotifyPropertyChange("Count");
            // Keysを再通知
            NotifyPropertyChange("Keys");
            // Valuesを再通知
            NotifyPropertyChange("Values");

            DictionaryChanged(this, new NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction.Remove, item.Key, item.Value));

            return result;
        }

        public void Clear()
        {
            // An empty dictionary raises nothing. Otherwise every pair is snapshotted before
            // clearing, so the Reset event can hand the removed entries to handlers.
            if (Count > 0)
            {
                var tmp = new List<KeyValuePair<TKey, TValue>>();

                foreach (var k in Keys)
                    tmp.Add(new KeyValuePair<TKey, TValue>(k, this[k]));

                m_Dictionary.Clear();

                // countされた件数を再通知
                NotifyPropertyChange("Count");
                // Keysを再通知
                NotifyPropertyChange("Keys");
                // Valuesを再通知
                NotifyPropertyChange("Values");

                DictionaryChanged(this, new NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction.Reset, tmp));
            }
        }

        [XmlIgnore]
        public TValue this[TKey key]
        {
            get => m_Dictionary[key];
            set
            {
                // A missing key is added through AddProxy, and setting an equal value raises no event.
                if (!m_Dictionary.ContainsKey(key))
                    AddProxy(new KeyValuePair<TKey, TValue>(key, value));
                else if (!Equals(m_Dictionary[key], value))
                {
                    var oldValue = m_Dictionary[key];
                    m_Dictionary[key] = value;

                    // Valuesを再通知
                    NotifyPropertyChange("Values");

                    DictionaryChanged(this, new NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction.ValueChanged, key, value, oldValue));
                }
            }
        }

        /// <summary>
        /// Live views of the inner dictionary, so they reflect later changes.
        /// </summary>
        public ICollection<TKey> Keys { get => m_Dictionary.Keys; }
        public ICollection<TValue> Values { get => m_Dictionary.Values; }
        public int Count { get => m_Dictionary.Count; }
        public bool IsReadOnly { get => ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).IsReadOnly; }

        /// <summary>
        /// Writes straight into the inner dictionary through IDictionary and raises no events.
        /// </summary>
        [XmlIgnore]
        public object this[object key] { get => ((IDictionary)m_Dictionary)[key]; set => ((IDictionary)m_Dictionary)[key] = value; }

        protected void NotifyPropertyChange(PropertyChangedEventArgs e) => PropertyChanged(this, e);
        /// <summary>
        /// CallerMemberName fills the name when called from a property; the proxies pass names
        /// explicitly.
        /// </summary>
        protected void NotifyPropertyChange([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        ICollection IDictionary.Keys => ((IDictionary)m_Dictionary).Keys;
        ICollection IDictionary.Values => ((IDictionary)m_Dictionary).Values;
        public bool IsFixedSize => ((IDictionary)m_Dictionary).IsFixedSize;
        public object SyncRoot => ((ICollection)m_Dictionary).SyncRoot;
        public bool IsSynchronized => ((ICollection)m_Dictionary).IsSynchronized;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => ((IReadOnlyDictionary<TKey, TValue>)m_Dictionary).Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => ((IReadOnlyDictionary<TKey, TValue>)m_Dictionary).Values;

        public bool ContainsKey(TKey key) => m_Dictionary.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => m_Dictionary.TryGetValue(key, out value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => ((IEnumerable<KeyValuePair<TKey, TValue>>)m_Dictionary).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<KeyValuePair<TKey, TValue>>)m_Dictionary).GetEnumerator();
        public bool Contains(object key) => ((IDictionary)m_Dictionary).Contains(key);
        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)m_Dictionary).GetEnumerator();
        public void CopyTo(System.Array array, int index) => ((ICollection)m_Dictionary).CopyTo(array, index);
        /// <summary>
        /// Serialization state is entirely that of the inner dictionary.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) => ((System.Runtime.Serialization.ISerializable)m_Dictionary).GetObjectData(info, context);
        public void OnDeserialization(object sender) => ((System.Runtime.Serialization.IDeserializationCallback)m_Dictionary).OnDeserialization(sender);
    }
}
