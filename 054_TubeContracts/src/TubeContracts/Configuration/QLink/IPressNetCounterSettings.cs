namespace TubeContracts.Configuration.QLink
{
  using System.ComponentModel;

  /// <summary>
  /// Provides access to the QLinkCounter settings.
  /// </summary>
  public interface IPressNetCounterSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Contitional parameters to show the defect rate
    /// </summary>
    bool ShowDefectRate { get; set; }

    /// <summary>
    /// Contitional parameters to show the defects
    /// </summary>
    bool ShowDefects { get; set; }

    /// <summary>
    /// Contitional parameters to show the labels
    /// </summary>
    bool ShowLabels { get; set; }

    /// <summary>
    /// Contitional parameters to show the length net
    /// </summary>
    bool ShowLengthNet { get; set; }

    /// <summary>
    /// Contitional parameters to show the length total
    /// </summary>
    bool ShowLengthTotal { get; set; }

    /// <summary>
    /// Contitional parameters to show the repeats
    /// </summary>
    bool ShowRepeats { get; set; }

    /// <summary>
    /// Copies the display flags from source into this instance.
    /// </summary>
    void AssignFrom(IPressNetCounterSettings source);
  }
}
