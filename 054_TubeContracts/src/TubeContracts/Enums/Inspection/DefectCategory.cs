/*
 * Categories a defect can be filed under; the first eight carry Translations resource keys for
 * localized descriptions, while the later members carry no description attribute.
 */
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Enums.Inspection
{
    public enum DefectCategory
    {
        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONSMALL", typeof(Translations))]
        InspectionSmall,

        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONMEDIUM", typeof(Translations))]
        InspectionMedium,

        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONLARGE", typeof(Translations))]
        InspectionLarge,

        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONBARCODE", typeof(Translations))]
        Barcode,

        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONDELTAE", typeof(Translations))]
        DeltaE,

        /// <summary>
        /// Its resource key says measurement rather than distance monitoring; the key, not the
        /// member name, picks the displayed text.
        /// </summary>
        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONMEASUREMENT", typeof(Translations))]
        DistanceMonitoring,

        [LocalizedDescription("DEFECTCATEGORY_INSPECTIONOCR", typeof(Translations))]
        OCR,

        [LocalizedDescription("DEFECTCATEGORY_QLINKACCEPTED", typeof(Translations))]
        QLinkAccepted,

        // Categories of the roll map's category filter (047 DefectCategoryFilterSettings) and the
        // ones its colour lookup names.
        Defects,
        /// <summary>
        /// Implicit values: Defects is 8, Cuts 9, up to CycleStart at 18, so inserting a member
        /// anywhere earlier shifts all later values.
        /// </summary>
        Cuts,
        Thickness,
        Lot,
        Schriftzug,
        Inkjet,
        Length,
        Splice,
        Unknown,
        Definition,
        CycleStart,
    }
}
