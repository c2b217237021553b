using System;

namespace ImagingCoreUnmanaged
{
    /// <summary>
    /// State of one DeltaE measurement: the reference colour given at construction and the last
    /// noFrameHistory live ("gold pixel") colours, whose mean is compared with the reference.
    /// </summary>
    public unsafe struct DeltaEUnmanaged
    {
        public byte ReferenceR, ReferenceG, ReferenceB;
        public double ReferenceL, ReferenceA, ReferenceBStar;

        public byte LiveR, LiveG, LiveB;
        public double LiveL, LiveA, LiveBStar;

        // Ring of packed 0xRRGGBB live values; HistoryCount of HistorySize slots are filled.
        public int* History;
        public int HistorySize;
        public int HistoryCount;
        public int HistoryPos;

        /// <summary>
        /// sRGB (D65) to CIE L*a*b*.
        /// </summary>
        public static void RgbToLab(byte r, byte g, byte b, out double l, out double a, out double bStar)
        {
            double lr = Linear(r), lg = Linear(g), lb = Linear(b);

            double x = (0.4124564 * lr + 0.3575761 * lg + 0.1804375 * lb) / 0.95047;
            double y = 0.2126729 * lr + 0.7151522 * lg + 0.0721750 * lb;
            double z = (0.0193339 * lr + 0.1191920 * lg + 0.9503041 * lb) / 1.08883;

            double fx = F(x), fy = F(y), fz = F(z);
            l = 116.0 * fy - 16.0;
            a = 500.0 * (fx - fy);
            bStar = 200.0 * (fy - fz);
        }

        private static double Linear(byte c)
        {
            double v = c / 255.0;
            return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        private static double F(double t)
        {
            const double e = 216.0 / 24389.0;
            const double k = 24389.0 / 27.0;
            return t > e ? Math.Pow(t, 1.0 / 3.0) : (k * t + 16.0) / 116.0;
        }
    }
}
