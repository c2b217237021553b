namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Handle of a view registered with <see cref="IMVVMService.RegisterViewableContent{T, U}"/>;
  /// the service numbers them.
  /// </summary>
  public enum WindowHandle
  {
  }

}
