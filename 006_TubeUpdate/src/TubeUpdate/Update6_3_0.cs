/*
 * Registers type-name mappings so that the custom XML deserializer can read settings files written
 * with older TubeBase type names into the current settings types. The constructor sets the
 * threshold to 6.2.99, so CheckRequired reports this update for any version below it. Prepare only
 * adds entries to the static CustomXmlDeserializer.typeMap. Each key is a type name as it appears
 * in stored files, and each value is the type to create. Apply does nothing. Because the map is
 * static, the entries are not tied to this instance.
 */
using TubeContracts.Enums;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.Serialization.Xml;
using System;
using System.Collections.Generic;

namespace TubeUpdate
{
    class Update6_3_0 : Update
    {
        /// <summary>
        /// CheckRequired compares against 6.2.99. For example, 6.2.10 is below it and needs this
        /// update, while 6.3.0 is not below it.
        /// </summary>
        public Update6_3_0()
            : base(new Version(6, 2, 99))
        {

        }

        internal override void Prepare(CompatibilityInfo info)
        {
            #region SystemSettings

            // Keys are full type names as written in older files, and several targets carry new
            // names. For example, TubeBase.nqLanguage becomes Language and the stripe camera entry
            // becomes StripeCameraSettings.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingZoneProcessing", typeof(nqSystemSettingZoneProcessing));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingRollMap", typeof(nqSystemSettingRollMap));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettings", typeof(nqSystemSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqLanguage", typeof(Language));
            // This target is qualified in full, like the illumination mapping further down, so the
            // Brilato.Core type is the one used.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingSnapshotRecording", typeof(Brilato.Core.SnapshotRecordingSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingStripeCamera", typeof(StripeCameraSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera", typeof(nqSystemSettingTraversingCamera));
            // A '+' joins a nested type to its outer type, as in CLR full type names. These keys
            // match the nested classes of the old traversing camera settings, and each one maps to
            // its own current type.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqUserInterface", typeof(EagleViewUserInterfaceSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqSyncLeds", typeof(EagleViewSyncLedsSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqStepperMotor", typeof(EagleViewStepperMotorSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqStepperMotor+nqMotorParameters", typeof(nqMotorParameters));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqStepperMotor+nqStallParameters", typeof(nqStallParameters));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqCameraImage", typeof(EagleViewCameraImageSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqCameraImage+nqImageStabilization", typeof(nqImageStabilization));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqCameraImage+nqSearchAreaParameters", typeof(nqSearchAreaParameters));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqCameraImage+nqSkipMargin", typeof(nqSkipMargin));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingTraversingCamera+nqViewWindow", typeof(EagleViewViewWindowSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingDistanceMonitoring", typeof(DistanceMonitoringSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingsDefectQueue", typeof(DefectQueueSettings));
            // Some older names already sat in a SystemSettings sub-namespace, so the key repeats
            // that path exactly as written.
            CustomXmlDeserializer.typeMap.Add("TubeBase.SystemSettings.nqSystemSettingsDefectViewEnhancement", typeof(DefectViewEnhancementSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.SystemSettings.nqSystemSettingsPlacement", typeof(nqSystemSettingsPlacement));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingZoneProcessingAutoMatrixDetection", typeof(AutoMatrixDetectionSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingZoneProcessingMagicWandTool", typeof(AutoMatrixMagicWandToolSettings));
            // Old names ending in Configuration map to types ending in Settings. Examples are
            // PdfComparisonConfiguration to PdfComparisonSettings and
            // RegistrationZoneZoomToolConfiguration to RegistrationSettings.
            CustomXmlDeserializer.typeMap.Add("TubeBase.SystemSettings.PdfComparisonConfiguration", typeof(PdfComparisonSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.SystemSettings.RegistrationZoneZoomToolConfiguration", typeof(RegistrationSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.SystemSettings.nqHardwareDefinition", typeof(nqHardwareDefinition));
            #endregion

            #region DataObjects
            // Datacontracts
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqCylinderSettings", typeof(CylindersSettings));
            // Collections are registered with their element type as well. The List name uses the
            // CLR generic form, where `1 gives the count of type arguments and [[...]] holds the
            // argument's name.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqCylinderSetting", typeof(nqCylinderSetting));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.List`1[[TubeBase.nqCylinderSetting]]", typeof(List<nqCylinderSetting>));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.List`1[[TubeBase.nqTraversingCameraCalibrationPosition]]", typeof(List<nqTraversingCameraCalibrationPosition>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqTraversingCameraCalibrationPositions", typeof(TraversingCameraCalibrationPositions));

            // A KeyValuePair`2 name with a System.String key and an older value type maps to the
            // pair type over the current value type.
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqLightInspectionSetting]]", typeof(KeyValuePair<string, nqLightInspectionSetting>));
            // This key comes from TubeContracts rather than TubeBase, and it maps the old enum
            // name to a differently named current enum.
            CustomXmlDeserializer.typeMap.Add("TubeContracts.Enums.DistanceMonitoringProtocolEntryFrequency", typeof(InspectionResultFileEntryFrequency));
            #region Inspection
            // Inspection types mostly come in threes: the string-keyed pair, the single setting
            // and the collection. A few collections, such as scan mode and sharpen visual, move to
            // renamed types.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqLightInspectionSetting", typeof(nqLightInspectionSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqLightInspectionSettings", typeof(nqLightInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqLocalization", typeof(nqLocalization));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqColorInspectionSetting]]", typeof(KeyValuePair<string, nqColorInspectionSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqColorInspectionSetting", typeof(nqColorInspectionSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqColorInspectionSettings", typeof(nqColorInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqDefectInspectionSetting]]", typeof(KeyValuePair<string, nqDefectInspectionSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqDefectInspectionSetting", typeof(nqDefectInspectionSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqDefectInspectionSettings", typeof(nqDefectInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqHRDefectInspectionSetting]]", typeof(KeyValuePair<string, nqHRDefectInspectionSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqHRDefectInspectionSetting", typeof(nqHRDefectInspectionSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqHRDefectInspectionSettings", typeof(nqHRDefectInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqScanModeInspectionSetting]]", typeof(KeyValuePair<string, nqScanModeInspectionSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqScanModeInspectionSetting", typeof(nqScanModeInspectionSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqScanModeInspectionSettings", typeof(ScanModeInspectionSettings));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqSharpenVisualSetting]]", typeof(KeyValuePair<string, nqSharpenVisualSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSharpenVisualSetting", typeof(nqSharpenVisualSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSharpenVisualSettings", typeof(SharpenVisualSettings));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqWebViewingSetting]]", typeof(KeyValuePair<string, nqWebViewingSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqWebViewingSetting", typeof(nqWebViewingSetting));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqWebViewingSettings", typeof(nqWebViewingSettings));
            #endregion

            CustomXmlDeserializer.typeMap.Add("TubeBase.nqUserSettings", typeof(nqUserSettings));

            #region lights
            // Lights follow the same pattern of pair, element and collection.
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqIlluminationSetting]]", typeof(KeyValuePair<string, nqIlluminationSetting>));
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqIlluminationSetting", typeof(nqIlluminationSetting));
            // The target is qualified in full so it refers to the Brilato.Core type.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqIlluminationSettings", typeof(Brilato.Core.nqIlluminationSettings));
            #endregion


            // Files can also hold the Brilato.Core name for this type, so the new name is mapped
            // here as well as the TubeBase one.
            CustomXmlDeserializer.typeMap.Add("Brilato.Core.nqSystemSettingStripeCamera", typeof(StripeCameraSettings));
            // This is the element type of the calibration position list and collection registered
            // earlier, which completes that group.
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqTraversingCameraCalibrationPosition", typeof(nqTraversingCameraCalibrationPosition));
            #endregion
        }

        /// <summary>
        /// There is nothing to apply, because the type mappings added in Prepare are the whole of
        /// this update. None of these keys is also added by Update7_2_0.
        /// </summary>
        internal override void Apply(CompatibilityInfo info)
        {
        }

    }//end class
}
