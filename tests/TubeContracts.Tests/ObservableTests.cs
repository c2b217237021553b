/*
 * Tests the change events of ObservableDictionary and NotifyingCollection. The dictionary raises
 * DictionaryChanged with the action and the old and new key/value pairs, skips writes that change
 * nothing, and reports Clear as Reset. NotifyingCollection raises CollectionChanged per item and,
 * when built with true, forwards its items' PropertyChanged only while they belong to it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using TubeContracts.Infrastructure.Observables;
using TubeContracts.Infrastructure.Observables.Collection;
using TubeContracts.Pattern;
using Xunit;

namespace TubeContracts.Tests
{
    public class ObservableTests
    {
        private class Item : NotifyPropertyChanged
        {
            private int m_Value;
            /// <summary>
            /// Notifies on every set, even with an unchanged value; the name arrives as "Value"
            /// although none is passed.
            /// </summary>
            public int Value { get => m_Value; set { m_Value = value; NotifyPropertyChange(); } }
        }

        [Fact]
        public void DictionaryReportsAddReplaceRemoveAndReset()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<NotifyDictionaryChangedEventArgs>();
            ((IObservableDictionary)dictionary).DictionaryChanged += (s, e) => events.Add(e);

            dictionary.Add("a", 1);
            dictionary["a"] = 1;   // same value: no event
            dictionary["a"] = 2;
            dictionary.Add("b", 3);
            dictionary.Remove("b");
            dictionary.Clear();

            Assert.Equal("Add,ValueChanged,Add,Remove,Reset", string.Join(",", events.ConvertAll(e => e.Action)));
            // ValueChanged carries the new pair ("a", 2) and the old pair ("a", 1), boxed as
            // objects.
            Assert.Equal(new KeyValuePair<object, object>("a", 2), events[1].NewKeyValuePairs[0]);
            Assert.Equal(new KeyValuePair<object, object>("a", 1), events[1].OldKeyValuePairs[0]);
            Assert.Equal(new KeyValuePair<object, object>("b", 3), events[3].OldKeyValuePairs[0]);
            // Reset carries the entries removed by Clear as old pairs; only ("a", 2) is left by
            // then.
            Assert.Equal(new KeyValuePair<string, int>("a", 2), events[4].OldKeyValuePairs[0]);
            Assert.Empty(dictionary);
        }

        [Fact]
        public void DictionaryRemovingMissingKeyReturnsFalseAndIndexerAddsIt()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<NotifyDictionaryChangedAction>();
            dictionary.DictionaryChanged += (s, e) => events.Add(e.Action);

            // Removing a missing key returns false with no event, and the indexer's write to a new
            // key is reported as Add, not ValueChanged.
            Assert.False(dictionary.Remove("x"));
            dictionary["x"] = 1;
            Assert.Equal(NotifyDictionaryChangedAction.Add, Assert.Single(events));
            Assert.Equal(1, dictionary["x"]);
        }

        [Fact]
        public void CollectionForwardsChangesAndSubscribedItemProperties()
        {
            // true makes the collection subscribe to each added item's PropertyChanged.
            var collection = new NotifyingCollection<Item>(true);
            var actions = new List<NotifyCollectionChangedAction>();
            var properties = new List<string>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);
            collection.PropertyChanged += (s, e) => properties.Add(e.PropertyName);
            var first = new Item();
            var second = new Item();

            collection.Add(first);
            collection.Add(second);
            first.Value = 1;
            // Clear is reported as one Remove per item, not as Reset, and stops forwarding, so
            // first's change afterwards is not seen.
            collection.Clear();
            first.Value = 2;

            Assert.Equal("Add,Add,Remove,Remove", string.Join(",", actions));
            // Only the change made while first was in the collection arrives.
            Assert.Equal(new[] { nameof(Item.Value) }, properties);
            Assert.Empty(collection);
        }

        [Fact]
        public void CollectionWithoutSubscriptionIgnoresItemProperties()
        {
            // false: item changes are never forwarded.
            var collection = new NotifyingCollection<Item>(false);
            int properties = 0;
            collection.PropertyChanged += (s, e) => properties++;
            var item = new Item();
            collection.Add(item);

            item.Value = 5;

            Assert.Equal(0, properties);
        }
    }
}
