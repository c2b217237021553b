/*
 * Delegate signature for SubscriberChanged events carrying SubscriberChangedEventArgs data.
 */
namespace TubeScan.Settings.Logging {
    internal delegate void SubscriberChangedEventHandler(object sender,
        SubscriberChangedEventArgs e);
}
