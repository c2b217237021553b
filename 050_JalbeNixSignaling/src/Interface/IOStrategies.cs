/*
 * Output kinds a strategy can drive; TenLanes sits after ReversePin, so it equals 6.
 */
namespace JalbeNix.Signaling.Interface{
    public enum IOStrategies { 
        FourLanes = 0,
        SixLanes,
        DefectPin,
        FinalStopPin,
        SlowDownPin,
        ReversePin,
        TenLanes,
        None
    }
}
