namespace JalbeNix.ServiceRegistry
{
  using TubeContracts.Infrastructure;

  /// <summary>
  /// Handles obsolete Settings. Signals that certain settings might be outdated and need initialization
  /// or translation into the newer Styled setting the was introduced in the further versions.
  /// </summary>
  public interface IObsoleteHandling
  {
    /// <summary>
    /// Migrates or initializes settings written by older versions.
    /// </summary>
    void HandleObsoleteSettings();
  }
}
