using System;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace TubeScan
{
    /// <summary>
    /// Copies the stripes of the stripe cameras side by side into the ring buffer. Which way is
    /// used follows the master camera's colour saturation: at 1 the lines are copied as they are,
    /// otherwise each pixel's colour is moved away from (or towards) its gray value by the
    /// saturation factor while copying.
    /// </summary>
    public class CopyStripeContext
    {
        private readonly Func<double> m_GetSaturation;
        private double? m_Saturation;

        public CopyStripeContext(Func<double> getSaturation)
        {
            m_GetSaturation = getSaturation;
        }

        /// <summary>
        /// The master camera's saturation changed.
        /// </summary>
        public void UpdateStrategy(double saturation)
        {
            m_Saturation = saturation;
        }

        /// <summary>
        /// Copies camera i's stripe (BGRA, sensor width pixels per line, the lines to skip at the
        /// top left out) to ring buffer line aTopLines[i], right of the used pixels of the cameras before
        /// it.
        /// </summary>
        public unsafe void CopyStripe(ExclusiveNativeSnapshotBuffer aBuffer, long[] aTopLines, IntPtr[] aInputDatas, int[] usedPixels)
        {
            if (m_Saturation == null)
            {
                m_Saturation = m_GetSaturation();
            }
            double saturation = m_Saturation.Value;
            bool plainCopy = Math.Abs(saturation - 1d) < 1e-6;

            var stripeCamera = ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
            var scanMode = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
            long sourceLineLength = (long)stripeCamera.StripeCameraSensorWidthPX * 4;
            var skip = tsProductionData.Instance.NumberOfLinesToSkipFromTopDuringCopyStripe;

            long column = 0;
            for (int i = 0; i < aInputDatas.Length; column += usedPixels[i], i++)
            {
                int copyLength = usedPixels[i] * 4;
                int skipLines = skip[Math.Min(i, skip.Length - 1)];
                int lines = scanMode.CameraStripeHeight_lines - skipLines;
                for (int r = 0; r < lines; r++)
                {
                    byte* src = (byte*)aInputDatas[i] + (skipLines + r) * sourceLineLength;
                    byte* dst = (byte*)aBuffer.GetRowPtr((int)((aTopLines[i] + r - aBuffer.TopLine) & aBuffer.CircularRowsMask)) + column * 4;
                    if (plainCopy)
                    {
                        Buffer.MemoryCopy(src, dst, copyLength, copyLength);
                    }
                    else
                    {
                        for (int x = 0; x < copyLength; x += 4)
                        {
                            double gray = (src[x] + src[x + 1] + src[x + 2]) / 3d;
                            dst[x] = Saturate(gray + saturation * (src[x] - gray));
                            dst[x + 1] = Saturate(gray + saturation * (src[x + 1] - gray));
                            dst[x + 2] = Saturate(gray + saturation * (src[x + 2] - gray));
                            dst[x + 3] = src[x + 3];
                        }
                    }
                }
            }
        }

        private static byte Saturate(double value)
        {
            return value <= 0 ? (byte)0 : value >= 255 ? (byte)255 : (byte)(value + 0.5);
        }
    }
}
