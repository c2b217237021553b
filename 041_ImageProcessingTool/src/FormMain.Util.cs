/*
 * Finds the maximum pixel value of the current color image within the Roi using the AVX2 utility
 * and times the call. The last result is shown in hexadecimal with the average time per iteration.
 */
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ImagingCore;
using ImagingCore.Contracts;

namespace ImageProcessingTool
{
    partial class FormMain
    {
        private void maximumPixelToolStripMenuItem2_Click(object sender, System.EventArgs e)
        {
            // Only color images are measured; gray images and a missing image return silently.
            if (CurrentImage == null || CurrentImage.IsGray)
                return;

            var input = CurrentImage;
            IUtility  util;
            util = new UtilityAvx2();
            uint max = 0;
            var sw = new Stopwatch();
            sw.Start();
            for(int i=0; i < timeMeasurementLoop; i++)
            {
                BitmapData bmpData = input.Lock();
                // The full bitmap size and the Roi are passed separately, so the search covers
                // only the Roi.
                max = util.BGRA_Max_avx2(bmpData.Scan0,
                    new System.Drawing.Size(bmpData.Width, bmpData.Height),
                    Roi,
                    0, -1);
                input.Unlock(bmpData);
            }
            sw.Stop();
            // The value is formatted in hexadecimal; for example, 255 shows as FF.
            var ret = $"max=[{max:X}]\n";
            ret += $"Time={sw.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms";
            MessageBox.Show(ret, "Maximum", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
