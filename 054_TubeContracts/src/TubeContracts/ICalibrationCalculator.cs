/*
 * Converts rectangles, single X values and points between uncalibrated and calibrated coordinates
 * in both directions, and turns uncalibrated X and Y values, or the X distance between two values,
 * into millimetres.
 */
using System.Windows;

namespace TubeContracts
{
    public interface ICalibrationCalculator
    {
        //Rect
        Rect ToCalibrated(Rect unCalibrated);
        //X
        double ToCalibrated(double unCalibratedX);
        //Point
        Point ToCalibrated(Point unCalibrated);

        //Rect
        Rect FromCalibrated(Rect calibrated);
        //X
        double FromCalibrated(double calibrated);
        //Point
        Point FromCalibrated(Point calibrated);

        double UncalibratedXToMillimeter(double x);

        double UncalibratedXDistanceToMillimeter(double a, double b);

        double UncalibratedYToMillimeter(double y);    

    }
}
