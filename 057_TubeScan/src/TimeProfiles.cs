namespace TubeScan
{
    /// <summary>
    /// Timing of the min/max comparison step of one fine inspection; the inspection fills it.
    /// </summary>
    public class TimeProfileCreateMinMax
    {
    }

    /// <summary>
    /// Timing of the defect detection step of one fine inspection; the inspection fills it.
    /// </summary>
    public class TimeProfileDefectDetect
    {
    }
}
