namespace TubeContracts.Infrastructure.Observables
{
    /// <summary>
    /// Marks a dictionary whose items' property changes are logged instead of its additions and removals.
    /// </summary>
    public interface ILogDictionaryItemsChangesOnly
    {
    }
}
