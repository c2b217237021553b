namespace TubeContracts.Infrastructure.Observables.Collection
{
    /// <summary>
    /// Marks a collection whose items' property changes are logged instead of its additions and removals.
    /// </summary>
    public interface ILogCollectionItemsChangesOnly
    {
    }
}
