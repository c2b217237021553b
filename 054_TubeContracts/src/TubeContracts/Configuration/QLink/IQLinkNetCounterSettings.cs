namespace TubeContracts.Configuration.QLink
{
  using System.ComponentModel;

  /// <summary>
  /// Provides access to the QLinkCounter settings.
  /// </summary>
  public interface IQLinkNetCounterSettings : INotifyPropertyChanged
  {
    // Properties

    /// <summary>
    /// settings for counting length and defects at the slitter
    /// </summary>
    ISlitterNetCounterSettings Slitter { get; set; }

    /// <summary>
    /// settings for counting length and defects at press
    /// </summary>
    IPressNetCounterSettings Press { get; set; }
  }
}
