/*
 * Abstract base storing the settings object, its runtime type, the cache settings, the logger and
 * the reflected property, plus a subscriber list that starts empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TubeContracts.Configuration;
using NLog;

namespace TubeScan.Settings.Logging
{
    internal abstract class SubscriptionLogger
    {
        public SubscriptionLogger(ISettings settings, ISettings cacheSettings, PropertyInfo propertyInfo, NLog.Logger logger)
        {
            Settings = settings;
            // The runtime type is taken once, here, so a null settings argument throws during
            // construction.
            SettingsType = settings.GetType();
            Cache = cacheSettings;
            Logger = logger;
            PropertyInfo = propertyInfo;
        }
        protected ISettings Settings { get; private set; }
        protected Type SettingsType { get; private set; }
        protected ISettings Cache { get; private set; }
        protected NLog.Logger Logger { get; private set; }
        protected PropertyInfo PropertyInfo { get; private set; }
        protected IList<Subscriber> Subscribers { get; } = new List<Subscriber>();
    }
}
