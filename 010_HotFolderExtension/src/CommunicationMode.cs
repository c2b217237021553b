namespace HotFolderExtension
{
  /// <summary>
  /// The numeric values are fixed; keep them stable if they are stored.
  /// </summary>
  public enum CommunicationMode
  {
    /// <summary>
    /// Hot Folder
    /// </summary>
    HOT_FOLDER = 0,

    /// <summary>
    /// PullFiles/HTTP
    /// </summary>
    HTTP = 1,

    /// <summary>
    /// PullFiles/HTTPS
    /// </summary>
    HTTPS = 2,
  }
}
