/*
 * Converts the current gray image to a BGRA image with the AVX2 converter, optionally with white
 * balancing, and times the conversion. The output has the size of the selected Roi, not of the
 * whole image. When white balancing is enabled, the previous image in the list is locked on each
 * iteration and passed as reference data together with a shift divider.
 */
using ImagingCore;
using ImagingCore.Contracts;
using Brilato.Core.ImageProcessing;
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ImageProcessingTool
{
    partial class FormMain
    {
        private void ToBGRAtoolStripMenuItem30_Click(object sender, EventArgs e)
        {
            // Only a gray image is converted; otherwise the handler returns silently.
            if (CurrentImage == null || !CurrentImage.IsGray)
                return;

            var multiNumOfThreads = int.Parse(toBGRAnoThreadstoolStripTextBox5.Text);
            // Only the exact text "Enable" turns white balancing on.
            var wbEnabled = (ToBgraWbEnabletoolStripComboBox3.Text == "Enable") ? true : false;
            var wbShitDivider = int.Parse(ToBgraWbShiftDividertoolStripComboBox3.Text);


            var input = CurrentImage;
            IGray2BGRA gray2bgra;

            // The output is sized from Roi, so the converter writes only the selected region.
            var output = new Image(Roi.Width, Roi.Height, false, "bgraImage", false, true);

            gray2bgra = new Gray2BGRAAvx2();

            var sw = new Stopwatch();
            sw.Start();
            for (int i = 0; i < timeMeasurementLoop; i++)
            {
                BitmapData bmpData = input.Lock();
                BitmapData bgraBmpData = output.Lock();
                if (wbEnabled)
                {
                    // The image before the current one supplies the reference for white balancing,
                    // and it is locked and unlocked in the same iteration.
                    var bg = ImageBeforeCurrent;
                    var bgBmpData = bg.Lock();
                    gray2bgra.ToBGRA(
                        bmpData.Scan0, bmpData.Stride, Roi,
                        bgraBmpData.Scan0, bgraBmpData.Width,
                        0, -1,
                        255,
                        multiNumOfThreads,
                        bgBmpData.Scan0, bgBmpData.Width,
                        wbShitDivider
                        );
                    bg.Unlock(bgBmpData);
                }
                else
                {
                    gray2bgra.ToBGRA(
                        bmpData.Scan0, bmpData.Stride, Roi,
                        bgraBmpData.Scan0, bgraBmpData.Width,
                        0, -1,
                        255,
                        multiNumOfThreads);
                }

                input.Unlock(bmpData);
                output.Unlock(bgraBmpData);
            }
            sw.Stop();
            // The reported time is the average per iteration over timeMeasurementLoop runs.
            var ret = $"Time={sw.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms";
            MessageBox.Show(ret, $"Gray2BGRA", MessageBoxButtons.OK, MessageBoxIcon.Information);
            AddImage(output, AddImageType.Simple);
        }
    }
}
