/*
 * Delegate signature for handlers receiving RegistrationUpdatedEventArgs with the sender.
 */
namespace TubeScan {
    public delegate void RegistrationUpdatedEventHandler(object sender,
        RegistrationUpdatedEventArgs e);
}
