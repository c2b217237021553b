/*
 * Event data carrying the name of the changed property, set once at construction.
 */
using System;

namespace TubeScan.Settings.Logging
{
    internal class SubscriberChangedEventArgs : EventArgs
    {
        public SubscriberChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }
        public string PropertyName { get; private set; }
    }
}
