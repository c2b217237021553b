/*
 * Runs a Bayer-style demosaic of the current gray image into a new BGRA image and times it. The
 * handler reads all parameters from toolbar text boxes and combo boxes. It picks an IDemosaicing
 * implementation and algorithm constant from the method combo, then calls either ToBGRA or Process
 * on every timing iteration. It shows the average time per iteration and adds the result as a new
 * image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ImagingCore;
using ImagingCore.Contracts;
using Brilato.Core.ImageProcessing;
using TubeSpeedAlgorithms;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    partial class FormMain
    {
        private void DemosaicingPprocessToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // Only a gray input is processed; with no image or a color image the handler returns
            // without any message.
            if (CurrentImage == null || !CurrentImage.IsGray)
                return;

            // These fields are read with int.Parse and float.Parse, which throw FormatException on
            // text that is not a number.
            var xPos = int.Parse(DemosaicingFristRedXtoolStripTextBox5.Text);
            var yPos = int.Parse(DemosaicingFristRedYtoolStripTextBox5.Text);
            var multiNumOfThreads = int.Parse(DemosaicingNumThreadstoolStripTextBox5.Text);
            // The value typed in the gain box is the one passed to Process as Offset.
            var Offset = float.Parse(DemosaicingGaintoolStripTextBox5.Text);
            var b = float.Parse( ColorCorrectionBtoolStripTextBox5.Text);
            var g = float.Parse( ColorCorrectionGtoolStripTextBox5.Text);
            var r = float.Parse( ColorCorrectionRtoolStripTextBox5.Text);
            var k = float.Parse( DemosaicingSaturationMatixKtoolStripTextBox5.Text);
            // The mode is matched on exact combo text; any other text takes the Process branch.
            bool enableMV = DemosaicingEnableMODEtoolStripComboBox3.Text == "ENABLE_MODE_MV";


            var input = CurrentImage;
            var roi = new Rectangle(0,0,input.Width, input.Height);
            // The output is two pixels narrower and two pixels shorter than the input; for
            // example, a 640x480 input gives a 638x478 BGRA image.
            var output = new Image(roi.Width-2, roi.Height-2, false, "bgraImage", false, true);

            IDemosaicing dm;
            int algorithm = 0;

            // The method is matched on exact combo text, and any unmatched text falls back to
            // DemosaicingCpu with Convert_Label.
            if (DemosaicingMethodtoolStripComboBox3.Text == "BilinearCross_AVX2")
            {
                dm = new DemosaicingAvx2();
                algorithm = DemosaicingAvx2.Convert_BilinearCross;
            }
            else if (DemosaicingMethodtoolStripComboBox3.Text == "BilinearCross_SSE")
            {
                dm = new DemosaicingSSE();
                algorithm = DemosaicingSSE.Convert_BilinearCross;
            }
            else if (DemosaicingMethodtoolStripComboBox3.Text == "BilinearCross_CPU")
            {
                dm = new DemosaicingCpu();
                algorithm = DemosaicingCpu.Convert_BilinearCross;
            }
            else if (DemosaicingMethodtoolStripComboBox3.Text == "BilinearDiagonal_CPU")
            {
                dm = new DemosaicingCpu();
                algorithm = DemosaicingCpu.Convert_BilinearDiagonal;
            }
            else {
                dm = new DemosaicingCpu();
                algorithm = DemosaicingCpu.Convert_Label;
            }

            var sw = new Stopwatch();
            sw.Start();
            for (int i = 0; i < timeMeasurementLoop; i++)
            {
                // Both images are locked and unlocked inside the loop, so the timed cost includes
                // locking as well as the conversion.
                BitmapData bmpData = input.Lock();
                BitmapData bgraBmpData = output.Lock();
                if (enableMV)
                {
                    // The ToBGRA path takes the saturation factor k, while Process takes the
                    // offset and the three per-channel b, g and r factors instead.
                    dm.ToBGRA(
                        bmpData.Scan0, bmpData.Stride, roi,
                        bgraBmpData.Scan0, bgraBmpData.Width,
                        0, -1, 0,
                        xPos, yPos,
                        255,
                        multiNumOfThreads,
                        k, algorithm);
                }
                else
                {
                    dm.Process(
                        bmpData.Scan0, bmpData.Stride, roi,
                        bgraBmpData.Scan0, bgraBmpData.Width,
                        0, -1, 0,
                        xPos, yPos,
                        255,
                        multiNumOfThreads,
                        Offset,
                        b,
                        g,
                        r,
                        algorithm);
                }

                input.Unlock(bmpData);
                output.Unlock(bgraBmpData);
            }

            sw.Stop();
            // The average is the total time divided by the loop count; for example, 500 ms over
            // 100 iterations reports 5 ms.
            var ret = $"Time={sw.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms";
            // The title shows the numeric algorithm constant, not the combo text.
            MessageBox.Show(ret, $"Demosaicing {algorithm}", MessageBoxButtons.OK, MessageBoxIcon.Information);

            AddImage(output, AddImageType.Simple);
        }
    }
}
