/*
 * One point of a braking curve: braking distance in lines, time to stop and speed.
 */
namespace TubeContracts.Configuration
{
    public struct BrakingInfo
    {
        public long BrakingDistanceLines;
        public double TimeToStop;
        public double Speed;
    }
}
