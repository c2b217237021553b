/*
 * Drives and times the imaging core's registration, resampling, centroid, edge and feature-map
 * routines from the main form's menu handlers. Each handler reads its parameters from tool-strip
 * boxes and runs the routine timeMeasurementLoop times under a Stopwatch. It then reports the mean
 * time in a message box or the trace output and adds any result image with AddImage. Registration
 * matches CurrentImage (reference) against ImageBeforeCurrent (live) inside Roi through the shared
 * nqRegistration field, which processToolStripMenuItem_Click assigns before Process_SAD_SSD reads
 * it. Images are locked for a raw pointer and stride, handed to native routines, then unlocked.
 */
using AuxiliaryFunctions;
using Brilato.Core.ImageProcessing;
using ImageUI;
using Native;
using Brilato.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Linq;
using TubeHardware;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    public partial class FormMain : Form
    {
        #region SAD/SSD/NCC Registration
        /// <summary>
        /// Matches an upsampled reference inside an upsampled window of the live image. The live
        /// window is roi widened by upSampleSearchSize on every side and clamped to the image. It
        /// is upsampled into liveUpsampled, then the whole of referenceUpsampled is searched for
        /// inside it. The returned point is whatever ProcessGray8 reports, in upsampled pixels.
        /// </summary>
        Point ExecuteRegistrationSubpixelCpu(Image liveImage, Image referenceUpsampled, Image liveUpsampled, Rectangle roi, Size upSampleSearchSize, Size upsampleScale)
        {
            // centroid is where the pattern starts in upsampled live coordinates: the left/top
            // margin actually available in the widened window, times the scale.
            Point centroid = new Point(0, 0);
            var minX = roi.X - upSampleSearchSize.Width;
            // Example with a 5-pixel search and scale 4: roi.X=3 gives minX=-2, clamped to 0, and
            // only 3 pixels of margin, so centroid.X=12. roi.X=10 gives minX=5 and centroid.X=20.
            if (minX < 0)
            {
                minX = 0;
                centroid.X = roi.X * upsampleScale.Width;
            }
            else
            {
                centroid.X = upSampleSearchSize.Width * upsampleScale.Width;
            }
            var minY = roi.Y - upSampleSearchSize.Height;
            if (minY < 0)
            {
                minY = 0;
                centroid.Y = roi.Y * upsampleScale.Height;
            }
            else
            {
                centroid.Y = upSampleSearchSize.Height * upsampleScale.Height;
            }
            // Right and bottom edges are clamped to the last column/row. Example: roi.X=10, width
            // 20, search 5, image width 32 gives min(31, 34)=31, so w=31-5+1=27.
            var maxX = Math.Min(liveImage.Width - 1, roi.X + roi.Width + upSampleSearchSize.Width - 1);
            var maxY = Math.Min(liveImage.Height - 1, roi.Y + roi.Height + upSampleSearchSize.Height - 1);
            var w = maxX - minX + 1;
            var h = maxY - minY + 1;
            var scaleW = upsampleScale.Width;
            var scaleH = upsampleScale.Height;
            Rectangle roiLive = new Rectangle(minX, minY, w, h);
            // The upsampled live window has to be produced here, before the lock below reads its
            // pixels.
            ProcessUpsampling(liveImage, roiLive, upsampleScale, liveUpsampled);

            // determine over all offset
            var bdRefImage = referenceUpsampled.Lock();
            var bdLiveImage = liveUpsampled.Lock();

            // quality is filled by the match but not returned by this method.
            Point searchRegion;
            double quality;
            // The search extent is scaled like the origin, so a 5x5 search at 4x4 scale becomes
            // 20x20 upsampled pixels.
            nqRegistration.ProcessGray8(bdRefImage.Scan0, bdRefImage.Stride, new Size(bdRefImage.Width, bdRefImage.Height),
            new Rectangle(0, 0, bdRefImage.Width, bdRefImage.Height),//The image of all ROE
            bdLiveImage.Scan0, bdLiveImage.Stride, new Size(bdLiveImage.Width, bdLiveImage.Height),
            new Point(centroid.X, centroid.Y),//The origin of the pattern range to be matched
            new Size(upSampleSearchSize.Width * upsampleScale.Width, upSampleSearchSize.Height * upsampleScale.Height), //The range of the search range for match
            0, -1, out searchRegion, out quality);

            // Both locks are released only after the native call has finished reading the
            // pointers.
            referenceUpsampled.Unlock(bdRefImage);
            liveUpsampled.Unlock(bdLiveImage);

            return searchRegion;
        }

        /// <summary>
        /// Matches Roi of referenceImage against liveleImage with whatever nqRegistration currently
        /// holds. searchRegion becomes the offset and quality is passed through. On any exception
        /// the error is shown and a default-constructed MatchingResult is returned instead.
        /// </summary>
        MatchingResult Process_SAD_SSD(Image referenceImage, Image liveleImage, Size searchSize)
        {
            try
            {
                Point searchRegion = new Point(0, 0);
                double quality = 0;
                var bdRefImage = referenceImage.Lock();
                var bdLiveImage = liveleImage.Lock();
                try
                {
                    // The reference's IsGray alone chooses the routine, and the live image goes to
                    // the same routine, so both images must share that pixel format. The gray path
                    // passes strides and starts at the Roi origin; the other path passes no
                    // strides.
                    if (referenceImage.IsGray)
                        nqRegistration.ProcessGray8(bdRefImage.Scan0, bdRefImage.Stride, new Size(bdRefImage.Width, bdRefImage.Height), Roi,
                 bdLiveImage.Scan0, bdLiveImage.Stride, new Size(bdLiveImage.Width, bdLiveImage.Height),
                 new Point(Roi.X, Roi.Y),
                            searchSize,
                            0, -1, out searchRegion, out quality);
                    else
                        nqRegistration.Process(bdRefImage.Scan0, bdLiveImage.Scan0, new Size(bdRefImage.Width, bdRefImage.Height), Roi,
                            searchSize,
                            0, -1, out searchRegion, out quality);
                }
                finally
                {
                    // The unlocks also run if the native call throws, so a failed match leaves
                    // neither image locked.
                    referenceImage.Unlock(bdRefImage);
                    liveleImage.Unlock(bdLiveImage);
                }
                // searchRegion is taken as the offset of the live image relative to Roi.
                return new MatchingResult() { OffsetX = searchRegion.X, OffsetY = searchRegion.Y, Quality = quality };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Matching error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return new MatchingResult();
        }

        /// <summary>
        /// Variant with an explicit roi. Only the live image's pointer, stride and size reach
        /// Process, and the reference's IsGray is passed as the format flag. Exceptions are
        /// reported like in Process_SAD_SSD and yield a default MatchingResult.
        /// </summary>
        MatchingResult Process_SAD_SSD_WithDownSample(Image referenceImage, Image liveleImage, Size searchSize,Rectangle roi)
        {
            try
            {
                Point searchRegion = new Point(0, 0);
                double quality = 0;

                var bdRefImage = referenceImage.Lock();
                var bdLiveImage = liveleImage.Lock();
                nqRegistration.Process(bdLiveImage.Scan0, bdLiveImage.Stride, new Size(bdLiveImage.Width, bdLiveImage.Height), roi,
                               searchSize,
                    0, -1, referenceImage.IsGray, out searchRegion, out quality);
                referenceImage.Unlock(bdRefImage);
                liveleImage.Unlock(bdLiveImage);
                return new MatchingResult() { OffsetX = searchRegion.X, OffsetY = searchRegion.Y, Quality = quality };

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Matching error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return new MatchingResult();
        }

        /// <summary>
        /// Sets up the template from Roi of CurrentImage and the live image from ImageBeforeCurrent
        /// at the Roi origin, then runs the match. The three calls must come in this order. Only
        /// the peak position is copied into the result, and Quality keeps its default.
        /// </summary>
        MatchingResult ProcessFastNcc64x64(Size searchSize)
        {
            try
            {
                int peakX,peakY;
                var nq1DConv = new Brilato.Core.nqFastNcc64x64();
                nq1DConv.SetupTemplateImage(CurrentImage.ToBuffer(),Roi.X,Roi.Y,Roi.Width,Roi.Height,false);
                nq1DConv.SetupLiveImage(ImageBeforeCurrent.ToBuffer(), Roi.X, Roi.Y);
                nq1DConv.Registration(false,false,0,out peakX,out peakY);
                return new MatchingResult() { OffsetX = peakX, OffsetY = peakY };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Matching error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return new MatchingResult();
        }
        #endregion
        

        /// <summary>
        /// Times fastBlur3x3BGRA on the whole CurrentImage into a new non-gray image of the same
        /// size, then shows the blurred buffer as a new image. It returns at once when no image is
        /// loaded.
        /// </summary>
        private void fastBlur3x3BGRAToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(CurrentImage==null)
            {
                return;
            }
            using (Brilato.Core.ImageProcessing.Image blurredImage = new Brilato.Core.ImageProcessing.Image(CurrentImage.Width, CurrentImage.Height, false, "blurred", false, true))
            {
                var src = CurrentImage.ToBuffer();
                var dst = blurredImage.ToBuffer();
                Stopwatch sw1 = new Stopwatch();
                sw1.Start();
                for (int times = 0; times < timeMeasurementLoop; times++)
                {
                    TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRA(src, dst);
                }
                sw1.Stop();
                MessageBox.Show(string.Format("Time={0} ms",sw1.Elapsed.TotalMilliseconds / timeMeasurementLoop),
                                "fastBlur3x3BGRA",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                // The bitmap copy is made from dst before dst is disposed. blurredImage itself is
                // released by the using block.
                AddImage(new Brilato.Core.ImageProcessing.Image(dst.ToBitmap()), AddImageType.Simple);
                dst.Dispose();            
            }

        }
        
        /// <summary>
        /// Times ProcessX over Roi on the locked CurrentImage and writes the mean time and the last
        /// centroid to the trace. The pointer is passed with bd.Width, not the stride, as the row
        /// length.
        /// </summary>
        private void horizontalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            double centroid = 0;
            ImagingCore.Centroid centroider = new ImagingCore.Centroid();
            var bd = CurrentImage.Lock();
            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            for (int times = 0; times < timeMeasurementLoop; times++)
                centroid = centroider.ProcessX(bd.Scan0, bd.Width, Roi);
            sw2.Stop();
            TimeSpan t = sw2.Elapsed;
            Trace.WriteLine("RunTime(CPU)  = " + (t.TotalMilliseconds / timeMeasurementLoop).ToString());
            Trace.WriteLine("CentroidX (CPU) = " + centroid.ToString()
                + " ROI[x="+ Roi.X.ToString()
                + ", y=" + Roi.Y.ToString()
                + ", w=" + Roi.Width.ToString()
                + ", h=" + Roi.Height.ToString()          
                );
            CurrentImage.Unlock(bd);                
        }

        /// <summary>
        /// Vertical counterpart of the horizontal handler, using ProcessY with the same pointer,
        /// width and Roi.
        /// </summary>
        private void verticalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            double centroid = 0;
            ImagingCore.Centroid centroider = new ImagingCore.Centroid();
            var bd = CurrentImage.Lock();
            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            for (int times = 0; times < timeMeasurementLoop; times++)
                centroid = centroider.ProcessY(bd.Scan0, bd.Width, Roi);
            sw2.Stop();
            TimeSpan t = sw2.Elapsed;
            Trace.WriteLine("RunTime(CPU)  = " + (t.TotalMilliseconds/ timeMeasurementLoop).ToString());
            Trace.WriteLine("CentroidY (CPU) = " + centroid.ToString()
                       + " ROI[x=" + Roi.X.ToString()
                       + ", y=" + Roi.Y.ToString()
                       + ", w=" + Roi.Width.ToString()
                       + ", h=" + Roi.Height.ToString()
                       );
            CurrentImage.Unlock(bd);
        }

        /// <summary>
        /// Measures displacement between CurrentImage and ImageBeforeCurrent along one axis. It
        /// does an integer registration first, then compares sub-pixel centroids of the two matched
        /// windows. Bad text in the search-window boxes makes int.Parse throw a FormatException
        /// here.
        /// </summary>
        private void processToolStripMenuItem_Click(object sender, EventArgs e)
        {

            MatchingResult matchingResult = new MatchingResult();
            int window_x = int.Parse(toolStripTextBox1.Text);
            int window_y = int.Parse(toolStripTextBox2.Text);
            string searchMethod = toolStripComboBox1.Text;
            Stopwatch sw1 = new Stopwatch();
            sw1.Start();
            for (int times = 0; times < timeMeasurementLoop; times++)
            {
                // The implementation is chosen and created inside the timed loop, so its
                // construction counts in the registration time. Text matching none of the four
                // names keeps the previous nqRegistration instance.
                if (searchMethod == "Icon Based SSD")
                    nqRegistration = new ImagingCore.SumOfSquaredDifferencesCpu();
                else if (searchMethod == "Icon Based SSD_AVX2")
                    nqRegistration = new ImagingCore.SumOfSquaredDifferencesAvx2();
                else if (searchMethod == "Icon Based SAD")
                    nqRegistration = new ImagingCore.SumOfAbsoluteDifferencesCpu();
                else if (searchMethod == "Icon Based SAD_AVX2")
                    nqRegistration = new ImagingCore.SumOfAbsoluteDifferencesAvx2();
                // "1DProfile" skips registration and, below, both centroids, so the offset and
                // centroids keep their initial values.
                if (searchMethod != "1DProfile")
                    matchingResult = Process_SAD_SSD(CurrentImage, ImageBeforeCurrent, new Size(window_x, window_y));
            }
            sw1.Stop();
            TimeSpan t1 = sw1.Elapsed;

            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            double centroidReference = 0, centroidLive = 0,centroidReferenceY=0,centroidLiveY = 0;
            // The live window is Roi shifted by the integer offset, so its centroid is measured on
            // the area that matched the reference.
            Rectangle newRoiLive = new Rectangle(Roi.X + matchingResult.OffsetX, Roi.Y + matchingResult.OffsetY, Roi.Width, Roi.Height);
            if (toolStripComboBox2.Text == "Horizontal")
            {
                if (searchMethod != "1DProfile")
                {
                    ImagingCore.Centroid centroider = new ImagingCore.Centroid();
                    var bdRef = CurrentImage.Lock();
                    ImagingCore.Centroid centroider2 = new ImagingCore.Centroid();
                    var bdLive = ImageBeforeCurrent.Lock();
                    centroidReference = centroider.ProcessX(bdRef.Scan0, bdRef.Width, Roi);
                    centroidLive = centroider2.ProcessX(bdLive.Scan0, bdLive.Width, newRoiLive);

                    CurrentImage.Unlock(bdRef);
                    ImageBeforeCurrent.Unlock(bdLive);

                }
            }
            else
            {
                if (searchMethod != "1DProfile")
                {
                    ImagingCore.Centroid centroider = new ImagingCore.Centroid();
                    var bdRef = CurrentImage.Lock();
                    ImagingCore.Centroid centroider2 = new ImagingCore.Centroid();
                    var bdLive = ImageBeforeCurrent.Lock();
                    centroidReferenceY = centroider.ProcessY(bdRef.Scan0, bdRef.Width, Roi);
                    centroidLiveY = centroider2.ProcessY(bdLive.Scan0, bdLive.Width, newRoiLive);

                    CurrentImage.Unlock(bdRef);
                    ImageBeforeCurrent.Unlock(bdLive);

                }
            }
            sw2.Stop();
            TimeSpan t2 = sw2.Elapsed;

            // The names cross over here: centroidLive_new holds the CurrentImage (reference)
            // centroid and centroidReference_new the live one. The message box labels them
            // template/pattern and live/search accordingly.
            double centroidReference_new=centroidLive;
            double centroidLive_new = centroidReference;
            double offset = matchingResult.OffsetX;
            string Orientation = toolStripComboBox2.Text;
            if(Orientation!="Horizontal")
            {
                offset = matchingResult.OffsetY;
                centroidReference_new=centroidLiveY;
                centroidLive_new = centroidReferenceY;
            }
            // Displacement is the integer offset plus the sub-pixel centroid difference, reference
            // minus live. Example: offset 3, reference centroid 10.4, live centroid 10.1 gives 3 +
            // 0.3 = 3.3 pixels.
            double result_total = offset + (centroidLive_new - centroidReference_new);
            MessageBox.Show(
                   "searchMethod=" + searchMethod
                 + "\nRegistration window width=" + Roi.Width
                 + "\nRegistration window height=" + Roi.Height
                 + "\n"
                 + "Serach window width=" + window_x
                 + "\nSerach window height=" + window_y
                 + "\nregOffsetX =" + matchingResult.OffsetX
                 + "\nregOffsetY=" + matchingResult.OffsetY
                 + "\n" + Orientation + " centroid (template/pattern)=" + centroidLive_new.ToString("0.000")
                 + "\n" + Orientation + " centroid (live/search)=" + centroidReference_new.ToString("0.000")
                 + "\nDisplacement (pixels)=" + result_total.ToString("0.000")
                 + "\nTime (Registration)=" + (t1.TotalMilliseconds / timeMeasurementLoop).ToString() + " ms" + "\nTime (Centroid)=" + (t2.TotalMilliseconds / timeMeasurementLoop).ToString() + " ms"
                 , "Distance monitoring results (" + Orientation.ToLower() + ")"
                 , MessageBoxButtons.OK, MessageBoxIcon.Information);

            
        }

        /// <summary>
        /// Each of the four ROI boxes revalidates the whole rectangle on every edit, so while
        /// typing, boxes turn red until all four form a valid rectangle.
        /// </summary>
        private void toolStripTextBoxRoiX_TextChanged(object sender, EventArgs e)
        {
            ApplyRoi();
        }

        private void toolStripTextBoxRoiY_TextChanged(object sender, EventArgs e)
        {
            ApplyRoi();
        }

        private void toolStripTextBoxRoiWidth_TextChanged(object sender, EventArgs e)
        {
            ApplyRoi();
        }

        private void toolStripTextBoxRoiHeight_TextChanged(object sender, EventArgs e)
        {
            ApplyRoi();
        }

        /// <summary>
        /// Validates the four ROI boxes against CurrentImage and, when all pass, sets the selected
        /// area. A failing box is marked red. The colours return to normal only once every box is
        /// valid, so a corrected box stays red while another is still wrong. Nothing happens when
        /// no image is loaded.
        /// </summary>
        void ApplyRoi()
        {
            Image liveImg = CurrentImage;
            if (liveImg == null)
                return;
            bool errorfg = false;
            int x, y,w,h;
            // A failed TryParse leaves x at 0, which passes the range test, but errorfg is already
            // set, so the rectangle is still rejected.
            if (int.TryParse(toolStripTextBoxRoiX.Text, out x) == false)
            {
                toolStripTextBoxRoiX.ForeColor = Color.Red;
                errorfg = true;
            }
            if (x < 0 || x >= liveImg.Width)
            {
                toolStripTextBoxRoiX.ForeColor = Color.Red;
                errorfg = true;
            }
            if (int.TryParse(toolStripTextBoxRoiY.Text, out y) == false)
            {
                toolStripTextBoxRoiY.ForeColor = Color.Red;
                errorfg = true;
            }
            if (y < 0 || y >= liveImg.Height)
            {
                toolStripTextBoxRoiY.ForeColor = Color.Red;
                errorfg = true;
            }
            if (int.TryParse(toolStripTextBoxRoiWidth.Text, out w) == false)
            {
                toolStripTextBoxRoiWidth.ForeColor = Color.Red;
                errorfg = true;
            }
            // Only the right edge is tested against the image. Example: width 640, x=600, w=50
            // gives 650 > 640, so the width box turns red.
            if (x + w > liveImg.Width)
            {
                toolStripTextBoxRoiWidth.ForeColor = Color.Red;
                errorfg = true;
            }
            if (int.TryParse(toolStripTextBoxRoiHeight.Text, out h) == false)
            {
                toolStripTextBoxRoiHeight.ForeColor = Color.Red;
                errorfg = true;
            }
            if (y + h > liveImg.Height)
            {
                toolStripTextBoxRoiHeight.ForeColor = Color.Red;
                errorfg = true;
            }
            // On any error the selected area is left unchanged.
            if(errorfg==true)
            {
                return;
            }
            toolStripTextBoxRoiX.ForeColor = SystemColors.ControlText;
            toolStripTextBoxRoiY.ForeColor = SystemColors.ControlText;
            toolStripTextBoxRoiWidth.ForeColor = SystemColors.ControlText;
            toolStripTextBoxRoiHeight.ForeColor = SystemColors.ControlText;
            drawingContext.SetSelectedArea(new Rectangle(x, y, w, h), true);
        }

        private void applyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ApplyRoi();
        }

        /// <summary>
        /// Upsamples Roi of CurrentImage by the factors in the two boxes and adds the result with
        /// KeepRoi. Non-numeric factors make Int32.Parse throw here.
        /// </summary>
        private void toolStripMenuItem11_Click(object sender, EventArgs e)
        {
            int scaleX = Int32.Parse(toolStripTextBox3.Text);
            int scaleY = Int32.Parse(toolStripTextBox4.Text);

            Stopwatch sw1 = new Stopwatch();
            sw1.Start();
            // Runs once only, so the time of that single run is reported.
            var upSampleImage = CurrentImage.Upsample(Roi, new Size(scaleX, scaleY));
            sw1.Stop();
            MessageBox.Show(String.Format("scaleX=[{0}]\nscaleY=[{1}]\n", scaleX, scaleY)
                + string.Format("Time={0} ms", sw1.Elapsed.TotalMilliseconds)
                , "Upsampling", MessageBoxButtons.OK, MessageBoxIcon.Information);
            AddImage(upSampleImage, AddImageType.KeepRoi);
        }

        /// <summary>
        /// Downsamples Roi of CurrentImage by integer factors into a destination allocated once and
        /// reused by every timed run. The destination is then added as a new image.
        /// </summary>
        private void downSampleProcessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            int sizeX = Int32.Parse(downSamplingSizeX.Text);
            int sizeY = Int32.Parse(downSamplingSizeY.Text);
            // toGray is true unless the format text is "BGRA". This flag chooses both the
            // destination pixel format and the Process path used over BGRA2BGRA.
            bool toGray = downSamplingFormat.Text != "BGRA";
            var img = CurrentImage;
            // Integer division drops partial blocks. Example: a 100x60 Roi with factors 3x4 gives
            // a 33x15 destination. A factor of 0 throws DivideByZeroException here, outside any
            // try.
            var downSampleSize = new Size(Roi.Width / sizeX, Roi.Height / sizeY);
            var dstImg = new Brilato.Core.ImageProcessing.Image(downSampleSize.Width, downSampleSize.Height, toGray, "downSampleImage", false, true);
            Stopwatch sw1 = new Stopwatch();

            sw1.Start();
            for (int times = 0; times < timeMeasurementLoop; times++)
            {
                this.ProcessDownsampling(img,Roi, dstImg, new Size(sizeX, sizeY), toGray);
            }
            sw1.Stop();
            MessageBox.Show(String.Format("Time={0} ms\n", sw1.Elapsed.TotalMilliseconds / timeMeasurementLoop),
                "DownSampling", MessageBoxButtons.OK, MessageBoxIcon.Information);
            AddImage(dstImg, AddImageType.Simple);

        }
        /// <summary>
        /// Downsamples Roi of img into downsampleImage. Any exception is shown in a message box and
        /// then swallowed. The images are unlocked in either case.
        /// </summary>
        void ProcessDownsampling(Brilato.Core.ImageProcessing.Image img, Rectangle Roi, Brilato.Core.ImageProcessing.Image downsampleImage, Size downSampleSize, bool toGray)
        {
            try
            {
                ImagingCore.DownSampling downSampling = new ImagingCore.DownSampling();
                var lockImage = img.Lock();
                var lockDownsampleImage = downsampleImage.Lock();
                try
                {
                    // Only BGRA2BGRA receives the factors; Process gets the ROI, the gray flag and
                    // the destination size instead.
                    if (toGray)
                    {
                        downSampling.Process(lockImage.Scan0, lockImage.Stride, new Size(lockImage.Width, lockImage.Height), Roi, toGray, lockDownsampleImage.Scan0, lockDownsampleImage.Stride, new Size(lockDownsampleImage.Width, lockDownsampleImage.Height), 0, -1);
                    }
                    else
                    {
                        downSampling.BGRA2BGRA(lockImage.Scan0, lockImage.Stride, new Size(lockImage.Width, lockImage.Height), Roi, lockDownsampleImage.Scan0, lockDownsampleImage.Stride, new Size(lockDownsampleImage.Width, lockDownsampleImage.Height), 0, -1, downSampleSize.Width, downSampleSize.Height);
                    }
                }
                finally
                {
                    img.Unlock(lockImage);
                    downsampleImage.Unlock(lockDownsampleImage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Downsampling error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        /// <summary>
        /// Times edge detection with nqCanny on the whole CurrentImage, writing a byte and a dword
        /// feature map through snapshots of their buffers. Both maps are then shown as new images.
        /// The hysteresis and Gaussian parameters come from the boxes via float.Parse and
        /// Int32.Parse, which throw on bad text.
        /// </summary>
        private void  featureMapCannyPprocessToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var maxHyst = float.Parse(this.maxHysteresisThresholdtoolStripTextBox5.Text);
            var minHyst = float.Parse(this.minHysteresisThresholdtoolStripTextBox6.Text);
            var gaussianKernelSize = Int32.Parse(this.gaussianMaskSizetoolStripTextBox6.Text);
            var sigmaForGaussianKernel = float.Parse(this.sigmaForGaussianKerneltoolStripTextBox5.Text);
            // Edge dilation is done twice only when the box parses to exactly 1.
            bool performEdgeDilationTwice = Int32.Parse(this.performEdgeDilationTwicetoolStripTextBox5.Text) == 1;

            int times = timeMeasurementLoop;

            var pixelSource = this.CurrentImage.ToBuffer();

            var src = pixelSource.CreateSnapShot(0, pixelSource.Height);

            var byte_featureMapImg = new Brilato.Core.ImageProcessing.Image(pixelSource.Width, pixelSource.Height, false, "FeatureMapByte", false, true);

            var byte_featureMap = byte_featureMapImg.ToBuffer();

            var byte_featureMapSnapshot = byte_featureMap.CreateSnapShot(0, byte_featureMapImg.Height);

            var dWord_featureMapImg = new Brilato.Core.ImageProcessing.Image(pixelSource.Width, pixelSource.Height, false, "FeatureMapDWord", false, true);

            var dWord_featureMap = dWord_featureMapImg.ToBuffer();

            var dWord_featureMapSnapshot = dWord_featureMap.CreateSnapShot(0, dWord_featureMapImg.Height);

            Stopwatch sw1 = new Stopwatch();

            sw1.Start();
            for (int n = 0; n < timeMeasurementLoop; n++)
            {
                // Both detectors are constructed inside the timed loop, so their setup counts in
                // the reported time. timeMeasurementLoop is passed to them as well.
                Brilato.Core.nqCanny cannyRoutine = new Brilato.Core.nqCanny(pixelSource.Width, pixelSource.Height, maxHyst, minHyst, gaussianKernelSize, sigmaForGaussianKernel, performEdgeDilationTwice, times);
                Brilato.Core.nqCannyOptimized cannyRoutineOptimized = new Brilato.Core.nqCannyOptimized(pixelSource.Width, pixelSource.Height, maxHyst, minHyst, gaussianKernelSize, sigmaForGaussianKernel, performEdgeDilationTwice, times);
                // The maps are cleared before every run, so each run starts from empty output.
                byte_featureMapSnapshot.Clear();
                dWord_featureMapSnapshot.Clear();
                cannyRoutine.DetectCannyEdges(src, byte_featureMapSnapshot, dWord_featureMapSnapshot);
            }
            sw1.Stop();

            // The first image added shows the byte map as a grayscale bitmap, and the second wraps
            // the dword map buffer.
            var imgDWord = new Brilato.Core.ImageProcessing.Image(byte_featureMap.AsGrayscaleToBitmap());
            AddImage(imgDWord, AddImageType.Simple);

            var imgByte = new Brilato.Core.ImageProcessing.Image(dWord_featureMap);
            AddImage(imgByte, AddImageType.Simple);

            MessageBox.Show(String.Format("Time={0} ms", sw1.Elapsed.TotalMilliseconds / timeMeasurementLoop), "Feature Map Results", MessageBoxButtons.OK, MessageBoxIcon.Information);



            // The buffers and snapshots are disposed only after the result images have been built
            // from them.
            pixelSource.Dispose();
            src.Dispose();

            byte_featureMap.Dispose();
            byte_featureMapSnapshot.Dispose();

            dWord_featureMap.Dispose();
            dWord_featureMapSnapshot.Dispose();
        }

        /// <summary>
        /// Times FeatureMapGaussianSobelOtsu over the whole CurrentImage and shows the byte and
        /// dword feature maps. It is unsafe because the snapshots' memory is passed as raw
        /// pointers. Exceptions are shown under the "Gaussian Blur error" title.
        /// </summary>
        unsafe private void GaussianSobelOtsuProcessToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var thresholdBias = float.Parse(ThresholdBiasGSOUnmanagedtoolStripTextBox5.Text);
            var edgeDilation = Int32.Parse(EdgeDilationGSOUnmanagedtoolStripTextBox5.Text);
            int times = timeMeasurementLoop;

            try
            {
                var pixelSource = this.CurrentImage.ToBuffer();

                // The source snapshot is marked as using every column and row of the image before
                // it is processed.
                var src = pixelSource.CreateSnapShot(0, pixelSource.Height);
                src.ColumnsInUse = pixelSource.Width;
                src.RowsInUse = pixelSource.Height;
                var byte_featureMapGImg = new Brilato.Core.ImageProcessing.Image(pixelSource.Width, pixelSource.Height, false, "FeatureMapByte", false, true);

                var byte_featureMapG = byte_featureMapGImg.ToBuffer();

                var byte_featureMapSnapshot = byte_featureMapG.CreateSnapShot(0, byte_featureMapGImg.Height);


                var dWord_featureMapGImg = new Brilato.Core.ImageProcessing.Image(pixelSource.Width, pixelSource.Height, false, "FeatureMapDWord", false, true);

                var dWord_featureMapG = dWord_featureMapGImg.ToBuffer();

                var dWord_featureMapSnapshot = dWord_featureMapG.CreateSnapShot(0, dWord_featureMapGImg.Height);

                ImagingCore.BinaryMorphology binMorph = new ImagingCore.BinaryMorphology();

                ImagingCore.BinaryMorphology binMorph_2 = new ImagingCore.BinaryMorphology();

                // The dilation box gives a square dilation size. timeMeasurementLoop is passed as
                // a square size too, and the bias and the 0..255 range go to the constructor.
                ImagingCore.FeatureMapGaussianSobelOtsu featureMapGaussianSobelOtsu = new ImagingCore.FeatureMapGaussianSobelOtsu(pixelSource.Width, pixelSource.Height, thresholdBias, 0, 255, new Size(edgeDilation, edgeDilation), new Size(times, times));

                Stopwatch sw1 = new Stopwatch();

                sw1.Start();
                for (int n = 0; n < timeMeasurementLoop; n++)
                {
                    // The snapshot's TopLine and CircularRowsMask are passed with its pointer. The
                    // full image is processed from origin (0,0), with null as the last argument.
                    featureMapGaussianSobelOtsu.Process(src.MemoryPtr.ToPointer(), pixelSource.Stride, new Size(pixelSource.Width, pixelSource.Height), new Rectangle(0, 0, pixelSource.Width, pixelSource.Height), new Point(0, 0), src.TopLine, src.CircularRowsMask, byte_featureMapSnapshot.MemoryPtr.ToPointer(), dWord_featureMapSnapshot.MemoryPtr.ToPointer(), null);
                }
                sw1.Stop();


                // As in the Canny handler, the byte map is shown as grayscale first and the dword
                // map buffer second.
                var imgDWord = new Brilato.Core.ImageProcessing.Image(byte_featureMapG.AsGrayscaleToBitmap());
                AddImage(imgDWord, AddImageType.Simple);

                var imgByte = new Brilato.Core.ImageProcessing.Image(dWord_featureMapG);
                AddImage(imgByte, AddImageType.Simple);


                MessageBox.Show(string.Format("Time={0} ms", sw1.Elapsed.TotalMilliseconds / timeMeasurementLoop), "Gaussian Blur", MessageBoxButtons.OK, MessageBoxIcon.Information);

                pixelSource.Dispose();

                src.Dispose();

                byte_featureMapG.Dispose();

                byte_featureMapSnapshot.Dispose();

                dWord_featureMapG.Dispose();

                dWord_featureMapSnapshot.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Gaussian Blur error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Times EdgeSobel over Roi on a gray version of CurrentImage and adds the edge image. A
        /// colour image is converted with ToGray first, and a gray image is used directly.
        /// </summary>
        private void sobelEdgesUnmanagedToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {   
                Brilato.Core.ImageProcessing.Image grayImage;
                if (CurrentImage.IsGray)
                {
                    grayImage = CurrentImage;
                }
                else
                {
                    grayImage = CurrentImage.ToGray();
                }
                Brilato.Core.ImageProcessing.Image edgedImage = new Brilato.Core.ImageProcessing.Image(grayImage.Width, grayImage.Height,true,"EdgeImage",false,true);
                ImagingCore.EdgeSobel edgeSobel = new ImagingCore.EdgeSobel();
                var lockImage = grayImage.Lock();
                var lockEdgeImage = edgedImage.Lock();
                Stopwatch sw1 = new Stopwatch();
                // The finally releases both locks and disposes the converted gray copy even if the
                // Sobel call throws. CurrentImage itself is never disposed, because the comparison
                // skips it.
                try
                {
                    sw1.Start();
                    for (int i = 0; i < timeMeasurementLoop; i++)
                    {
                        edgeSobel.Process(lockImage.Scan0, lockImage.Stride, new Size(lockImage.Width, lockImage.Height), Roi, lockEdgeImage.Scan0);
                    }
                    sw1.Stop();
                }
                finally
                {
                    grayImage.Unlock(lockImage);
                    edgedImage.Unlock(lockEdgeImage);
                    if (grayImage != CurrentImage)
                        grayImage.Dispose();
                }

                // sw1 is declared outside the inner try, so the timing can still be reported after
                // the finally has run.
                AddImage(edgedImage, AddImageType.Simple);
                MessageBox.Show(String.Format("Time={0} ms", sw1.Elapsed.TotalMilliseconds / timeMeasurementLoop),
                    "Sobel Edge Detection", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Sobel Edge Detection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }


}
