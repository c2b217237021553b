/*
 * Maps the camera's analog gain and red/blue balance ratios between driver units and integer UI
 * values, 0 to 100 for gain and 0 to 255 for red and blue. It writes through AnalogControl and
 * copies each set value into the camera's ProxySettings. Red and blue share one balanceRatio
 * property, so every access first writes the selector, and grayscale cameras reject both with
 * UnsupportedPropertyException.
 */
using System;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Exceptions;

namespace JalbeNix.MV.BlueFox;

internal class GainSettings : IGainSettings
{
    private const string red = "Red";
    private const string blue = "Blue";
    private const double uiMaxValueGain = 100;
    private const double uiMaxValueRedBlue = 255;

    private readonly Camera camera;
    private readonly double scalingMasterGain;
    private readonly double scalingRed;
    private readonly double scalingBlue;

    public GainSettings(Camera camera)
    {
        this.camera = camera;
        // mvbfUsb don't have integers as scale
        scalingMasterGain = GetScaling(uiMaxValueGain, AnalogControl.gain.minValue, AnalogControl.gain.maxValue);
        // Red and blue scaling come from each channel's own minimum and maximum, so the selector
        // is written before each range is read; on grayscale cameras both stay 0 and are never
        // used, because their accessors throw first.
        if (!camera.IsGrayScale)
        {
            AnalogControl.balanceRatioSelector.writeS(red);
            scalingRed = GetScaling(uiMaxValueRedBlue, AnalogControl.balanceRatio.minValue,
                AnalogControl.balanceRatio.maxValue);
            AnalogControl.balanceRatioSelector.writeS(blue);
                scalingBlue = GetScaling(uiMaxValueRedBlue, AnalogControl.balanceRatio.minValue,
                AnalogControl.balanceRatio.maxValue);
        }
    }

    private AnalogControl AnalogControl => camera.AnalogControl;

    public bool BoostEnabled { get; set; }

    /// <summary>
    /// Driver value = UI value / scaling. For example, a gain range of 0 to 20 gives scaling 100/20
    /// = 5, so UI 50 writes 10, and reading 10 yields round(10*5) = 50. The written value is
    /// clamped to the property range by WriteValueInRange.
    /// </summary>
    public int MasterGain
    {
        get => DriverToUI(AnalogControl.gain.read(), scalingMasterGain, uiMaxValueGain);
        set {
            AnalogControl.gain.WriteValueInRange(UIToDriver(value, scalingMasterGain));
            ((IWriteableCameraDeviceSettings)camera.ProxySettings).GainSettings.MasterGain = value;
        }
    }

    public int RedGain
    {
        get {
            if (camera.IsGrayScale)
            {
                throw new UnsupportedPropertyException();
            }
            AnalogControl.balanceRatioSelector.writeS(red);
            return DriverToUI(AnalogControl.balanceRatio.read(), scalingRed, uiMaxValueRedBlue);
        }
        set {
            if (camera.IsGrayScale)
            {
                throw new UnsupportedPropertyException();
            }
            AnalogControl.balanceRatioSelector.writeS(red);
            AnalogControl.balanceRatio.WriteValueInRange(UIToDriver(value, scalingRed));
            ((IWriteableCameraDeviceSettings)camera.ProxySettings).GainSettings.RedGain = value;
        }
    }

    /// <summary>
    /// Green gain has no driver counterpart here; both accessors always throw.
    /// </summary>
    public int GreenGain
    {
        get => throw new UnsupportedPropertyException();
        set => throw new UnsupportedPropertyException();
    }

    public int BlueGain
    {
        get {
            if (camera.IsGrayScale)
            {
                throw new UnsupportedPropertyException();
            }
            AnalogControl.balanceRatioSelector.writeS(blue);
            return DriverToUI(AnalogControl.balanceRatio.read(), scalingBlue, uiMaxValueRedBlue);
        }
        set {
            if (camera.IsGrayScale)
            {
                throw new UnsupportedPropertyException();
            }
            AnalogControl.balanceRatioSelector.writeS(blue);
            AnalogControl.balanceRatio.WriteValueInRange(UIToDriver(value, scalingBlue));
            ((IWriteableCameraDeviceSettings)camera.ProxySettings).GainSettings.BlueGain = value;
        }
    }

    protected bool GreenGainSupported => false;
    protected bool BoostEnabledSupported => false;

    private double GetScaling(double uiMax, double valueMin, double valueMax)
        => uiMax / (valueMax - valueMin);

    /// <summary>
    /// Multiplies by scaling and rounds to the nearest integer; results above maximum are capped,
    /// lower results pass through unchanged.
    /// </summary>
    private int DriverToUI(double gain, double scaling, double maximum)
        => (int)Math.Round(Math.Min(maximum, gain * scaling));

    private double UIToDriver(double value, double scaling)
        => value / scaling;
}
