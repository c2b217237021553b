/*
 * Kinds of dictionary change, from Add (zero) through Move.
 */
namespace TubeContracts.Infrastructure.Observables
{
    public enum NotifyDictionaryChangedAction
    {
        Add = 0,
        Remove,
        ValueChanged,
        Reset,
        Move,
    }
}
