/*
 * Keys for factory counters and readings; IFactoryService's indexer reads and writes each one as a
 * long.
 */
namespace TubeContracts.Infrastructure
{
    public enum FactoryData
    {
        SensorTemp,
        BoardTemp,
        SpeedDrops,
        Speed,
        RollResets,
        I2CErrors,
        CameraWarnings,
        CameraErrors,
        MachineStops,
        RepeatCount,
        DefectiveRepeatCount,
        NotInspectedRepeatCount
    }
}
