namespace TubeContracts.Configuration.QLink
{
  using System.ComponentModel;

  /// <summary>
  /// Provides access to the QLinkCounter settings.
  /// </summary>
  public interface ISlitterNetCounterSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Specifies how the counter operators
    /// </summary>
    NetCounterMode CountMode { get; set; }

    /// <summary>
    /// Absolute and relative limits exist for both good and waste, matching the two NetCounterMode
    /// values.
    /// </summary>
    double GoodLimitAbsolute { get; set; }

    double GoodLimitRelative { get; set; }

    bool ShowOrderDefectRate { get; set; }

    bool ShowOrderLabels { get; set; }

    /// <summary>
    /// Contitional parameters to show the doctor order
    /// </summary>
    bool ShowLengthDoctorOrder { get; set; }

    /// <summary>
    /// Contitional parameters to show the length net o/k
    /// </summary>
    bool ShowLengthNetOKOrder { get; set; }

    bool ShowOrderLengthNet { get; set; }

    bool ShowOrderLengthTotal { get; set; }

    /// <summary>
    /// Contitional parameters to show the waste order
    /// </summary>
    bool ShowLengthWasteOrder { get; set; }

    bool ShowOrderRepeats { get; set; }

    bool ShowRollDefectRate { get; set; }

    bool ShowRollDefects { get; set; }

    bool ShowRollLabels { get; set; }

    bool ShowRollLengthNet { get; set; }

    bool ShowRollLengthTotal { get; set; }

    bool ShowRollRepeats { get; set; }

    bool ShowLanesDefectRate { get; set; }

    bool ShowLanesDefects { get; set; }

    bool ShowLanesLabels { get; set; }

    bool ShowLanesLengthNet { get; set; }

    bool ShowLanesLengthTotal { get; set; }

    double WasteLimitAbsolute { get; set; }

    double WasteLimitRelative { get; set; }

    /// <summary>
    /// Copies all counter settings from source into this instance.
    /// </summary>
    void AssignFrom(ISlitterNetCounterSettings source);
  }

  /// <summary>
  /// Describes what the counter is counting.
  /// </summary>
  public enum NetCounterMode
  {
    /// <summary>
    /// All actual values are counted and calculated.
    /// </summary>
    Absolute,

    /// <summary>
    /// The values are coutned and calculated per Repeat.
    /// </summary>
    Relative
  }
}
