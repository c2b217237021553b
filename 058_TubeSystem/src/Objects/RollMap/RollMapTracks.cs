/*
 * A lazily created singleton that gives the optional roll-map feature tracks consecutive indices
 * in the fixed order measurement, ΔE, barcode and number recognition. A disabled track keeps id
 * -1. TrackNames lists a short label for each enabled track in the same order. The first track set
 * comes from licence and service state on the first Instance access, and Initialize can rebuild it
 * from defect-type flags.
 */
using System.Collections.Generic;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Objects.RollMap
{
    public class RollMapTracks
    {
        private static RollMapTracks s_Instance;

        private int numberOfTracks;

        public int MeasurementTrackId { get; private set; } = -1;
        public int DeltaETrackId { get; private set; } = -1;
        public int BarcodeTrackId { get; private set; } = -1;
        public int NumberRecognitionTrackId { get; private set; } = -1;

        private readonly IRollMapSettings m_RollMapSettings =
            Settings[SettingsType.RollMap] as IRollMapSettings;

        private RollMapTracks(RollmapTracksSettings set)
        {
            Initialize(set);
        }

        public void Initialize(InspectionDefectType types)
        {
            Initialize(new RollmapTracksSettings(types));
        }

        private void Initialize(RollmapTracksSettings set)
        {
            // Resetting the counter and ids restarts numbering at 0, so a repeated Initialize
            // leaves no stale ids.
            NumberOfTracks = 0;

            MeasurementTrackId = -1;
            DeltaETrackId = -1;
            BarcodeTrackId = -1;
            NumberRecognitionTrackId = -1;
            var tracks = new List<string>();
            if (set.Measurement)
            {
                // For example, only measurement and barcode enabled give MeasurementTrackId 0,
                // BarcodeTrackId 1, names "M" and "B", and two tracks.
                MeasurementTrackId = numberOfTracks++;
                tracks.Add("M");
            }
            if (set.DeltaE)
            {
                DeltaETrackId = numberOfTracks++;
                tracks.Add("∆E");
            }
            if (set.Barcode)
            {
                BarcodeTrackId = numberOfTracks++;
                tracks.Add("B");
            }
            if (set.OCR)
            {
                NumberRecognitionTrackId = numberOfTracks++;
                tracks.Add("N");
            }
            TrackNames = tracks.ToArray();
        }

        public static RollMapTracks Instance
        {
            get
            {
                return s_Instance ?? (s_Instance = new RollMapTracks(new RollmapTracksSettings()));
            }
        }

        public int NumberOfTracks
        {
            // This reports 0 while the roll-map setting shows features on defect lanes, even
            // though the ids and names keep their values.
            get => m_RollMapSettings.ShowFeaturesOnDefectLanes ? 0 : numberOfTracks;
            private set => numberOfTracks = value;
        }
        public string[] TrackNames { get; private set; }

        public class RollmapTracksSettings
        {
            public bool Barcode { get; private set; }
            public bool DeltaE { get; private set; }
            public bool Measurement { get; private set; }
            public bool OCR { get; private set; }

            internal RollmapTracksSettings()
            {
                // By default, measurement follows the distance-monitoring licence, and each other
                // track needs its service to be present and enabled.
                var licenseService = Services[ServiceType.License] as ILicenseService;
                Measurement = licenseService.IsDistanceMonitoringEnabled();
                DeltaE = ServiceAccess.DeltaEService != null && ServiceAccess.DeltaEService.Enabled;
                Barcode = ServiceAccess.BarcodeService != null && ServiceAccess.BarcodeService.Enabled;
                OCR = ServiceAccess.NumberRecognitionService != null && ServiceAccess.NumberRecognitionService.Enabled;
            }

            public RollmapTracksSettings(InspectionDefectType typesToShow)
            {
                // Here each track follows its flag in the given defect types.
                Measurement = typesToShow.HasFlag(InspectionDefectType.MeasurementDefect);
                DeltaE = typesToShow.HasFlag(InspectionDefectType.DeltaEDefect);
                Barcode = typesToShow.HasFlag(InspectionDefectType.BarcodeDefect);
                OCR = typesToShow.HasFlag(InspectionDefectType.OCRDefect);
            }
        }
    }
}
