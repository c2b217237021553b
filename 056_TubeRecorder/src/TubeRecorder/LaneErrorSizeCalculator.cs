/*
 * Sorts a defect blob into small, medium or large by its count of defective pixels. GetDefectSize
 * is an extension method on a blob filter and either compares the count with two absolute pixel
 * limits or scales two factors by the blob zone's minimum defect area. The static constructor
 * loads the five limits from the inspection settings and subscribes to their changes, so every
 * later call uses the current values.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeSpeedAlgorithms;

namespace TubeRecorder
{
    /// <summary>
    /// Static class that classifies the size of a defect blob by its number of defective pixels.
    /// </summary>
    public static class LaneErrorSizeCalculator
    {
        #region calculate sizes

        private static int s_MediumSizeAbsolute;
        private static int s_LargeSizeAbsolute;
        private static int s_LargeSizeFactor;
        private static int s_MediumSizeFactor;
        private static bool s_UseRelativeDefectSizeClassification;

        public static nqDefectBlobFlags GetDefectSize(this nqBlobFilter blobFilter, int defectivePixels, int blobNumber)
        {
            if (s_UseRelativeDefectSizeClassification)
            {
                var blobZoneFilter = blobFilter.GetBlobZoneFilter(blobNumber);
                // Base area is the zone's minimum hot pixel count times both downsampling factors;
                // for example, 4 hot pixels at 2×2 downsampling give 16 pixels.
                var defectiveArea = blobFilter.MinBlobHotPixels[blobZoneFilter] * blobFilter.DownsamplingHorizontal * blobFilter.DownsamplingVertical;

                // With a base of 16, a medium factor of 3 and a large factor of 10, fewer than 48
                // pixels is small, fewer than 160 is medium, and anything else is large.
                if (defectivePixels < defectiveArea * s_MediumSizeFactor)
                    return nqDefectBlobFlags.dbfBlobDefectSmall;
                else if (defectivePixels < defectiveArea * s_LargeSizeFactor)
                    return nqDefectBlobFlags.dbfBlobDefectMedium;
                else return nqDefectBlobFlags.dbfBlobDefectLarge;
            }
            else
            {
                // Limits are exclusive upper bounds: a count equal to the medium limit is already
                // medium, and one equal to the large limit is large.
                if (defectivePixels < s_MediumSizeAbsolute)
                    return nqDefectBlobFlags.dbfBlobDefectSmall;
                else if (defectivePixels < s_LargeSizeAbsolute)
                    return nqDefectBlobFlags.dbfBlobDefectMedium;
                else
                    return nqDefectBlobFlags.dbfBlobDefectLarge;
            }
        }

        #endregion

        #region Settings

        private static IInspectionSettings s_InspectionSettings;

        static LaneErrorSizeCalculator()
        {
            s_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
            s_InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;

            s_UseRelativeDefectSizeClassification = s_InspectionSettings.UseRelativeDefectSizeClassification;
            s_MediumSizeFactor = s_InspectionSettings.MediumSizeFactor;
            s_LargeSizeFactor = s_InspectionSettings.LargeSizeFactor;
            s_MediumSizeAbsolute = s_InspectionSettings.MediumSizeAbsolutePX;
            s_LargeSizeAbsolute = s_InspectionSettings.LargeSizeAbsolutePX;
        }

        private static void OnInspectionSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null or empty property name means every property changed, so all five values
                // are reloaded.
                case null:
                case "":
                case nameof(IInspectionSettings.UseRelativeDefectSizeClassification):
                case nameof(IInspectionSettings.MediumSizeFactor):
                case nameof(IInspectionSettings.LargeSizeFactor):
                case nameof(IInspectionSettings.MediumSizeAbsolutePX):
                case nameof(IInspectionSettings.LargeSizeAbsolutePX):
                    s_UseRelativeDefectSizeClassification = s_InspectionSettings.UseRelativeDefectSizeClassification;
                    s_MediumSizeFactor = s_InspectionSettings.MediumSizeFactor;
                    s_LargeSizeFactor = s_InspectionSettings.LargeSizeFactor;
                    s_MediumSizeAbsolute = s_InspectionSettings.MediumSizeAbsolutePX;
                    s_LargeSizeAbsolute = s_InspectionSettings.LargeSizeAbsolutePX;
                    break;
            }
        }

        #endregion
    }
}
