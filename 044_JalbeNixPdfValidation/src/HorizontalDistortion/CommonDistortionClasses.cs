/*
 * Helpers for the distortion code. They convert a settings resolution to DPI, do small Vector
 * arithmetic, and do piecewise-linear lookups in tables of (X, Y) points. UndistortedSettings
 * builds two-point tables that map pixel positions straight across. Its sizes and resolution are
 * read from the settings registry on every property access rather than being stored.
 */
using System.Drawing.Imaging;

using System.Windows;

using Brilato.Core.ImageProcessing;

using ImageUI.WpfControls;
using JalbeNix.ServiceRegistry;
using System.Runtime.CompilerServices;

using TubeContracts.Configuration;
using TubeContracts.Hardware;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
  public static class IDistortionSettingsExtensions
  {
    /// <summary>
    /// Converts Distortion resolution to Dpi.
    /// </summary>
    public static double Dpi(this IDistortionSettings me)
    {
      // Resolution is used as millimetres per pixel, so 25.4 mm per inch divided by it gives dots
      // per inch; for example, 0.1 mm gives 254.
      if (me != null)
      {
        // With a null receiver the method returns the fixed constant below instead of throwing.
        return (25.4 / me.Resolution);
      }
      return 228.82882882882882;

    }

    public const int CALIBRATION_STRIPE_WIDTH = 5;

    public static Vector Offset(this Vector me, double x, double y) => new Vector(me.X + x, me.Y + y);

    public static Vector ScaleY(this Vector me, double y) => new Vector(me.X, me.Y * y);
  }

  internal class LinearInterpolation
  {
     /// <summary>
     /// Looks up a value in a list of coordinates.
     /// If the value is is between two coordinates, it is calculated using linear approximation
     /// </summary>
     public static double LinearInterpolate(double val, Vector[] table)
    {
      // The table must hold at least two points, and segments are searched in array order. For
      // table (0,0),(10,20) and val 5, the first segment matches and the result is 0 + 2·5 = 10.
      for (int i = 0; i < table.Length - 1; i++)
      {
        double x1 = table[i].X;
        double x2 = table[i + 1].X;

        if (val >= x1 && val <= x2)
        {
          double y1 = table[i].Y;
          double y2 = table[i + 1].Y;

          return y1 + (y2 - y1) / (x2 - x1) * (val - x1);
        }
      }
      // if outside range
      // linearly interpolate the value in the first or last segment

      if (val < table[0].X)
      {
        double x1 = table[0].X;
        double y1 = table[0].Y;
        double x2 = table[1].X;
        double y2 = table[1].Y;

        return y1 - (y2 - y1) / (x2 - x1) * (x1 - val);
      }

      double x1_2 = table[table.Length - 2].X;
      double y1_2 = table[table.Length - 2].Y;
      double x2_2 = table[table.Length - 1].X;
      double y2_2 = table[table.Length - 1].Y;
      // if val is greater than max, use last two
      return y2_2 + (y2_2 - y1_2) / (x2_2 - x1_2) * (val - x2_2);
    }

     /// <summary>
     /// Segments are half-open [x1, x2), so a val equal to a point's X returns the following point.
     /// Past the last point it steps by the last segment's width: with (0,0),(10,20), val 10 yields
     /// (20, 40).
     /// </summary>
     public static Vector GetNextVector(double val, Vector[] table)
     {
       for (int i = 0; i < table.Length - 1; i++)
       {
         double x1 = table[i].X;
         double x2 = table[i + 1].X;

         if (val >= x1 && val < x2)
         {
           return table[i + 1];
         }
       }

      double x2_1 = table[table.Length - 1].X;
      double x1_1 = table[table.Length - 2].X;
      var dx = x2_1 - x1_1;
      var newVal = val + dx;
      var newY = LinearInterpolate(newVal, table);
      return new Vector(newVal, newY);
     }

     /// <summary>
     /// Segments are half-open (x1, x2], so a val equal to a point's X returns the point before it.
     /// At or below the first X it steps back by the first segment's width: val 0 yields (−10,
     /// −20).
     /// </summary>
     public static Vector GetPreviousVector(double val, Vector[] table)
     {
       for (int i = 0; i < table.Length - 1; i++)
       {
         double x1 = table[i].X;
         double x2 = table[i + 1].X;

         if (val > x1 && val <= x2)
         {
           return table[i];
         }
       }

       double x1_1 = table[0].X;
       double x2_1 = table[1].X;
       var dx = x1_1 - x2_1;
       var newVal = val + dx;
       var newY = LinearInterpolate(newVal, table);
       return new Vector(newVal, newY);
     }
  }

  public class UndistortedSettings : IDistortionSettings
  {
    public UndistortedSettings(bool calibrated)
    {
      Calibrated = calibrated;

    }

    public bool Calibrated { get; private set; }

    public double Resolution => HardwareSettings.StripeCameraResolutionMM;

    public bool LeftToRight => true;

    private static IHardwareSettings HardwareSettings => Settings[SettingsType.Hardware] as IHardwareSettings;

    private static IScanModeInspectionSetting ScanModeInspectionSettings => Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

    /// <summary>
    /// Distorted X runs from 0 to DistortedWidth and undistorted X from 0 to UndistortedRight,
    /// which is one less. Both widths come from the same setting.
    /// </summary>
    public Vector[] UndistortionVectors => new Vector[] { new Vector(0, 0), new Vector(DistortedWidth, UndistortedRight) };

    public Vector[] DistortionVectors => new Vector[] { new Vector(0, 0), new Vector(UndistortedRight, DistortedWidth) };
    
    /// <summary>
    /// Same X range as UndistortionVectors, but the Y end point is multiplied by Resolution, so it
    /// is expressed in millimetres rather than pixels.
    /// </summary>
    public Vector[] PositionVectors => new Vector[] { new Vector(0, 0), new Vector(DistortedWidth, UndistortedRight * Resolution) };

    public int DistortedWidth => ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;

    public int UndistortedRight => UndistortedWidth - 1;

    public int UndistortedWidth => ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;

  }
}
