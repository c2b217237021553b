/*
 * Builds a roll ticket's repeat configuration from the current roll, camera, acquisition, viewing
 * and scan-mode settings and from the snapshot-lane, lane and distortion services. The private
 * static properties each look up one entry in the shared ServiceExtensions registry on every
 * access, with an `as` cast, so a missing or mismatched entry reads as null. UpdateRepeatConfig
 * reads the roll settings first and chooses a full configuration when they exist and a default one
 * when they don't.
 */
using JalbeNix.QLink.Services;
using TubeContracts;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Hardware;
using TubeSystem.Objects.Orders;

namespace JalbeNix.QLink.Services
{
    public static class IRollTicketExtensions
    {
        public static void UpdateRepeatConfig(this IRollTicket me)
        {
            // Only the roll settings decide which branch runs; the other settings and services are
            // read only inside the full-configuration branch.
            var rollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
            RepeatConfig config = null;
            if (rollSettings != null)
            {
                var cameraPixelWidth = HardwareSettings.StripeCameraResolutionMM;
                var laneCount = SnapshotLane.SnapshotWebLanes.Length;
                var repeatHeight = rollSettings.PhysicalRepeatHeight_mm;
                var repeatHeightPxl = ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines;
                var leftMM = LaneService.MinLeftMM;
                // The covered width is the span from the leftmost lane edge to the rightmost, e.g.
                // MinLeftMM 100 and MaxRightMM 1300 give 1200 mm.
                var widthMM = LaneService.MaxRightMM - LaneService.MinLeftMM;
                var stripWidthPixels = ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;
                // The stripe camera resolution is passed to RepeatConfig twice, once for the pixel
                // width and once as resx.
                var resx = cameraPixelWidth;
                var sampleLength = rollSettings.ImagesPerLane;
                var rotate = WebViewingSettings.RotateLiveImage;
                config = new RepeatConfig(repeatHeight, repeatHeightPxl, leftMM, widthMM, stripWidthPixels, resx, laneCount, sampleLength, rotate, SnapshotLane.SnapshotWebLanes, DistortionService.DeviceMiddleMM, DistortionService.CameraMiddleMM, DistortionService.MeasuredFromFront);
            }
            else
            {
                // With no roll settings, a parameterless RepeatConfig is used and none of the
                // other lookups are made.
                config = new RepeatConfig();
            }
            // The ticket's previous RepeatConfig is always replaced, in both branches.
            me.RepeatConfig = config;
        }

        /// <summary>
        /// Every getter below repeats the registry lookup and cast each time it is read, with no
        /// caching.
        /// </summary>
        static IStripeCameraSettings StripeCameraSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings; }
        }
        static IImageAcquisitionSettings ImageAcquisitionSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings; }
        }

        static IWebViewingSettings WebViewingSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings; }
        }

        static IHardwareSettings HardwareSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings; }
        }

        static ISnapshotLaneService SnapshotLane
        {
            get { return ServiceExtensions.Services[ServiceType.SnapshotLane] as ISnapshotLaneService; }
        }

        static ILaneService LaneService
        {
            get { return ServiceExtensions.Services[ServiceType.Lane] as ILaneService; }
        }

        static IDistortionService DistortionService
        {
            get { return ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService; }
        }

        static IScanModeInspectionSetting ScanModeInspectionSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting; }
        }
    }
}
