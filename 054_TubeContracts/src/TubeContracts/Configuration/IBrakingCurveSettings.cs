/*
 * Holds a braking curve as a list of BrakingInfo points, together with a speed step, a maximum
 * speed and a slow-down running distance. It answers lookups in both directions, from a current
 * speed to its braking data and from a distance in lines to the highest speed allowed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;

namespace TubeContracts.Configuration
{
    public interface IBrakingCurveSettings : INotifyPropertyChanged
    {
        bool Calibrated { get; }

        double MaxSpeed { get; }
        double SpeedStep { get; set; }
        List<BrakingInfo> BrakingCurve { get; set;}
        int SlowDownRunningDistance { get; set; }


        BrakingInfo GetBrakeInfo(double currentSpeed);

        long GetCurrentBrakeDistanceLines();

        double GetMaxSpeedForDistance(long lines);

        void Start();
    }
}
