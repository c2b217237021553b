/*
 * Contract for types that raise a SubscriberChanged event to listeners.
 */
namespace TubeScan.Settings.Logging {
    internal interface ISubscriberChanged {
        event SubscriberChangedEventHandler SubscriberChanged;
    }
}
