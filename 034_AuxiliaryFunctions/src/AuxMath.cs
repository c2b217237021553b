/*
 * Small numeric helpers: clamping, a trimmed mean, integer linear interpolation, a finiteness test
 * and conversion of byte counts to 1024-based units.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Diagnostics.Runtime.Utilities;

namespace AuxiliaryFunctions
{
    public static class AuxMath
    {
        /// <summary>
        /// minValue is tested first, so a value below minValue returns minValue even when minValue
        /// exceeds maxValue.
        /// </summary>
        public static T LimitValue<T>(this T comparableValue, T minValue, T maxValue) where T : IComparable
        {
            T ret;
            if (comparableValue.CompareTo(minValue) < 0)
                ret = minValue;
            else if (comparableValue.CompareTo(maxValue) > 0)
                ret = maxValue;
            else ret = comparableValue;
            return ret;
        }

        public static double AverageIgnoringOutliers(double [] array, double outliersFraction, bool allowSortingOfArray)
        {
            // With allowSortingOfArray true the caller's array is sorted in place; otherwise a
            // copy is sorted.
            var sortedArray = allowSortingOfArray ? array : new double[array.Length];
            if (sortedArray != array)
                Array.Copy(array, sortedArray, array.Length);
            Array.Sort(sortedArray);
            // Drops the fraction from each end. For example, 8 values with fraction 0.25 give
            // index1 = 2 and index2 = 4, so sortedArray[2..5] are summed and divided by 4. Both
            // casts truncate.
            var index1 = (int) (outliersFraction * array.Length);
            var index2 = (int) ((1.0 - 2.0 * outliersFraction) * array.Length);
            double sum = 0;
            for (int i = index1; i < index1 + index2; i++)
                sum += (double)sortedArray[i];
            return sum / index2;
        }

        public static double PerformLinearInterpolation(int x, int x0, int f0, int x1, int f1)
        {
            double denom = x - x0;
            double denom1 = x1 - x0;
            double ret = f0;
            // If x equals x0, or x1 equals x0, f0 is returned unchanged. Example: x0=0, f0=10,
            // x1=4, f1=20, x=1 gives slope 2.5 times 1, which is 2.5; Math.Round takes that to the
            // even 2, giving 12.
            if (denom != 0 && denom1 != 0)
                ret += Math.Round((double) (f1 - f0) / (x1 - x0) * (x - x0));
            return ret;
        }

        public static bool IsUseableNumber(this double me)
        {
            return !double.IsInfinity(me) && !double.IsNaN(me);
        }
        public static (double, SizeUnit) BytesToSize(long bytes, SizeUnit unit = SizeUnit.Auto, int decimalPlaces = -1)
        {
            if (bytes == 0L)
                return (0, SizeUnit.Bytes);
            if (unit == SizeUnit.Auto)
            {
                // exponent is the whole 1024-power at or below bytes. For example, 1536 gives
                // exponent 1 and value 1536 / 2^10 = 1.5, returned with (SizeUnit)2. The shift is
                // by exponent * 10 because * binds tighter than <<.
                var exponent = (int) Math.Log(bytes, 1024);
                var value = bytes / (double) (1L << exponent * 10);
                // decimalPlaces only decides whether a value that would round to 1000 or more
                // moves up one unit. The returned value itself is not rounded.
                if (decimalPlaces > -1 &&  Math.Round(value, decimalPlaces) >= 1000)
                {
                    exponent += 1;
                    value /= 1024;
                }
                return (value, (SizeUnit) (exponent + 1));

            }

            // An explicit unit divides by 1024^(unit - 1), the same unit numbering the auto branch
            // produces.
            return (bytes / Math.Pow(1024,((long)unit-1)), unit);
        }
    }
}
