using System;
using System.Collections.Generic;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;

namespace JalbeNix.MV.BlueFox;

/// <summary>
///     Wrapper for LUTControl. This can be used for changing the gain
/// </summary>
public class LUTHandling
{
    // constants for the lut Color SelectionForUserLUT
    private const string red = "Red";
    private const string green = "Green";
    private const string blue = "Blue";
    private const string master = "Master";
    /// <summary>
    /// Master is kept out of this list because it is added to each colour instead of being applied
    /// as a colour itself.
    /// </summary>
    private static readonly List<string> lutColors = new() {
        red, green, blue,
    };

    private Dictionary<string, int> gains = new();

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="camera">Camera whose LUT should be handled</param>
    public LUTHandling(Camera camera)
    {
        LutControl = new LUTControl(camera.Device);
        for (int i = 0, len = lutColors.Count; i < len; i++)
        {
            // Every channel and master start at zero, so the LUTs stay disabled until a gain is
            // set.
            gains.Add(lutColors[i], 0);
        }

        gains.Add(master, 0);
    }

    /// <summary>
    ///     The reference to the LutControl instance.
    /// </summary>
    private LUTControl LutControl { get; set; }

    /// <summary>
    ///     Gain for the 'red' color. When set, the new value gets written to the LUT; the overall
    ///     gain is the sum of the master and the color gain.
    /// </summary>
    public int RedGain
    {
        get => gains[red];
        set {
            gains[red] = value;
            Apply(red);
        }
    }

    /// <summary>
    ///     Gain for the 'green' color. When set, the new value gets written to the LUT; the overall
    ///     gain is the sum of the master and the color gain.
    /// </summary>
    public int GreenGain
    {
        get => gains[green];
        set {
            gains[green] = value;
            Apply(green);
        }
    }

    /// <summary>
    ///     Gain for the 'blue' color. When set, the new value gets written to the LUT; the overall
    ///     gain is the sum of the master and the color gain.
    /// </summary>
    public int BlueGain
    {
        get => gains[blue];
        set {
            gains[blue] = value;
            Apply(blue);
        }
    }

    /// <summary>
    ///     Overall gain for all colors, applied to all . When set, the new value gets written to the LUT; the overall
    ///     gain is the sum of the master and the color gain.
    /// </summary>
    public int MasterGain
    {
        get => gains[master];
        set {
            gains[master] = value;
            // Changing master rewrites all three colour LUTs, because each one uses master plus
            // its own gain.
            Apply();
        }
    }

    /// <summary>
    ///     Apply all changed LUTs at once
    /// </summary>
    public void Apply()
    {
        lutColors.ForEach(c => Apply(c));
    }

    /// <summary>
    ///     Apply the changed LUT for a single color
    /// </summary>
    public void Apply(string channel) { Apply(channel, gains[channel] + gains[master]); }

    /// <summary>
    ///     Apply a fully user defined Value to the LUT
    /// </summary>
    public void Apply(string channel, int gain)
    {
        LUTControl lut = LutControl;
        // Selects the channel's LUT first; the index, value and enable writes below all apply to
        // the selected LUT.
        lut.LUTSelector.writeS(channel);

        // A total gain of zero turns the LUT off instead of writing an identity table.
        if (gain == 0)
        {
            lut.LUTEnable.write(TBoolean.bFalse);
            return;
        }

        // Data Sheet says about lut:
        // Please note that index and value always use the same range.
        // For standard LUT this is from 0 up to 4095. Setting the gain to 100% means setting all elements from 0 up 4095 to the value of 4095, setting the gain to 0% means setting all elements to value 0.

        long valueMin = lut.LUTValue.minValue;
        long valueMax = lut.LUTValue.maxValue;
        long indexMax = lut.LUTIndex.maxValue;

        // Uses integer division, so equal index and value ranges give 1.
        long ratio = indexMax /valueMax ; // should be 1 in the end

        lut.LUTEnable.write(TBoolean.bTrue);
        // Each entry gets index/ratio plus the gain, clamped to the value range, e.g. gain 100
        // maps index 4000 to 4095.
        for (int i = 0; i <= indexMax; i++)
        {
            lut.LUTIndex.write(i);
            lut.LUTValue.write(Math.Max(valueMin, Math.Min(valueMax, (i / ratio + gain))));
        }
    }

}
