/*
 * Registers, in one startup call, the concrete classes the custom XML deserializer should pair
 * with interfaces and with legacy type names found in settings files. InitializeTypeMappings first
 * pairs each current interface with its implementation, then calls AddObsoleteTypes, which pairs
 * old type name strings with their present-day classes. Both methods only feed
 * CustomXmlDeserializer, so the only state they share is its registry, and the order that matters
 * is that InitializeTypeMappings runs before any settings are read.
 */
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.Serialization.Xml;
using JalbeNix.Vision.Contracts;
using JalbeNix.VDPDatabase;
using JalbeNix.Vision.Settings;
using Brilato.Core.DistanceMonitoring;
using Brilato.Core.InspectionConfig;
using System.Collections.Generic;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow;

//
// The type mappings below are required to deserialize or serialize
// any class through an interface reference.  If you add an implementation
// of an already mapped interface, just update the mapping.  Otherwise,
// add a mapping for the interface here.  Lots of mappings are left in
// place, for backward compatibility with legacy settings file.
//

namespace Brilato.Core
{
    /// <summary>
    /// Initializes all required Xml serialization type mappings.
    /// </summary>
    public static class StandardXMLTypeMapping
    {
        /// <summary>
        /// This MUST be called prior to using any Xml serialization routines or loading
        /// any application settings at startup.
        /// </summary>
        public static void InitializeTypeMappings()
        {
            //
            // Initialize the current set of type mappings
            // for serializing the custom settings objects.
            //
            CustomXmlDeserializer.AddTypeMapping<ProxySettings>(typeof(ICameraSettingsProxy));
            // Each generic argument is the class paired with the interface given by typeof, so a
            // member declared as IAssignableCameraSettings is paired with
            // AssignableCameraSettings.
            CustomXmlDeserializer.AddTypeMapping<AssignableCameraSettings>(typeof(IAssignableCameraSettings));
            CustomXmlDeserializer.AddTypeMapping<AssignableBlackLevelSettings>(typeof(IBlackLevelSettings));
            CustomXmlDeserializer.AddTypeMapping<AssignableGainSettings>(typeof(IGainSettings));
            CustomXmlDeserializer.AddTypeMapping<DatabaseConnection>(typeof(IDatabaseZoneSetting));
            CustomXmlDeserializer.AddTypeMapping<EagleViewUserInterfaceSettings>(typeof(IUserInterface));
            CustomXmlDeserializer.AddTypeMapping<EagleViewSyncLedsSettings>(typeof(ISyncLeds));
            CustomXmlDeserializer.AddTypeMapping<EagleViewStepperMotorSettings>(typeof(IStepperMotor));
            CustomXmlDeserializer.AddTypeMapping<EagleViewCameraImageSettings>(typeof(IEagleViewCameraImage));
            CustomXmlDeserializer.AddTypeMapping<EagleViewViewWindowSettings>(typeof(IViewWindow));
            // The classes with nq names are paired with their interfaces in the same way as the
            // settings classes above; the same prefix reappears in the legacy names below.
            CustomXmlDeserializer.AddTypeMapping<nqImageStabilization>(typeof(IImageStabilization));
            CustomXmlDeserializer.AddTypeMapping<nqSearchAreaParameters>(typeof(ISearchAreaParameters));
            CustomXmlDeserializer.AddTypeMapping<LaneData>(typeof(IWebLane));
            CustomXmlDeserializer.AddTypeMapping<RepeatConfig>(typeof(IRepeatConfig));
            CustomXmlDeserializer.AddTypeMapping<RollInfoInput>(typeof(IRollInfoInput));
            CustomXmlDeserializer.AddTypeMapping<RollTicket>(typeof(IRollTicket));
            CustomXmlDeserializer.AddTypeMapping<TubeContracts.Configuration.QLink.IPressNetCounterSettings>(typeof(IRollTicket));

            // Runs last, so the interface pairings are registered before the legacy names; the two
            // sets use different keys, Type objects above and strings below.
            AddObsoleteTypes();
        }

        /// <summary>
        /// Deserialize anything that is possibly obsolete
        /// in order to map the object to an acceptably updated type.
        /// </summary>
        private static void AddObsoleteTypes()
        {
            // Legacy names are given as strings rather than typeof, so they need no matching type
            // in this build; for example the string DomainObjects.Inspection.MeasurementData is
            // paired with the current MeasurementData class.
            CustomXmlDeserializer.AddTypeMapping<MeasurementData>("DomainObjects.Inspection.MeasurementData");
            // Generic names follow the .NET type name form: List`1 means List with one type
            // argument and the double brackets hold that argument, so a stored list of the old
            // MeasurementData maps to List<MeasurementData>.
            CustomXmlDeserializer.AddTypeMapping<List<MeasurementData>>("System.Collections.Generic." +
                "List`1[[DomainObjects.Inspection.MeasurementData]]");
            CustomXmlDeserializer.AddTypeMapping<List<ReticleData>>("System.Collections.Generic." +
                "List`1[[TubeContracts.Inspection.IReticleData]]");
            // Two names, the old interface name here and the old DomainObjects class name on the
            // next line, both map to ReticleData, so files written with either come back as the
            // same class.
            CustomXmlDeserializer.AddTypeMapping<ReticleData>("TubeContracts.Inspection.IReticleData");
            CustomXmlDeserializer.AddTypeMapping<ReticleData>("DomainObjects.Inspection.ReticleData");
            // Old TubeBase names map to classes in the imported namespaces; some keep their nq
            // name and some drop the prefix, as with nqMeasurementSettings becoming
            // MeasurementSettings.
            CustomXmlDeserializer.AddTypeMapping<MeasurementSettings>("TubeBase.nqMeasurementSettings");
            CustomXmlDeserializer.AddTypeMapping<nqLocalization>("TubeBase.nqLocalization");
            CustomXmlDeserializer.AddTypeMapping<nqScanModeInspectionSetting>("TubeBase.nqScanModeInspectionSetting");
            CustomXmlDeserializer.AddTypeMapping<ScanModeInspectionSettings>("TubeBase.nqScanModeInspectionSettings");
            // KeyValuePair`2 carries two bracketed arguments in order, key then value, here
            // System.String and the old setting type, so each stored pair comes back as a
            // KeyValuePair of string and the current nqScanModeInspectionSetting.
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqScanModeInspectionSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqScanModeInspectionSetting]]");
            // Cylinder settings follow an item, container, list pattern: the single setting, the
            // container nqCylinderSettings renamed to CylindersSettings, and a List of the item.
            CustomXmlDeserializer.AddTypeMapping<nqCylinderSetting>("TubeBase.nqCylinderSetting");
            CustomXmlDeserializer.AddTypeMapping<CylindersSettings>("TubeBase.nqCylinderSettings");
            CustomXmlDeserializer.AddTypeMapping<List<nqCylinderSetting>>("System.Collections.Generic." +
                "List`1[[TubeBase.nqCylinderSetting]]");
            // Traversing camera calibration positions use the same item, container, list pattern
            // as the cylinder settings above.
            CustomXmlDeserializer.AddTypeMapping<nqTraversingCameraCalibrationPosition>("TubeBase.nqTraversingCameraCalibrationPosition");
            CustomXmlDeserializer.AddTypeMapping<TraversingCameraCalibrationPositions>("TubeBase.nqTraversingCameraCalibrationPositions");
            CustomXmlDeserializer.AddTypeMapping<List<nqTraversingCameraCalibrationPosition>>("System.Collections.Generic." +
                "List`1[[TubeBase.nqTraversingCameraCalibrationPosition]]");

            // From here each inspection and viewing family registers three names in the same
            // order: the single setting, its plural container, and a KeyValuePair keyed by string,
            // so adding a family means adding all three.
            CustomXmlDeserializer.AddTypeMapping<nqLightInspectionSetting>("TubeBase.nqLightInspectionSetting");
            CustomXmlDeserializer.AddTypeMapping<nqLightInspectionSettings>("TubeBase.nqLightInspectionSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqLightInspectionSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqLightInspectionSetting]]");
            // The HR defect family follows the same three-entry pattern, keeping the nq prefix on
            // both the item and the container class.
            CustomXmlDeserializer.AddTypeMapping<nqHRDefectInspectionSetting>("TubeBase.nqHRDefectInspectionSetting");
            CustomXmlDeserializer.AddTypeMapping<nqHRDefectInspectionSettings>("TubeBase.nqHRDefectInspectionSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqHRDefectInspectionSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqHRDefectInspectionSetting]]");
            CustomXmlDeserializer.AddTypeMapping<nqColorInspectionSetting>("TubeBase.nqColorInspectionSetting");
            CustomXmlDeserializer.AddTypeMapping<nqColorInspectionSettings>("TubeBase.nqColorInspectionSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqColorInspectionSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqColorInspectionSetting]]");
            // Sharpen visual settings keep the nq name for the item, but the plural container
            // drops it and becomes SharpenVisualSettings.
            CustomXmlDeserializer.AddTypeMapping<nqSharpenVisualSetting>("TubeBase.nqSharpenVisualSetting");
            CustomXmlDeserializer.AddTypeMapping<SharpenVisualSettings>("TubeBase.nqSharpenVisualSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqSharpenVisualSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqSharpenVisualSetting]]");
            CustomXmlDeserializer.AddTypeMapping<nqDefectInspectionSetting>("TubeBase.nqDefectInspectionSetting");
            CustomXmlDeserializer.AddTypeMapping<nqDefectInspectionSettings>("TubeBase.nqDefectInspectionSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqDefectInspectionSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqDefectInspectionSetting]]");
            // Web viewing settings keep the nq name on both the item and container, as the light
            // and color families do.
            CustomXmlDeserializer.AddTypeMapping<nqWebViewingSetting>("TubeBase.nqWebViewingSetting");
            CustomXmlDeserializer.AddTypeMapping<nqWebViewingSettings>("TubeBase.nqWebViewingSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqWebViewingSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqWebViewingSetting]]");
            // Illumination is the last family; any new legacy name needs its exact stored string,
            // including namespace and generic brackets, for the lookup key to match.
            CustomXmlDeserializer.AddTypeMapping<nqIlluminationSetting>("TubeBase.nqIlluminationSetting");
            CustomXmlDeserializer.AddTypeMapping<nqIlluminationSettings>("TubeBase.nqIlluminationSettings");
            CustomXmlDeserializer.AddTypeMapping<System.Collections.Generic.KeyValuePair<string, nqIlluminationSetting>>
                ("System.Collections.Generic.KeyValuePair`2[[System.String],[TubeBase.nqIlluminationSetting]]");
        }
    }
}
