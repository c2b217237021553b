namespace TubeHardware
{
    /// <summary>
    /// What the traversing camera controller currently runs with.
    /// </summary>
    public interface nqIHardwareInfo
    {
        ushort CurrentSpecialModes { get; }

        double CurrentDistanceBetweenImages_mm { get; }

        double CurrentCurrentTriggerOffset_mm { get; }
    }
}
