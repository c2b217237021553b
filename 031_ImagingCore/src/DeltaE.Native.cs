/*
 * Keeps all colour state of a DeltaE in one unmanaged DeltaEUnmanaged block, which the constructor
 * allocates and FinalizeDeltaE frees. The constructor averages the reference roi, converts it to
 * Lab and seeds the live colour. After that, DeltaE_SetGoldPixelValue feeds a ring buffer of
 * packed RGB values and refreshes the live Lab colour, and DeltaE_CalculateDeltaE compares live
 * and reference Lab. The getters dereference the block, so they need it still allocated.
 */
using System;
using System.Drawing;
using ImagingCoreUnmanaged;

namespace ImagingCore
{
    /// <summary>
    /// The native half of DeltaE: the reference colour is the mean of the roi of the image given
    /// at construction; each Process sets the live mean as "gold pixel" value and returns the
    /// CIE76 distance (Euclidean in L*a*b*) between the reference and the mean of the last
    /// noFrameHistory live values.
    /// </summary>
    public abstract unsafe partial class DeltaE
    {
        protected DeltaE(void* referenceImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask, int noFrameHistory)
        {
            // The average comes packed as R in bits 16-23, G in 8-15 and B in 0-7. For example,
            // 0xC08040 gives R 192, G 128, B 64.
            int referenceAverage = GetAreaAverage(referenceImagePointer, imageSize, roi, topLine, rowMask);

            pDeltaE = (DeltaEUnmanaged*)NativeMethods.New((ulong)sizeof(DeltaEUnmanaged));
            *pDeltaE = default;
            pDeltaE->ReferenceR = (byte)(referenceAverage >> 16);
            pDeltaE->ReferenceG = (byte)(referenceAverage >> 8);
            pDeltaE->ReferenceB = (byte)referenceAverage;
            DeltaEUnmanaged.RgbToLab(pDeltaE->ReferenceR, pDeltaE->ReferenceG, pDeltaE->ReferenceB, out pDeltaE->ReferenceL, out pDeltaE->ReferenceA, out pDeltaE->ReferenceBStar);

            // At least 1, so the modulo and the division in DeltaE_SetGoldPixelValue never use
            // zero. A noFrameHistory of 0 or less means no averaging.
            pDeltaE->HistorySize = Math.Max(1, noFrameHistory);
            // Not cleared here. Only the first HistoryCount entries are ever read.
            pDeltaE->History = (int*)NativeMethods.New((ulong)(pDeltaE->HistorySize * sizeof(int)));
            // Until the first live value arrives the live colour equals the reference.
            DeltaE_SetGoldPixelValue(pDeltaE, pDeltaE->ReferenceR, pDeltaE->ReferenceG, pDeltaE->ReferenceB);
            // Seeding left count and position at 1. Resetting them means the first live value
            // overwrites slot 0, and the reference seed never enters the mean.
            pDeltaE->HistoryCount = 0;
            pDeltaE->HistoryPos = 0;
        }

        ~DeltaE()
        {
            Dispose(false);
        }

        private void DisposeDeltaE()
        {
            FinalizeDeltaE();
        }

        private void FinalizeDeltaE()
        {
            // The null check and the reset to null make a second call do nothing. History is
            // deleted first because its pointer is read from the block.
            if (pDeltaE != null)
            {
                NativeMethods.Delete(pDeltaE->History);
                NativeMethods.Delete(pDeltaE);
                pDeltaE = null;
            }
        }

        public void GetReferenceRGB(out byte r, out byte g, out byte b)
        {
            r = pDeltaE->ReferenceR;
            g = pDeltaE->ReferenceG;
            b = pDeltaE->ReferenceB;
        }

        public void GetLiveRGB(out byte r, out byte g, out byte b)
        {
            r = pDeltaE->LiveR;
            g = pDeltaE->LiveG;
            b = pDeltaE->LiveB;
        }

        /// <summary>
        /// The b* component lives in ReferenceBStar, apart from ReferenceB, the blue byte.
        /// </summary>
        public void GetReferenceLab(out double l, out double a, out double b)
        {
            l = pDeltaE->ReferenceL;
            a = pDeltaE->ReferenceA;
            b = pDeltaE->ReferenceBStar;
        }

        public void GetLiveLab(out double l, out double a, out double b)
        {
            l = pDeltaE->LiveL;
            a = pDeltaE->LiveA;
            b = pDeltaE->LiveBStar;
        }

        /// <summary>
        /// Adds a live colour to the history; the live colour becomes the rounded mean of the
        /// history.
        /// </summary>
        private static void DeltaE_SetGoldPixelValue(DeltaEUnmanaged* p, byte r, byte g, byte b)
        {
            // Packed in the same layout as the area average.
            p->History[p->HistoryPos] = r << 16 | g << 8 | b;
            // Ring position. With HistorySize 3 it runs 0, 1, 2, 0, so the oldest value is
            // overwritten.
            p->HistoryPos = (p->HistoryPos + 1) % p->HistorySize;
            // The count stops at HistorySize. Slots fill from 0, so the loop reads exactly the
            // stored values before and after wrapping.
            if (p->HistoryCount < p->HistorySize)
            {
                p->HistoryCount++;
            }

            int sumR = 0, sumG = 0, sumB = 0, n = p->HistoryCount;
            for (int i = 0; i < n; i++)
            {
                int v = p->History[i];
                sumR += (v >> 16) & 0xFF;
                sumG += (v >> 8) & 0xFF;
                sumB += v & 0xFF;
            }
            // Adding n / 2 rounds to nearest. Red values 255 and 254 with n = 2 give (509 + 1) / 2
            // = 255.
            p->LiveR = (byte)((sumR + n / 2) / n);
            p->LiveG = (byte)((sumG + n / 2) / n);
            p->LiveB = (byte)((sumB + n / 2) / n);
            DeltaEUnmanaged.RgbToLab(p->LiveR, p->LiveG, p->LiveB, out p->LiveL, out p->LiveA, out p->LiveBStar);
        }

        private static double DeltaE_CalculateDeltaE(DeltaEUnmanaged* p)
        {
            // Euclidean distance in Lab. Differences of 3, 4 and 0 give 5.
            double dl = p->LiveL - p->ReferenceL;
            double da = p->LiveA - p->ReferenceA;
            double db = p->LiveBStar - p->ReferenceBStar;
            return Math.Sqrt(dl * dl + da * da + db * db);
        }

        /// <summary>
        /// Both this and the Avx2 variant forward to the same NativeMethods.GetAreaAverage call.
        /// </summary>
        protected static int GetAreaAverageCpu(int width, int height, long topLine, long rowMask, byte* image, int roiX, int roiY, int roiWidth, int roiHeight)
        {
            return NativeMethods.GetAreaAverage(width, height, topLine, rowMask, image, roiX, roiY, roiWidth, roiHeight);
        }

        protected static int GetAreaAverageAvx2(int width, int height, long topLine, long rowMask, byte* image, int roiX, int roiY, int roiWidth, int roiHeight)
        {
            return NativeMethods.GetAreaAverage(width, height, topLine, rowMask, image, roiX, roiY, roiWidth, roiHeight);
        }
    }
}
