/*
 * Five detection speed levels, from VeryLow (0) up to VeryHigh (4).
 */
namespace TubeContracts.Enums
{
    public enum BarcodeDetectionSpeed
    {
        VeryLow,
        Low,
        Medium,
        High,
        VeryHigh
    }
}
