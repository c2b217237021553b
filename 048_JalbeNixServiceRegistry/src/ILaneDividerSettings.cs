namespace JalbeNix.ServiceRegistry
{
    using System.ComponentModel;

  /// <summary>
  /// Lane divider limits and layout in millimetres.
  /// </summary>
  public interface ILaneDividerSettings : INotifyPropertyChanged
{
  /// <summary>
  /// Minimal width in MM defines what is acceptable by out inspection units.
  /// 5mm in left out frame. 10 mm in the right out frame.
  /// </summary>
  double MinLaneWidthMM { get; set; }
  /// <summary>
  /// Upper limit on the number of lanes.
  /// </summary>
  int MaxNumberOfLanes { get; set; }
  /// <summary>
  /// Define LanePosition in the middle of your lane.
  /// </summary>
  double[] PositionsMM { get; set; }
  /// <summary>
  /// Indexes of lanes excluded from inspection.
  /// </summary>
  int[] DisabledLanes { get; set; }
  int StripeWidthTotalNumberOfUsedPixels { get; }

  /// <summary>
  /// UserControlPropery that indicates which scaling was applied for the SoftCamera window.
  /// </summary>
  double UserControlScale { get; }
  /// <summary>
  /// Used alongside UserControlScale to map screen positions.
  /// </summary>
  int UserControlWindowWidth { get; }
  bool UseEnhancedLaneSettings { get; }
}
}
