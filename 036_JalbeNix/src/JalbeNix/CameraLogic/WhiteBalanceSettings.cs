/*
 * Lazily created singleton that turns a stored white balance bitmap into a per-pixel correction
 * buffer. CalculateWhiteBalanceBuffer finds the bitmap for the camera through CameraSpec and loads
 * it into the native buffer with the viewing mirror settings applied. Each pixel is then replaced
 * by per-channel gains computed from the configured channel averages. The settings objects are
 * fetched once, when the instance is built.
 */
using System.IO;
using Native;
using Brilato.Core;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using TubeContracts.Configuration;

namespace JalbeNix.CameraLogic
{
    public class WhiteBalanceSettings
    {
        /// <summary>
        /// These initializers run once, at first access of Instance. A missing or differently typed
        /// settings entry leaves the field null.
        /// </summary>
        private readonly IWebViewingSettings m_WebViewingSetting =
            ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;

        private readonly IScanModeInspectionSetting m_ScanModeInspectionSettings =
            ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

        private readonly IStripeCameraSettings m_StripeCameraSettings =
            ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;

        private static WhiteBalanceSettings instance;
        public static WhiteBalanceSettings Instance
        {
            get { return instance ?? (instance = new WhiteBalanceSettings()); }
        }

        private WhiteBalanceSettings()
        {
        }

        public bool[] UseShadowBuffers
        {
            get { return tsProductionData.Instance.UseWhiteBalanceShadowBuffer; }
        }

        public ExclusiveNativeBuffer[] Buffers
        {
            get { return tsMemory.Instance.WhiteBalanceBuffer; }
        }

        public ExclusiveNativeBuffer[] ShadowBuffers
        {
            get { return tsMemory.Instance.WhiteBalanceShadowBuffer; }
        }

        public int Multiplier
        {
            // Gives 128 >> (7 - divider): divider 7 gives 128, 5 gives 32, 0 gives 1.
            get { return 128 >> (7 - m_StripeCameraSettings.WhiteBalanceShiftDivider); }
        }

        private bool MirrorLeftRight
        {
            get { return m_WebViewingSetting.MirrorLeftRight; }
        }

        private bool MirrorUpDown
        {
            get { return m_WebViewingSetting.MirrorUpDown; }
        }

        private bool BackingBarIsAngled
        {
            get { return m_ScanModeInspectionSettings.BackingBarIsAngled; }
        }

        private string Directory
        {
            get { return AuxiliaryFunctions.IO.Directories.PathConfig; }
        }

        public void CalculateWhiteBalanceBuffer(IAcquisitionDevice camera, ExclusiveNativeBuffer buffer, int multiplier)
        {
            var fileName = GetWhiteBalanceFileName(camera);
            FillBufferWithImage(fileName, buffer);
            CalculateColorCorrection(buffer, multiplier);
        }

        private void CalculateColorCorrection(ExclusiveNativeBuffer buffer, int multiplier)
        {
            var ptr = buffer.MemoryPtr;
            int width = buffer.Width;
            int height = buffer.Height;
            unsafe
            {
                // Each pixel is treated as 32 bits: blue in bits 0–7, green in 8–15, red in 16–23.
                // The top byte is not read.
                var pixels = (uint*)ptr.ToPointer();
                double redNominator = m_StripeCameraSettings.WhiteBalRedAverage * multiplier;
                double greenNominator = m_StripeCameraSettings.WhiteBalGreenAverage * multiplier;
                double blueNominator = m_StripeCameraSettings.WhiteBalBlueAverage * multiplier;
                for (int iy = 0; iy < height; iy++)
                {
                    for (int ix = 0; ix < width; ix++)
                    {
                        var pos = iy * width + ix;
                        var pixel = pixels[pos];
                        // Math.Max is applied to the shifted whole value before the byte cast, so
                        // the cast keeps only that channel's low eight bits.
                        byte blue = (byte)System.Math.Max(1, pixel);
                        byte green = (byte)System.Math.Max(1, pixel >> 8);
                        byte red = (byte)System.Math.Max(1, pixel >> 16);
                        // The gain is nominator / channel, rounded and capped at 255. With a blue
                        // average of 200 and multiplier 32 the nominator is 6400; a blue value of
                        // 100 gives 64.5, which is stored as 64.
                        blue = (byte)System.Math.Min(255, blueNominator / blue + 0.5);
                        green = (byte)System.Math.Min(255, greenNominator / green + 0.5);
                        red = (byte)System.Math.Min(255, redNominator / red + 0.5);
                        // The gains are repacked in the same layout with the top byte set to zero.
                        pixels[pos] = ((uint)(red << 16)) + ((uint)(green << 8)) + blue;
                    }
                }
            }
        }

        private void FillBufferWithImage(string fileName, ExclusiveNativeBuffer buffer)
        {
            using (var bitmap = new System.Drawing.Bitmap(fileName))
            {
                if (MirrorLeftRight)
                    bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                if (MirrorUpDown)
                    bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                buffer.FromBitmapARGB(bitmap);
            }
        }

        /// <summary>
        /// The preferred variant follows BackingBarIsAngled, then the other variant is tried, then
        /// the model-only default. If none exists, the exception names the second specific file
        /// tried. For an angled bar with model M and serial S, the order is
        /// WhiteBalance_Angled_M_Stripe_S.bmp, WhiteBalance_M_Stripe_S.bmp, then
        /// WhiteBalance_M_Stripe.bmp.
        /// </summary>
        private string GetWhiteBalanceFileName(IAcquisitionDevice camera)
        {
            var spec = new CameraSpec(camera, this.Directory);
            var fileName = BackingBarIsAngled
                ? spec.GetWhiteBalanceFilename(true)
                : spec.GetWhiteBalanceFilename(false);
            if (File.Exists(fileName)) return fileName;
            fileName = BackingBarIsAngled
                ? spec.GetWhiteBalanceFilename(false)
                : spec.GetWhiteBalanceFilename(true);
            if (File.Exists(fileName)) return fileName;

            string defaultFilename = spec.GetDefaultWhiteBalanceFilename();
            if (File.Exists(defaultFilename))
            {
                // The message is shown only when white balance is switched on, but the default
                // file is returned either way.
                if(m_StripeCameraSettings.UseWhiteBalance)
                    TubeLog.nqShowMessage.Show(
                        string.Format("Could not find white balance file \"{0}\". Using default \"{1}\" instead.",
                                  fileName, defaultFilename));
                return defaultFilename;

            }
            throw new FileNotFoundException("White balance file could not be found", fileName);
        }
    }
}
