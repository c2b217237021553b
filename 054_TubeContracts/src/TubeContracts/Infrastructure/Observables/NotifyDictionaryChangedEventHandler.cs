/*
 * Handler signature for DictionaryChanged, receiving the sender and the change arguments.
 */
namespace TubeContracts.Infrastructure.Observables
{
    public delegate void NotifyDictionaryChangedEventHandler(object sender, NotifyDictionaryChangedEventArgs e);
}
