/*
 * Result file entry frequencies, ordered from AllMeasurements at 0 to Disabled at 7.
 */
namespace TubeContracts.Enums
{
    public enum InspectionResultFileEntryFrequency
    {
        AllMeasurements,
        HalfOfGoods,
        ThirdOfGoods,
        QuarterOfGoods,
        FifthOfGoods,
        TenthOfGoods,
        DefectsOnly,
        Disabled
    }
}
