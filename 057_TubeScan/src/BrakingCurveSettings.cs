/*
 * Records a braking curve while the machine decelerates and answers lookups on it. Start
 * subscribes to acquired-line events, and each line is kept as a Stripe when speed has fallen by
 * SpeedStep since the last kept one. The machine-stopped event, subscribed in Initialize, turns
 * the kept stripes into BrakingInfo entries holding the distance and time left to the stop point.
 * The lookup methods bracket a value between neighbouring entries and interpolate linearly,
 * clamping to the first or last entry outside the curve. Initialize must run before Start and
 * GetCurrentBrakeDistanceLines, which read the camera service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace TubeScan;

[StoreIn(StoreIn.System)]
public class BrakingCurveSettings : IInitializableSettings, IBrakingCurveSettings
{
    private List<Stripe> m_Stripes = [];
    private ICameraInfoService m_CameraInfoService;
    private int m_SlowDownRunningDistance = 300;
    private double m_SpeedStep = 0.1;
    private Stripe m_LastStripe;
    private IStatusMessageService m_StatusMessageService;

    /// <summary>
    /// Search cursor into BrakingCurve, kept between calls and shared by
    /// GetCurrentBrakeDistanceLines and GetBrakeInfo, so a slowly changing speed moves it only a
    /// step or two per call.
    /// </summary>
    private int m_Pos;
    private bool m_Running;
    /// <summary>
    /// Starting with an empty handler lets NotifyPropertyChange raise the event without a null
    /// check when nobody has subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

    [Description("True if calibrated")]
    public bool Calibrated => !this.m_Running && this.BrakingCurve.Count > 1;

    public bool Initialized => this.m_CameraInfoService != null && this.m_StatusMessageService != null;

    [Description("Max spped recorded (m/sec)")]
    public double MaxSpeed => this.BrakingCurve.FirstOrDefault().Speed;

    public List<BrakingInfo> BrakingCurve { get; set; } = [];

    [Description("Distance in mm machine is running in slow down before asserting final stop")]
    public int SlowDownRunningDistance
    {
        get => this.m_SlowDownRunningDistance;

        set
        {
            if (value != this.m_SlowDownRunningDistance)
            {
                this.m_SlowDownRunningDistance = value;
                this.NotifyPropertyChange();
            }
        }
    }

    [Description("Distance is recorded whenever speed has dropped by SpeedStep (m/sec)")]
    public double SpeedStep
    {
        get => this.m_SpeedStep;
        set { if (value != this.m_SpeedStep) { this.m_SpeedStep = value; this.NotifyPropertyChange(nameof(this.SpeedStep)); } }
    }

    public IEnumerable<SettingsType> Types
    {
        get { return new[] { SettingsType.BrakingCurve }; }
    }

    public long GetCurrentBrakeDistanceLines()
    {
        double currentSpeed = this.m_CameraInfoService.CurrentSpeed;

        var numberOfEntries = this.BrakingCurve.Count - 1;

        // An empty curve falls through to the exception at the end. A single entry is returned
        // unchanged by one of the clamp branches.
        if (numberOfEntries >= 0)
        {
            if (this.m_Pos > numberOfEntries || this.m_Pos < 0)
            {
                this.m_Pos = 0;
            }

            // Moving forward while the speed is below the next entry, then back while it is at or
            // above the current one, leaves m_Pos where Speed[m_Pos] > currentSpeed >= Speed[m_Pos
            // + 1]. When the speed lies outside the curve, m_Pos ends at -1 or at the last index.
            while (this.m_Pos < numberOfEntries && currentSpeed < this.BrakingCurve[this.m_Pos + 1].Speed)
            {
                this.m_Pos++;
            }

            while (this.m_Pos >= 0 && currentSpeed >= this.BrakingCurve[this.m_Pos].Speed)
            {
                this.m_Pos--;
            }

            // At or above the first entry's speed the result is clamped to that entry; below the
            // last entry's speed it is clamped to the last one.
            if (this.m_Pos < 0)
            {
                return this.BrakingCurve[0].BrakingDistanceLines;
            }
            else if (this.m_Pos >= numberOfEntries)
            {
                return this.BrakingCurve.Last().BrakingDistanceLines;
            }

            var a = this.BrakingCurve[this.m_Pos];
            var b = this.BrakingCurve[this.m_Pos + 1];

            // Example: entries (2.0 m/s, 900 lines) and (1.5 m/s, 400 lines) with a current speed
            // of 1.8 give 900 + (400 - 900) / (1.5 - 2.0) * (1.8 - 2.0) = 700 lines, truncated
            // toward zero by the cast.
            return (long)this.Interpolate((a.Speed, a.BrakingDistanceLines), (b.Speed, b.BrakingDistanceLines), currentSpeed);
        }

        throw new InvalidOperationException("Braking curve not calibrated.");
    }

    /// <summary>
    /// Uses the same bracketing search as GetCurrentBrakeDistanceLines, but for a given speed. It
    /// interpolates distance and time to stop from the same pair and reports the requested speed in
    /// the result.
    /// </summary>
    public BrakingInfo GetBrakeInfo(double currentSpeed)
    {
        var numberOfEntries = this.BrakingCurve.Count - 1;

        if (numberOfEntries >= 0)
        {
            if (this.m_Pos > numberOfEntries || this.m_Pos < 0)
            {
                this.m_Pos = 0;
            }

            while (this.m_Pos < numberOfEntries && currentSpeed < this.BrakingCurve[this.m_Pos + 1].Speed)
            {
                this.m_Pos++;
            }

            while (this.m_Pos >= 0 && currentSpeed >= this.BrakingCurve[this.m_Pos].Speed)
            {
                this.m_Pos--;
            }

            if (this.m_Pos < 0)
            {
                return this.BrakingCurve[0];
            }
            else if (this.m_Pos >= numberOfEntries)
            {
                return this.BrakingCurve.Last();
            }

            var a = this.BrakingCurve[this.m_Pos];
            var b = this.BrakingCurve[this.m_Pos + 1];

            return new BrakingInfo
            {
                BrakingDistanceLines = (long)this.Interpolate((a.Speed, a.BrakingDistanceLines), (b.Speed, b.BrakingDistanceLines), currentSpeed),
                TimeToStop = this.Interpolate((a.Speed, a.TimeToStop), (b.Speed, b.TimeToStop), currentSpeed),
                Speed = currentSpeed
            };
        }

        throw new InvalidOperationException("Braking curve not calibrated.");
    }

    /// <summary>
    /// Inverse lookup that brackets by distance instead of speed. It uses a local cursor starting
    /// at 0, so m_Pos is not moved. A distance at or beyond the first entry's distance returns the
    /// first entry's speed.
    /// </summary>
    public double GetMaxSpeedForDistance(long lines)
    {
        var numberOfEntries = this.BrakingCurve.Count - 1;

        if (numberOfEntries >= 0)
        {
            int pos = 0;

            while (pos < numberOfEntries && lines < this.BrakingCurve[pos + 1].BrakingDistanceLines)
            {
                pos++;
            }

            while (pos >= 0 && lines >= this.BrakingCurve[pos].BrakingDistanceLines)
            {
                pos--;
            }

            if (pos < 0)
            {
                return this.BrakingCurve[0].Speed;
            }
            else if (pos >= numberOfEntries)
            {
                return this.BrakingCurve.Last().Speed;
            }

            var a = this.BrakingCurve[pos];
            var b = this.BrakingCurve[pos + 1];

            return this.Interpolate((a.BrakingDistanceLines, a.Speed), (b.BrakingDistanceLines, b.Speed), lines);
        }

        throw new InvalidOperationException("Braking curve not calibrated.");
    }

    public void Initialize()
    {
        // Returning early once both services are resolved keeps MachineStopped from being
        // subscribed twice.
        if (this.Initialized)
        {
            return;
        }

        this.m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
        this.m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

        // MachineStopped is subscribed only when both services resolved; otherwise a later
        // Initialize call tries again.
        if (this.Initialized)
        {
            this.m_CameraInfoService.MachineStopped += this.OnMachineStopped;
        }
    }

    public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Start()
    {
        // Clearing the previous recording and setting m_Running makes Calibrated read false until
        // a stop finishes a new curve, and both notifications tell listeners that the values
        // changed.
        this.m_Stripes.Clear();
        this.m_LastStripe = null;
        this.m_Running = true;
        this.NotifyPropertyChange(nameof(this.Calibrated));
        this.NotifyPropertyChange(nameof(this.MaxSpeed));

        this.m_CameraInfoService.AcquiredLine += this.OnLineAcquired;
    }

    private void CreateBrakingCurve()
    {
        // Nothing recorded yet, so the recording keeps running until a later stop.
        if (this.m_Stripes.Count == 0 && this.m_LastStripe == null)
        {
            return;
        }

        // Unsubscribing before building keeps further lines from changing m_Stripes and
        // m_LastStripe during the conversion.
        this.m_CameraInfoService.AcquiredLine -= this.OnLineAcquired;
        this.m_Running = false;

        // The newest line that was not kept marks the stop point, so it becomes the last stripe
        // and the reference for distance and time.
        if (this.m_LastStripe != null)
        {
            this.m_Stripes.Add(this.m_LastStripe);
            this.m_LastStripe = null;
        }

        // At least one line was acquired since Start.
        var endTime = this.m_Stripes.Last().TimeStamp;
        long accumulatedDistance = 0;

        for (int i = this.m_Stripes.Count - 2; i >= 0; i--)
        {
            var s = this.m_Stripes[i];

            accumulatedDistance += this.m_Stripes[i + 1].SignalLine - s.SignalLine;
            s.BrakingInfo.BrakingDistanceLines = accumulatedDistance;
            // Time to stop is the wall-clock seconds from this stripe to the last stripe.
            s.BrakingInfo.TimeToStop = endTime.Subtract(s.TimeStamp).TotalSeconds;
            s.BrakingInfo.Speed = s.Speed;
        }

        var fileEntries = new List<BrakingInfo>(this.m_Stripes.Count);

        foreach (var stripe in this.m_Stripes)
        {
            fileEntries.Add(stripe.BrakingInfo);
        }

        // The new list replaces the previous curve entirely rather than being merged into it.
        this.BrakingCurve = fileEntries;

        this.NotifyPropertyChange(nameof(this.Calibrated));
        this.NotifyPropertyChange(nameof(this.MaxSpeed));
    }

    private double Interpolate((double x, double y) a, (double x, double y) b, double x)
    {
        // Straight-line interpolation through a and b. The bracketing searches give a.x > x >=
        // b.x, so a.x and b.x differ and the division is defined.
        var y = a.y + ((b.y - a.y) / (b.x - a.x)) * (x - a.x);
        return y;
    }

    private void OnLineAcquired(CameraStripeInfo info)
    {
        var currentSpeed = this.m_CameraInfoService.CurrentSpeed;

        // Every line replaces m_LastStripe, so it holds the newest line not yet kept, which later
        // serves as the stop point.
        this.m_LastStripe = new Stripe
        {
            SignalLine = info.SignalLine,
            Speed = currentSpeed,
            TimeStamp = DateTime.Now
        };

        // A line is kept when it is the first, or when its speed is at least SpeedStep below the
        // last kept one. With a step of 0.1 and 2.0 m/s last kept, 1.95 is skipped and 1.88 is
        // kept.
        if (this.m_Stripes.Count == 0 || this.m_Stripes.Last().Speed >= currentSpeed + this.m_SpeedStep)
        {
            this.m_Stripes.Add(this.m_LastStripe);
            this.m_LastStripe = null;
        }
    }

    private void OnMachineStopped(object sender, CameraStripeEventArgs args)
    {
        // Stops that arrive outside a recording are ignored.
        if (this.m_Running)
        {
            this.CreateBrakingCurve();
        }
    }
}

/// <summary>
/// One recorded line: its signal line number, speed and time, plus the braking entry filled in when
/// the curve is built.
/// </summary>
internal class Stripe
{
    public long SignalLine;
    public double Speed;
    public BrakingInfo BrakingInfo;
    public DateTime TimeStamp;
}
