namespace TubeHardware
{
    /// <summary>
    /// How the simulated machine reacts to the system's outputs.
    /// </summary>
    public enum SimulationStopMode
    {
        Ignore,
        Rewinder,
        PharmaDefectFound,
        PharmaRewinderControl,
        RewindReverse
    }

    public enum MotorState
    {
        Running,
        Stopped
    }

    /// <summary>
    /// Step of the simulated machine's stop and rewind sequence.
    /// </summary>
    public enum DefectState
    {
        Running,
        Stop,
        Break,
        Rewind,
        RewindBreak
    }

    public enum MachineDirection
    {
        Forward,
        Backwards
    }
}
