/*
 * Logs changes to one collection-valued settings property, driven by the collection's
 * CollectionChanged event. Collections marked ILogCollectionItemsChangesOnly are handled item by
 * item: each item that raises PropertyChanged gets a CollectionSubscriber. Its change events are
 * compared against a shadow copy of the collection held in the cache settings, and that copy is
 * kept in step with adds, removes and replacements. Other collections log added, removed, replaced
 * and cleared IHumanReadable items. Every message goes through LogChange, which writes it only
 * while the roll counter reports a positive repeat.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using TubeContracts.Configuration;
using NLog;
using static System.String;
using System;
using System.Collections.Specialized;
using TubeContracts.Infrastructure;
using TubeContracts.Infrastructure.Observables.Collection;
using JalbeNix.ServiceRegistry;
using TubeSystem.Workflow;

namespace TubeScan.Settings.Logging
{
    internal class CollectionSubscriptionLogger : SubscriptionLogger
    {
        public CollectionSubscriptionLogger(ISettings settings, ISettings cacheSettings, PropertyInfo propertyInfo,
            Logger logger, INotifyCollectionChanged observable)
            : base(settings, cacheSettings, propertyInfo, logger)
        {    
            // The two modes exclude each other: an item-tracking collection never reaches
            // CollectionChanged, so in that mode only property changes of its items are logged,
            // not the adds and removes themselves.
            if (observable is ILogCollectionItemsChangesOnly)
            {
                // The current value must be an ICollection or the cast throws; existing items are
                // subscribed here because CollectionChanged reports only later changes.
                foreach (var item in ((ICollection)(propertyInfo.GetValue(settings))))
                    AddSubscriber(item);

                observable.CollectionChanged += HandleNestedItemsToObserveChanged;
            }
            else
            observable.CollectionChanged += CollectionChanged;
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // loop to check each new type inserted in event
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        var newItem = item as IHumanReadable;

                        if (newItem != null)
                            LogChange(Format("Added new item to {0}: {1}", PropertyInfo.Name, newItem.ToHumanReadableText()));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var oldItem = item as IHumanReadable;

                        if (oldItem != null)
                            LogChange(Format("Removed item from {0}: {1}", PropertyInfo.Name, oldItem.ToHumanReadableText()));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:

                    // Items are paired by index, so NewItems and OldItems are expected to have
                    // equal counts; a pair is not logged when either side is not IHumanReadable.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var newItem = e.NewItems[i];
                        var oldItem = e.OldItems[i];

                        var newIHumanReadable = newItem as IHumanReadable;
                        
                        if (newIHumanReadable == null) continue;

                        var oldIHumanReadable = oldItem as IHumanReadable;

                        if (oldIHumanReadable == null) continue;

                        // if both are null or non-null and equal, skip
                        if (!(newItem == null && oldItem != null) && (newItem == null || newItem.Equals(oldItem)))
                            continue;

                        LogChange(Format("'{0}' changed from {1} to {2}",
                            PropertyInfo.Name,
                            oldIHumanReadable.ToHumanReadableText(),
                            newIHumanReadable.ToHumanReadableText()));
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:

                    // The property type must be generic, since its first type argument is read;
                    // for a List<T>, the message is written only when T implements IHumanReadable.
                    if (typeof(IHumanReadable).IsAssignableFrom(PropertyInfo.PropertyType.GetGenericArguments()[0]))   // only log IHumanReadable collections
                        LogChange(Format("Cleared item list {0}", PropertyInfo.Name));

                    break;
            }
        }

        private void HandleNestedItemsToObserveChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The cache holds a shadow copy of the same property, found by name; it supplies the
            // previous values that OnSubscriberChanged compares against.
            var cacheList = SettingsType.GetProperty(PropertyInfo.Name).GetValue(Cache) as IList;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    
                    foreach (var newItem in e.NewItems)
                    {
                        AddSubscriber(newItem);
                        // Cloneable items are stored as clones so that later edits to the live
                        // item leave the cached value unchanged; other items are stored as the
                        // same reference.
                        cacheList.Add((newItem as ICloneable)?.Clone() ?? newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // OldItems is read here for Reset as well; a Reset event without removed
                    // items clears the whole cache and all subscriptions.
                    if (e.OldItems == null)
                    {
                        cacheList.Clear();
                        // The matching subscribers are copied to a list first so Subscribers can
                        // be changed inside the loop; each handler is detached before removal so
                        // the dropped subscriber raises no further events here.
                        foreach (var subscriber in Subscribers.OfType<CollectionSubscriber>().ToList())
                        {
                            subscriber.SubscriberChanged -= OnSubscriberChanged;
                            Subscribers.Remove(subscriber);
                        }
                        break;
                    }
                    foreach (var oldItem in e.OldItems)
                    {
                        // Removal from the cache and from Subscribers both match by Equals, so an
                        // equal item is removed even when it is not the same instance.
                        cacheList.Remove(oldItem);
                        RemoveSubscriber(oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var newItem in e.NewItems)
                    {
                        // The subscription and cached copy for an item equal to the new one are
                        // rebuilt, so the item ends with a new subscriber and a freshly cloned
                        // cache entry.
                        RemoveSubscriber(newItem);
                        AddSubscriber(newItem);

                        cacheList.Remove(newItem);
                        cacheList.Add((newItem as ICloneable)?.Clone() ?? newItem);
                    }
                    break;
            }
        }

        private void AddSubscriber(object value)
        {
            if (value is INotifyPropertyChanged observableItem)
            {
                var subscriber = new CollectionSubscriber(observableItem);
                subscriber.SubscriberChanged += OnSubscriberChanged;

                Subscribers.Add(subscriber);
            }
        }

        private void RemoveSubscriber(object key)
        {
            // The lookup relies on CollectionSubscriber.Equals accepting a raw item and comparing
            // it with the wrapped object; only the first match is removed.
            var target = Subscribers.FirstOrDefault(s => s.Equals(key)) as CollectionSubscriber;

            if (target != null)
            {
                target.SubscriberChanged -= OnSubscriberChanged;
                Subscribers.Remove(target);
            }
        }

        /// <summary>
        /// Finds the changed item's counterpart in the cache by Equals and reads the changed
        /// property from both. When the values differ it logs the change, then copies the new value
        /// into the cached item so the next change compares against it. Example: for property
        /// Groups and an item whose text is 'Line A', a Speed change from 5 to 7 gives "Groups:
        /// Speed in 'Line A' changed from '5' to '7'".
        /// </summary>
        private void OnSubscriberChanged(object sender, SubscriberChangedEventArgs e)
        {
            var prop = Settings.GetType().GetProperty(PropertyInfo.Name);

            // only for readable, writable, non-indexed properties
            if (!prop.CanWrite || !prop.CanRead || prop.GetIndexParameters().GetLength(0) != 0)
                return;

            // test if the property that changed has the "NoLogging" attribute
            var nestedProp = sender.GetType().GetProperty(e.PropertyName);
            if (nestedProp.GetCustomAttributes<NoLoggingAttribute>().Any())
                return;

            var newEquipment = nestedProp.GetValue(sender);

            var shadowCollection = prop.GetValue(Cache) as IList;

            var equipmentGroup = shadowCollection.Cast<object>().FirstOrDefault(p => p.Equals(sender));
            // If no cached item matches, the old value is null, and any non-null new value is
            // logged as a change from an empty value.
            var oldEquipment = equipmentGroup?.GetType().GetProperty(e.PropertyName).GetValue(equipmentGroup);

            if (!(sender is IHumanReadable humanReadable)) return;

            if (!(newEquipment == null && oldEquipment != null) && (newEquipment == null || newEquipment.Equals(oldEquipment)))
                return;

            LogChange(Format("{0}: {1} in '{2}' changed from '{3}' to '{4}'",
                PropertyInfo.Name, 
                e.PropertyName,
                humanReadable.ToHumanReadableText(),
                oldEquipment, 
                newEquipment));

            var cloneable = sender as ICloneable;

            // update the cached item with the new value
            AuxiliaryFunctions.Reflection.AssignProperty(
                cloneable != null ? cloneable.Clone() : sender, equipmentGroup, e.PropertyName);
        }

        /// <summary>
        /// Messages are written only when the repeat count is above zero and are dropped otherwise;
        /// in production the current roll ID is appended, so repeat 3 gives "&lt;changes&gt; at
        /// repeat 3 of roll &lt;RollID&gt;".
        /// </summary>
        private void LogChange(string changes)
        {
            var repeat = m_RollCounterService.GetRepeatCount();

            if (repeat > 0)
            {
                var productionSuffix = m_QLinkProductionService.IsInProduction ? $" of roll {m_OrderService.CurrentRollTicket.RollID}" : Empty;
                Logger.Info("{0} at repeat {1}{2}", changes, repeat, productionSuffix);
            }
        }

        /// <summary>
        /// Each access looks the service up again in the registry; the as-cast gives null when the
        /// registered object lacks the interface.
        /// </summary>
        private IRollCounterReadService m_RollCounterService
        {
            get { return ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService; }
        }

        private IQLinkProductionService m_QLinkProductionService
        {
            get { return ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService; }
        }

        private IOrderService m_OrderService
        {
            get { return ServiceExtensions.Services[ServiceType.Order] as IOrderService; }
        }
    }
}
