/*
 * Per-channel colour tolerances for red, green and blue, plus a gray tolerance that is read-only
 * through this interface.
 */
namespace TubeContracts.Configuration
{
    public interface IColorInspectionSetting
    {
        double ColorToleranceBlue { get; set; }
        double ColorToleranceGray { get;}
        double ColorToleranceGreen { get; set; }
        double ColorToleranceRed { get; set; }
    }
}
