/*
 * Chooses a logger for a settings property from its current value. A collection with change
 * notifications gets a CollectionSubscriptionLogger, an observable dictionary gets a
 * DictionarySubscriptionLogger, and any other value gives null.
 */
using System.Collections.Specialized;
using System.Reflection;
using TubeContracts.Infrastructure.Observables;
using TubeContracts.Configuration;
using NLog;

namespace TubeScan.Settings.Logging
{
    internal static class ObservableLoggerFactory
    {
        public static SubscriptionLogger CreateSubscriptionLogger(ISettings settings, ISettings cacheSettings, PropertyInfo propertyInfo, NLog.Logger logger)
        {
            // The collection test comes first, so a value implementing both interfaces is logged
            // as a collection. The property is read again for each test.
            if (propertyInfo.GetValue(settings) is INotifyCollectionChanged observableCollection)
            {
                return new CollectionSubscriptionLogger(settings, cacheSettings, propertyInfo, logger, observableCollection);
            }

            if (propertyInfo.GetValue(settings) is IObservableDictionary observableDictionary)
            {
                return new DictionarySubscriptionLogger(settings, cacheSettings, propertyInfo, logger, observableDictionary);
            }

            return null;
        }
    }
}
