/*
 * Chooses whether the lowest, median or highest grading result is reported.
 */
namespace TubeContracts.Enums
{
    public enum BarcodeGradingResultsReportingMethod
    {
        LOWEST,
        MEDIAN,
        HIGHEST
    }
}
