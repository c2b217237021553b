/*
 * Form handlers for several image operations: a min/max filter on gray and green channels,
 * horizontal and vertical mirroring, copying the Roi rectangle, and distortion or undistortion
 * through DistortionService. The min/max handler splits the image into native buffers, applies
 * dilation and erosion in a timed loop and adds the resulting min and max planes as images. The
 * distortion handlers share CalculateDistortion, which checks for an image and a calibrated
 * service. CheckHasImage and ShowMessage give the common "no image" check and error dialog.
 */
using System;
using System.Windows.Forms;
using Native;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using TubeContracts.Inspection.Buffers;
using TubeSpeedAlgorithms;
using Brilato.Core.ImageProcessing;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    public partial class FormMain : Form
    {
        private void processToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;

            var img = CurrentImage;

            // The combo text is used as an index into this table: index 0, 1 or 2 passes 4, 8 or
            // 24 to the morphology calls. Any other index throws IndexOutOfRangeException inside
            // the timing loop.
            int[] eroDil = new[] { 4, 8, 24 };
            var erode = int.Parse(toolStripComboBoxMinMaxErosion.Text);
            var dilation = int.Parse(toolStripComboBoxMinMaxDilation.Text);
            double lightToleranceGray;
            double lightToleranceGreen;
            double colorToleranceGray;
            double colorToleranceGreen;
            // Only the four tolerance parses are guarded. The erosion and dilation parses above
            // throw directly on bad text.
            try
            {
                // Tolerances are entered as whole percentages; for example, "25" becomes 0.25.
                lightToleranceGray = int.Parse(toolStripTextBoxLightToleranceGray.Text) / 100.0;
                lightToleranceGreen = int.Parse(toolStripTextBoxLightToleranceGreen.Text) / 100.0;
                colorToleranceGray = int.Parse(toolStripTextBoxColorToleranceGray.Text) / 100.0;
                colorToleranceGreen = int.Parse(toolStripTextBoxColorToleranceGreen.Text) / 100.0;
            }
            catch
            {
                MessageBox.Show("Input error in tolerance field. Operation aborted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            var buf = img.ToBuffer(16);
            var W = buf.Width;
            var H = buf.Height;
            using (var tmpMin = new ExclusiveNativeBufferGrRGBTuple("minTmp", W, H) { ColumnsInUse = W, RowsInUse = H })
            using (var tmpMax = new ExclusiveNativeBufferGrRGBTuple("maxTmp", W, H) { ColumnsInUse = W, RowsInUse = H })
            {
                // The gray weights 0.299, 0.587 and 0.114 are the standard luma coefficients. The
                // split fills tmpMin and tmpMax, which then act as the sources for the morphology.
                TubeSpeedAlgorithms.nqAlgorithms.fastBGRASplitToGrGMinMaxByteClearBitsSigned(
                    buf, 0.299, 0.587, 0.114,
                    tmpMin, tmpMax, 0,
                    lightToleranceGray, lightToleranceGreen,
                    colorToleranceGray, colorToleranceGreen);

                using (var Min = new ExclusiveNativeBufferGrRGBTuple("min", W, H) { ColumnsInUse = W, RowsInUse = H })
                using (var Max = new ExclusiveNativeBufferGrRGBTuple("max", W, H) { ColumnsInUse = W, RowsInUse = H })
                {
                    // Min and Max start as copies of the split results.
                    tmpMin.Clone(Min);
                    tmpMax.Clone(Max);

                    var sw = new Stopwatch();
                    sw.Start();
                    for (int i = 0; i < timeMeasurementLoop; i++)
                    {
                        // Each iteration reads only from tmpMax and tmpMin and writes to Max and
                        // Min, so repeated timing runs recompute the same result instead of
                        // stacking filters. Only the Gray and G planes are filtered.
                        nqAlgorithms.fastDilationSignedByte(tmpMax.Gray, Max.Gray, eroDil[dilation]);
                        nqAlgorithms.fastDilationSignedByte(tmpMax.G, Max.G, eroDil[dilation]);

                        nqAlgorithms.fastErosionSignedByte(tmpMin.Gray, Min.Gray, eroDil[erode]);
                        nqAlgorithms.fastErosionSignedByte(tmpMin.G, Min.G, eroDil[erode]);
                    }
                    sw.Stop();
                    MessageBox.Show(
                        $"Time={sw.Elapsed.TotalMilliseconds/ timeMeasurementLoop} ms\n",
                        "MinMax", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);

                    // The bitmaps are built while the native buffers are still inside their using
                    // blocks, before they are disposed.
                    var mmin = new Image(Min.AsGrayscaleToBitmap(false), "Min");
                    var mmax = new Image(Max.AsGrayscaleToBitmap(false), "Max");

                    // Both images pass through ToUnsigned before they are added.
                    mmin.ToUnsigned();
                    mmax.ToUnsigned();

                    AddImage(mmin, AddImageType.Simple);
                    AddImage(mmax, AddImageType.Simple);
                }
            }

        }

        private void horizontalToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;
            // The mirror works in place on the current image, and Refresh repaints the form to
            // show it.
            CurrentImage.MirrorX();
            Refresh();
        }

        private void verticalToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;
            CurrentImage.MirrorY();
            Refresh();
        }

        private void copyRectangleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var input = CurrentImage;
            if (input == null)
                return;

            // Only color images are accepted; a gray image gets an error dialog.
            if (input.IsGray)
            {
                MessageBox.Show("Wrong image format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var roi = Roi;
            using (var maxBuf = input.ToBuffer())
            using (var minBuf = maxBuf.CloneEmpty())
            {
                maxBuf.CopyRectangle(minBuf, roi);
                AddImage(new Image(minBuf), AddImageType.Simple);
            }
        }

        private void distortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CalculateDistortion(false);
        }

        private void undistortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CalculateDistortion(true);
        }

        /// <summary>
        /// With doUndistort true, the image is undistorted, and with false it is distorted. Both
        /// calls pass true for the two flags.
        /// </summary>
        private void CalculateDistortion(bool doUndistort)
        {
            if (!CheckHasImage(out var image))
                return;

            // The service must be calibrated before either direction is used; otherwise an error
            // dialog is shown.
            if (!DistortionService.Calibrated)
            {
                ShowMessage("Distortion service not calibrated.");
                return;
            }

            System.Drawing.Bitmap result;
            if (doUndistort)
            {
                result = DistortionService.Undistort(image.Bitmap, true, true);
            }
            else
            {
                result = DistortionService.Distort(image.Bitmap, true, true);
            }

            // A null bitmap from the service is treated as failure and reported; a non-null result
            // is added as "temp".
            if (result != null)
                AddImage(new Image(result, "temp"), AddImageType.Simple);
            else
                ShowMessage("Distortion operation failed.");
        }

        /// <summary>
        /// The out value is null whenever the method returns false, and in that case the "no image"
        /// dialog has already been shown.
        /// </summary>
        private bool CheckHasImage(out Image image)
        {
            image = null;
            if (CurrentImage != null)
            {
                image = CurrentImage;
                return true;
            }
            ShowMessage("No image loaded, yet!");
            return false;
        }

        /// <summary>
        /// The title is always "Error", whatever the message, buttons or icon.
        /// </summary>
        private void ShowMessage(
            string message,
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.Error)
        {
            MessageBox.Show(message, "Error", buttons, icon);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
