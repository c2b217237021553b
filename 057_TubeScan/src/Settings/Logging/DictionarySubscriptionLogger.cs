/*
 * Mirrors changes in an observable settings dictionary into a cached copy and logs each change
 * while a repeat is running. The constructor chooses between two modes. For dictionaries marked
 * ILogDictionaryItemsChangesOnly, it watches property changes inside each item through
 * DictionarySubscriber objects and keeps those subscriptions in step with adds, removes and
 * replacements. For any other dictionary, it logs whole-entry adds, removes and value changes. In
 * both modes the cache dictionary is found by reflection through the same property name on Cache
 * and receives clones wherever values implement ICloneable.
 */
namespace TubeScan.Settings.Logging
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using AuxiliaryFunctions;

    using TubeContracts.Configuration;
    using TubeContracts.Infrastructure;
    using TubeContracts.Infrastructure.Observables;
    using TubeSystem.Workflow;

    using static JalbeNix.ServiceRegistry.ServiceExtensions;

    /// <summary>
    /// Logs changes to one dictionary-typed settings property, comparing the live Settings object
    /// against the Cache object kept by the base class.
    /// </summary>
    internal class DictionarySubscriptionLogger : SubscriptionLogger
    {
        #region Fields

        /// <summary>
        /// Resolved once when the instance is created, unlike the two service properties at the
        /// end, which query the registry on every access.
        /// </summary>
        private IOrderService m_OrderService = Services[ServiceType.Order] as IOrderService;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The observable passed in is the live dictionary whose events drive all logging and cache
        /// updates.
        /// </summary>
        public DictionarySubscriptionLogger(ISettings settings, ISettings cacheSettings, PropertyInfo propertyInfo, NLog.Logger logger, IObservableDictionary observable)
            : base(settings, cacheSettings, propertyInfo, logger)
        {
            // The marker interface selects per-item property watching instead of logging whole
            // entries.
            if (observable is ILogDictionaryItemsChangesOnly)
            {
                IDictionary data = observable;
                foreach (object key in data.Keys)
                {
                    // Items already present are subscribed before the dictionary handler is
                    // attached, so they are watched as well. A value that does not implement
                    // INotifyPropertyChanged throws here.
                    AddSubscriber(key, (INotifyPropertyChanged)data[key]);
                }

                observable.DictionaryChanged += this.HandleNestedItemsToObserveChanged;
            }
            else
            {
                observable.DictionaryChanged += new NotifyDictionaryChangedEventHandler(this.DictionaryChanged);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each subscriber is stored in the base Subscribers list so RemoveSubscriber can later
        /// find it by key and detach OnSubscriberChanged.
        /// </summary>
        private void AddSubscriber(object key, INotifyPropertyChanged value)
        {
            var s = new DictionarySubscriber(key, value);
            s.SubscriberChanged += OnSubscriberChanged;
            Subscribers.Add(s);
        }

        private void DictionaryChanged(object sender, NotifyDictionaryChangedEventArgs e)
        {
            // The cached dictionary is looked up by reflection on every event, so a replaced cache
            // object is picked up.
            var dictionary = SettingsType.GetProperty(PropertyInfo.Name).GetValue(Cache) as IDictionary;

            switch (e.Action)
            {
                case NotifyDictionaryChangedAction.Add:
                    // The pairs are handled dynamically because their key and value types are not
                    // known statically.
                    foreach (dynamic pair in e.NewKeyValuePairs)
                    {
                        dynamic key = pair.Key;
                        INotifyPropertyChanged value = pair.Value;

                        // Clone is used for immutable types like strings and value types to get a new object. If the value doesn't implement
                        // ICloneable, the reference is copied as fallback.
                        // If we want to use this for complex types in the future we need a real deep clone.
                        dictionary.Add(key, (value as ICloneable)?.Clone() ?? value);
                        // The cache entry is added for every item, but only items that render as
                        // human-readable text produce a log line.
                        if (value is IHumanReadable valueHumanReadableText)
                        {
                            LogChange(string.Format("Added new item to {0} with key '{1}': '{2}'", PropertyInfo.Name, key, valueHumanReadableText.ToHumanReadableText()));
                        }
                    }

                    break;

                case NotifyDictionaryChangedAction.Remove:
                    foreach (dynamic pair in e.OldKeyValuePairs)
                    {
                        dynamic key = pair.Key;
                        INotifyPropertyChanged value = pair.Value;

                        // Removal from the cache happens before the log check, so items that are
                        // not human-readable are still removed silently.
                        dictionary.Remove(key);
                        if (value is IHumanReadable valueHumanReadableText)
                        {
                            LogChange(string.Format("Removed item from {0} with key '{1}': '{2}'", PropertyInfo.Name, key, valueHumanReadableText.ToHumanReadableText()));
                        }
                    }

                    break;

                case NotifyDictionaryChangedAction.ValueChanged:
                {
                    // Old pairs are read at the same index as new pairs, so both lists must have
                    // the same length and order.
                    for (var index = 0; index < e.NewKeyValuePairs.Count; index++)
                    {
                        dynamic keyValueNew = e.NewKeyValuePairs[index];
                        dynamic keyValueOld = e.OldKeyValuePairs[index];

                        dynamic key = keyValueNew.Key;
                        INotifyPropertyChanged value = keyValueNew.Value;
                        INotifyPropertyChanged oldValue = keyValueOld.Value;

                        // The cached entry is replaced with a copy of the new value.
                        dictionary.Remove(key);
                        dictionary.Add(key, (value as ICloneable)?.Clone() ?? value);
                        // Only items that render as human-readable text are checked and logged.
                        if (value is IHumanReadable valueHumanReadableText && oldValue is IHumanReadable oldValueHumanReadableText)
                        {
                            // This check runs after the cache has already been updated, so a
                            // property that is not read/write or is indexed only suppresses the
                            // log line.
                            PropertyInfo property = Settings.GetType().GetProperty(PropertyInfo.Name);
                            if (!property.CanWrite || !property.CanRead || property.GetIndexParameters().Length > 0)
                            {
                                continue;
                            }

                            // Both values are non-null here because the pattern tests above
                            // succeeded, so this reduces to skipping the log when
                            // value.Equals(oldValue).
                            if (value != null || oldValue == null)
                            {
                                if (value == null || value.Equals(oldValue))
                                {
                                    continue;
                                }
                            }

                            LogChange($"{PropertyInfo.Name}[{key}] changed from '{oldValueHumanReadableText.ToHumanReadableText()}' to {valueHumanReadableText.ToHumanReadableText()}'");
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Handler for per-item mode. It keeps item subscriptions and the cache in step with the
        /// dictionary, while the actual logging happens in OnSubscriberChanged.
        /// </summary>
        private void HandleNestedItemsToObserveChanged(object sender, NotifyDictionaryChangedEventArgs e)
        {
            var dictionary = SettingsType.GetProperty(PropertyInfo.Name).GetValue(Cache) as IDictionary;

            switch (e.Action)
            {
                case NotifyDictionaryChangedAction.Add:
                    foreach (dynamic pair in e.NewKeyValuePairs)
                    {
                        dynamic key = pair.Key;
                        INotifyPropertyChanged value = pair.Value;

                        // The new item is subscribed first, so later property changes on it reach
                        // OnSubscriberChanged.
                        AddSubscriber(key, value);

                        // Clone is used for immutable types like strings and value types to get a new object. If the value doesn't implement
                        // ICloneable, the reference is copied as fallback.
                        // If we want to use this for complex types in the future we need a real deep clone.
                        dictionary.Add(key, (value as ICloneable)?.Clone() ?? value);
                    }

                    break;
                case NotifyDictionaryChangedAction.Remove:
                // A move is handled like a removal: the cache entry and the subscription for each
                // old key are dropped.
                case NotifyDictionaryChangedAction.Move: // Shouldn't happen, but if so revert observing changes in item
                    foreach (dynamic pair in e.OldKeyValuePairs)
                    {
                        dynamic key = pair.Key;

                        dictionary.Remove(key);
                        RemoveSubscriber(key);
                    }

                    break;
                case NotifyDictionaryChangedAction.ValueChanged:
                    // The replacement object gets a fresh subscription so events from the previous
                    // item for this key are no longer handled.
                    foreach (dynamic pair in e.NewKeyValuePairs)
                    {
                        dynamic key = pair.Key;
                        INotifyPropertyChanged value = pair.Value;

                        RemoveSubscriber(key);
                        AddSubscriber(key, value);

                        // The cache is updated only when the new value is cloneable and the key
                        // already exists there; otherwise the cached entry stays as it was.
                        if (value is ICloneable changedValueClone)
                        {
                            if (dictionary.Contains(key))
                            {
                                dictionary[key] = changedValueClone.Clone();
                            }
                        }
                    }

                    break;
            }
        }

        private void RemoveSubscriber(object key)
        {
            // Each subscriber is compared to the raw key with Equals, so a match depends on how
            // the subscriber's Equals treats a key. Only the first match is detached and removed.
            var subscriber = Subscribers.FirstOrDefault(s => s.Equals(key)) as DictionarySubscriber;
            if (subscriber != null)
            {
                subscriber.SubscriberChanged -= OnSubscriberChanged;
                Subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Logs one property change inside one dictionary item by comparing the live item in
        /// Settings with the cached item in Cache.
        /// </summary>
        private void OnSubscriberChanged(object sender, SubscriberChangedEventArgs e)
        {
            // This cast throws if a subscriber raises a different argument type.
            var dictionarySubscriberArgs = (DictionarySubscriberChangedEventArgs)e;

            PropertyInfo property = Settings.GetType().GetProperty(PropertyInfo.Name);
            if (!property.CanWrite || !property.CanRead || property.GetIndexParameters().Length > 0)
            {
                return;
            }

            // The changed property is looked up on the sender's runtime type. Properties marked
            // NoLoggingAttribute are neither logged nor copied to the cache.
            var propertyInfo = sender.GetType().GetProperty(dictionarySubscriberArgs.PropertyName);
            if (propertyInfo.GetCustomAttributes().Any(a => a is NoLoggingAttribute))
            {
                return;
            }

            var settingsDictionary = (IDictionary)property.GetValue(Settings);
            object settingsSubItem = settingsDictionary[dictionarySubscriberArgs.Key];
            var settingsValue = propertyInfo.GetValue(settingsSubItem);
            var cacheDictionary = (IDictionary)property.GetValue(Cache);
            object cacheSubItem = cacheDictionary[dictionarySubscriberArgs.Key];
            // If the cache has no item for this key, cacheValue becomes null, so any non-null live
            // value counts as a change.
            var cacheValue = cacheSubItem?.GetType().GetProperty(dictionarySubscriberArgs.PropertyName).GetValue(cacheSubItem);
            // This is a change when only the cache holds a value, or when the live value differs
            // by Equals. For example, live 5 and cached 3 is logged as changed from '3' to '5'.
            if (settingsValue == null && cacheValue != null || settingsValue != null && !settingsValue.Equals(cacheValue))
            {
                // After logging, a clone of the live item, the cached item and the property name
                // are passed to AssignProperty.
                LogChange(string.Format("{1}[{2}].{3} changed from '{4}' to '{5}'", Settings.GetType().Name, PropertyInfo.Name, dictionarySubscriberArgs.Key, dictionarySubscriberArgs.PropertyName, cacheValue, settingsValue));

                // Clone is used for immutable types like strings and value types to get a new object. If the value doesn't implement
                // ICloneable, the reference is copied as fallback.
                // If we want to use this for complex types in the future we need a real deep clone.
                AuxiliaryFunctions.Reflection.AssignProperty((settingsSubItem as ICloneable)?.Clone() ?? settingsSubItem, cacheSubItem, dictionarySubscriberArgs.PropertyName);
            }
        }

        /// <summary>
        /// Writes only while the roll counter reports a repeat count above zero; at zero or below
        /// the change is dropped without a log line.
        /// </summary>
        private void LogChange(string changes)
        {
            int repeatIndex = m_RollCounterService.GetRepeatCount();
            if (repeatIndex > 0)
            {
                // The roll ID is appended only when production is active; otherwise nothing is
                // added after the repeat number.
                var rollText = m_QLinkProductionService.IsInProduction ? " of roll " + m_OrderService.CurrentRollTicket.RollID : string.Empty;
                Logger.Info("{0} at repeat {1}{2}", changes, repeatIndex, rollText);
            }
        }
        #endregion Methods
        #region Properties and Indexers

        /// <summary>
        /// Resolved from the service registry on each access; the as-cast yields null if the
        /// registered service has another type.
        /// </summary>
        private JalbeNix.ServiceRegistry.IRollCounterReadService m_RollCounterService => Services[ServiceType.RollCounter] as JalbeNix.ServiceRegistry.IRollCounterReadService;

        private JalbeNix.ServiceRegistry.IQLinkProductionService m_QLinkProductionService => Services[ServiceType.QLinkProduction] as JalbeNix.ServiceRegistry.IQLinkProductionService;

        #endregion Properties and Indexers
    }
}
