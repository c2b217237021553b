/*
 * Adds a second set of type-name mappings to the static CustomXmlDeserializer.typeMap, this time
 * for names under Brilato.Core, and makes no other change. The update is reported as required for
 * versions below 7.1.99. Every version below 6.2.99 is also below 7.1.99, so such a version is
 * reported by both this update and Update6_3_0.
 */
using System;
using Brilato.Core;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.Serialization.Xml;
using Brilato.Core.SystemSettings;
using Brilato.Core.InspectionConfig;

namespace TubeUpdate
{
    /// <summary>
    /// Moves settings saved under Brilato.Core type names to their current types.
    /// </summary>
    class Update7_2_0 : Update 
    {
        /// <summary>
        /// The threshold is 7.1.99. For example, 7.1.5 is below it and needs this update, while
        /// 7.2.0 does not.
        /// </summary>
        public Update7_2_0()
            : base(new Version(7, 1, 99))
        {

        }

        /// <summary>
        /// Nested types are keyed with '.' between the outer and inner names, unlike the '+' in the
        /// TubeBase keys of Update6_3_0, so the two spellings remain separate keys.
        /// </summary>
        internal override void Prepare(CompatibilityInfo info)
        {
            #region SystemSettings

            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingSnapshotRecording", typeof(SnapshotRecordingSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqUserInterface", typeof(EagleViewUserInterfaceSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqSyncLeds", typeof(EagleViewSyncLedsSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqStepperMotor", typeof(EagleViewStepperMotorSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqStepperMotor.nqMotorParameters", typeof(nqMotorParameters));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqStepperMotor.nqStallParameters", typeof(nqStallParameters));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqCameraImage", typeof(EagleViewCameraImageSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqCameraImage.nqImageStabilization", typeof(nqImageStabilization));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqCameraImage.nqSearchAreaParameters", typeof(nqSearchAreaParameters));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqCameraImage.nqSkipMargin", typeof(nqSkipMargin));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingTraversingCamera.nqViewWindow", typeof(EagleViewViewWindowSettings));
            // This old Settings-suffixed name and the TubeBase Configuration name registered in
            // Update6_3_0 both lead to RegistrationSettings.
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.SystemSettings.RegistrationZoneZoomToolSettings", typeof(RegistrationSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqCylinderSettings", typeof(CylindersSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqTraversingCameraCalibrationPositions", typeof(TraversingCameraCalibrationPositions));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqScanModeInspectionSettings", typeof(ScanModeInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSharpenVisualSettings", typeof(SharpenVisualSettings));
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingDistanceMonitoring", typeof(DistanceMonitoringSettings));

            #endregion
        }

        /// <summary>
        /// This method is empty, as in Update6_3_0.
        /// </summary>
        internal override void Apply(CompatibilityInfo info)
        {
        }

    }//end class
}
