/*
 * Bundles one registered repeat snapshot with its inspection result for the live window. At
 * construction it derives whether the frame holds a defect and whether its image should be
 * skipped. The repeat configuration comes from the snapshot's roll ticket, and WasteInfo joins
 * snapshot, inspection and configuration into one waste description.
 */
namespace TubeScan
{
  using Native;
  using System.Drawing.Imaging;
  using TubeContracts.Configuration;
  using TubeContracts.Inspection;

  internal class LiveWindowUpdateInfo
  {
    public readonly IRegisteredRepeat Snapshot;
    public IInspectionResult InspectionWithMask;
    public readonly bool SkipImage;
    public readonly bool ContainsDefect;
    public readonly bool OverloadedDropFrame;

    /// <summary>
    /// Fetched from the settings service on the first construction and then shared by every later
    /// instance.
    /// </summary>
    private static IIOControlSettings s_IOControlSettings;

    /// <summary>
    /// Each read builds a new WasteInfo from the current fields.
    /// </summary>
    public IWasteInfo WasteInfo => new WasteInfo()
    {
      DisabledLanesMask = Snapshot.RepeatSettings.DisabledLanesMask,
      WasteMask = InspectionWithMask.WasteMask,
      DefectAreas = InspectionWithMask.TypedDefectAreas,
      RepeatConfig = this.RepeatConfig,
      BoundingBox = InspectionWithMask.DefectBoundingBox,
      RepeatIndex = InspectionWithMask.RegisteredRepeat.RepeatIndex
    };

    public LiveWindowUpdateInfo(IRegisteredRepeat snapshot, IInspectionResult inspection, TubeSpeedAlgorithms.nqBlobFilter blobFilters, bool overloaded)
    {
      if (s_IOControlSettings == null)
      {
        var settingsService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Settings] as JalbeNix.ServiceRegistry.ISettingsService;
        s_IOControlSettings = settingsService[SettingsType.IOControl] as IIOControlSettings;
      }
      Snapshot = snapshot;
      InspectionWithMask = inspection;
      ContainsDefect = inspection.DefectType > TubeContracts.Enums.InspectionDefectType.NoDefect;
      RepeatConfig = (snapshot.RepeatSettings.RollTicket as TubeSystem.Objects.Orders.RollTicket).RepeatConfig;
      OverloadedDropFrame = overloaded;
      // && binds tighter than ||, so flash-off skips only when rewind handling is not None; a
      // dropped overloaded frame, a non-viewable snapshot or an Overload defect flag each skip on
      // their own.
      SkipImage = OverloadedDropFrame || !snapshot.IsViewable || s_IOControlSettings.RewindHandling != RewindHandling.None && snapshot.FlashOff || inspection.DefectType.HasFlag(TubeContracts.Enums.InspectionDefectType.Overload);
    }

    public IRepeatConfig RepeatConfig
    {
      get;
      private set;
    }
  }
}
