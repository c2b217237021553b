using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// Wait screens are tracked by the int id from RegisterWaitScreen or RegisterHourGlass; pass that
  /// id to the report, attention and close calls.
  /// </summary>
  public interface IWaitScreenService {
    /// <summary>
    /// Splash is a separate wait screen that is not handled through these ids.
    /// </summary>
    IWaitScreen Splash { get; }
    /// <summary>
    /// CloseWaitScreen
    /// </summary>
    /// <param name="id">Id ID</param>
    void CloseWaitScreen(int id);

    /// <summary>
    /// Report
    /// </summary>
    /// <param name="id">Id ID</param>
    /// <param name="message">Message Message</param>
    void ReportProgress(int id, string message);

    /// <summary>
    /// MessageToDisplay
    /// </summary>
    /// <param name="id">ID of waitscreen</param>
    /// <param name="message">Message Message</param>
    void ShowAttentionMessage(int id, string message);

    /// <summary>
    /// Show
    /// </summary>
    /// <param name="message">The toplevel message to display initially</param>
    int RegisterWaitScreen(string message);

    /// <summary>
    /// Shows the wait circle to indicate progess to the user user without a specific message.
    /// </summary>
    /// <returns>ID of the waitscreen.</returns>
    int RegisterHourGlass();
  }
}
