namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Display durations in seconds for <see cref="IStatusMessageService.SetText"/>.
  /// </summary>
  public static class Alert
  {
    /// <summary>
    /// A warning stays as long as the longest status text the callers show (5 s).
    /// </summary>
    public const int ALERT = 5;
  }
}
