namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Handle of a popup opened by <see cref="IStatusMessageService.PopupMessage"/>; None (0) stands
  /// for no popup.
  /// </summary>
  public enum MessageHandle
  {
    None
  }

}
