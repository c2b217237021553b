/*
 * Menu handlers on the main form that run native image filters, a comparison, a blob analysis, and
 * barcode and text readers on the current image and the shared Roi rectangle. Each handler reads
 * its settings from tool strip texts and, where a routine needs 8-bit gray input, crops or
 * converts the current image first. It then locks the bitmaps so their raw scan pointers can be
 * passed to the native routines, and repeats the work timeMeasurementLoop times under a Stopwatch.
 * The message box shows the mean time per iteration, and most handlers push their output image
 * into the form's list through AddImage after unlocking.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;

using Native;
using Brilato.Core.ImageProcessing;
using JalbeNix.Barcode.Data;
using JalbeNix.MxLib;
using JalbeNix.NumberRecognition.Data;
using ImagingCore;
using TubeContracts.Enums;
using TubeSpeedAlgorithms;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Blurs the current image, converted to gray if needed, with the native Gaussian filter
        /// into a new gray image of the same size, and reports the mean time per run.
        /// </summary>
        private void gaussianBlurUnmanagedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A gray current image is used as is. Any other image is converted with ToGray, so
                // the native filter always gets one byte per pixel.
                Image grayImg;
                if (CurrentImage.IsGray)
                    grayImg = CurrentImage;
                else
                    grayImg = CurrentImage.ToGray();


                // The destination has the full source size even though the filter is limited to
                // Roi, so the Roi coordinates index both buffers the same way.
                Image gaussianImg = new Image(grayImg.Width, grayImg.Height, true, "blurImage", false, editingEnabled: true);
                ImagingCore.BlurGaussian gaussian = new BlurGaussian();

                // Both bitmaps stay locked for the whole timing loop, so the scan pointers passed
                // to Process stay fixed while it runs repeatedly.
                BitmapData srcImageData = grayImg.Lock();
                BitmapData dstImageData = gaussianImg.Lock();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                // Every pass writes the same result again, so repeating the call only averages the
                // timing and does not blur more strongly. For example, 20 passes taking 50 ms in
                // total are reported as 2.5 ms.
                for (int i = 0; i < timeMeasurementLoop; i++)
                    gaussian.Process(srcImageData.Scan0, srcImageData.Stride, new Size(srcImageData.Width, srcImageData.Height), Roi, dstImageData.Scan0);

                stopwatch.Stop();

                grayImg.Unlock(srcImageData);
                gaussianImg.Unlock(dstImageData);


                AddImage(gaussianImg, AddImageType.Simple);

                // The mean is the total elapsed milliseconds divided by the loop count.
                MessageBox.Show(string.Format("Time={0} ms", stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop), "Gaussian Blur", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception from conversion, locking or the native call is shown in full, and
                // the form keeps running.
                MessageBox.Show(ex.ToString(), "Gaussian Blur error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        /// <summary>
        /// Runs the native Otsu threshold on the gray version of the current image. It reports the
        /// threshold value it found and the mean time per run.
        /// </summary>
        private void otsuThresholdUnmanagedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The bias text must parse as a float under the current culture. Otherwise
                // float.Parse throws and the catch below shows the error.
                float bias = float.Parse(BiasOtsuThresholdUnmannagedtoolStripTextBox5.Text);
                int thld = 0;

                Image grayImg;
                if (CurrentImage.IsGray)
                    grayImg = CurrentImage;
                else
                    grayImg = CurrentImage.ToGray();

                // The output is a new gray image of the source size, which Process fills inside
                // Roi.
                Image thresholdImg = new Image(grayImg.Width, grayImg.Height, true, "thresholdImage", false, editingEnabled: true);
                ImagingCore.ThresholdOtsu threshold = new ImagingCore.ThresholdOtsu();

                BitmapData srcData = grayImg.Lock();
                BitmapData dstData = thresholdImg.Lock();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                // Process returns the threshold it computed. Only the value from the last
                // iteration is kept, and it is identical each time because the input does not
                // change. The 255 and 0 are passed together with the bias.
                for (int i = 0; i < timeMeasurementLoop; i++)
                    thld = threshold.Process(srcData.Scan0, srcData.Stride, new Size(srcData.Width, srcData.Height), Roi, 255, 0, bias, dstData.Scan0);

                stopwatch.Stop();

                grayImg.Unlock(srcData);
                thresholdImg.Unlock(dstData);


                AddImage(thresholdImg, AddImageType.Simple);

                // The found threshold and the mean time per run are joined into one message.
                MessageBox.Show(string.Format("Threshold={0}\n", thld) +
                    string.Format("Time={0} ms", stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop), "Threshold", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Threshold error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Computes a deltaE value between the image before the current one and the current image
        /// inside Roi, using the implementation chosen in the combo box.
        /// </summary>
        private void deltaEprocessToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Only the exact text "AVX2" selects the vector implementation. Any other text,
            // including an empty one, selects the CPU one.
            string method = deltaEtoolStripComboBox3.Text;

            ImagingCore.Contracts.IDeltaE deltaEFunc;
            var imgFirst = ImageBeforeCurrent;
            var imgSecond = CurrentImage;

            // Both images stay locked from here until after the message box, because the deltaE
            // object built from the first pointer is used in every iteration.
            BitmapData bmpDataFirst = imgFirst.Lock();
            BitmapData bmpDataSecond = imgSecond.Lock();

            // The first image's pixels are handed to the constructor as the reference. Process
            // then compares the second image against it.
            if (method == "AVX2")
                deltaEFunc = new DeltaEAvx2(bmpDataFirst.Scan0, new Size(bmpDataFirst.Width, bmpDataFirst.Height), Roi, 0, -1, 1);
            else
                deltaEFunc = new DeltaECpu(bmpDataFirst.Scan0, new Size(bmpDataFirst.Width, bmpDataFirst.Height), Roi, 0, -1, 1);

            double deltaE = 0;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Each iteration compares the same two buffers, so deltaE ends up holding the result
            // of the last run.
            for (int i = 0; i < timeMeasurementLoop; i++)
                deltaE = deltaEFunc.Process(bmpDataSecond.Scan0, new Size(bmpDataSecond.Width, bmpDataSecond.Height), Roi, 0, -1);

            stopwatch.Stop();
            // The value is printed with five decimals together with the Roi used, so results from
            // different regions can be told apart.
            MessageBox.Show(string.Format("deltaE={0:F5}\nROI[x={1}, y={2}, w={3}, h={4}]\n", deltaE, Roi.X, Roi.Y, Roi.Width, Roi.Height) +
                string.Format("Time={0} ms", stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop), "deltaE " + method, MessageBoxButtons.OK, MessageBoxIcon.Information);

            imgFirst.Unlock(bmpDataFirst);
            imgSecond.Unlock(bmpDataSecond);
        }

        /// <summary>
        /// Stacks every listed image that has the current image's width and pixel format into one
        /// tall image, in list order.
        /// </summary>
        private void concatenateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var current = CurrentImage;
            if(current == null)
            {
                MessageBox.Show("No image loaded");
                return;
            }

            // Height is not part of the filter, so images of any height can be stacked as long as
            // the width and format match.
            var imagesSameSize = images.Where(i => i.Width == current.Width && i.Bitmap.PixelFormat == current.Bitmap.PixelFormat).ToList();
            // At least two matching entries are needed, since stacking fewer would produce nothing
            // new.
            if(imagesSameSize.Count < 2)
            {
                MessageBox.Show("Not enough images of same size as current!");
                return;
            }

            // The output height is the sum of the heights. For example, three 640-wide images of
            // heights 100, 200 and 150 give a 640x450 image.
            int numberOfRows = imagesSameSize.Sum(x => x.Height);
            // The output is gray only when the current image is 8bpp indexed. Every other format
            // produces a color image.
            Image bigImage = new Image(current.Width, numberOfRows, isGray: current.Bitmap.PixelFormat == PixelFormat.Format8bppIndexed, name: "big", editingEnabled: true);

            int rectStartY = 0;
            // rectStartY moves down by each image's height. In the example above, the images are
            // drawn at y = 0, 100 and 300.
            imagesSameSize.ForEach(img =>
            {
                var rect = new Rectangle(0, rectStartY, current.Width, img.Height);
                bigImage.DrawImage(img, rect);

                rectStartY += img.Height;
            });

            AddImage(bigImage, AddImageType.Simple);
        }
        /// <summary>
        /// Cuts the current image into Roi-sized tiles, starting at the Roi's corner and continuing
        /// right and down to the image edges. Each tile is added as its own image.
        /// </summary>
        private void cropToEndToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;

            var current = CurrentImage;
            var roi = Roi;

            // The tile counts come from the full image size divided by the Roi size, not from the
            // space left after the Roi offset. The Roi width and height must therefore be nonzero.
            int roiCountX = (current.Width / roi.Width);
            int roiCountY = (current.Height / roi.Height);

            List<Image> cropped = new List<Image>();

            for (int j = 0; j < roiCountY; j++)
            {
                for (int i = 0; i < roiCountX; i++)
                {
                    // Tile origins step by the Roi size. For example, with a 1000x500 image and a
                    // 300x200 Roi at (100, 50), the counts are 3 and 2, x takes the values 100,
                    // 400 and 700, and y takes 50 and 250.
                    int x = roi.X + (i * roi.Width);
                    int y = roi.Y + (j * roi.Height);

                    // Because the counts ignore the offset, some origins can fall on or past the
                    // image edge. Those tiles are skipped.
                    if (x >= current.Width || y >= current.Height)
                        continue;

                    // Tiles that cross the edge are clipped, so the last tile in a row or column
                    // can be smaller than the Roi.
                    int right = Math.Min(current.Width, x + roi.Width);
                    int bottom = Math.Min(current.Height, y + roi.Height);

                    var crop = CurrentImage.Crop(Rectangle.FromLTRB(x, y, right, bottom), "temp");
                    cropped.Add(crop);
                }
            }

            cropped.ForEach(c => AddImage(c, AddImageType.Simple));
        }

        /// <summary>
        /// Reads one barcode from the Roi of the current image with the settings from the tool
        /// strip, repeating the read timeMeasurementLoop times. It then shows the decoded text, the
        /// grade, the geometry and the mean time per read.
        /// </summary>
        private void BarcodeDecoderPprocessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            string method = BarcodeDecoderMethodtoolStripComboBox3.Text;

            // Like the other flags below, this one is true only when the item's text matches the
            // given string exactly. Any other text, including an empty one, means false.
            bool detectBarcode = enableDetectBarcodeToolStripMenuItem.Text == "Enable Detect Barcode";

            bool blackForeground = obrForegroundtoolStripComboBox3.Text == "ForegroundBlack";
            // The speed text must be an integer and is cast to BarcodeDetectionSpeed. The timeout,
            // rotation and angle tolerance fields must parse the same way.
            int readSpeed = int.Parse(obrSpeedtoolStripComboBox3.Text);
            string barcodeType = obrTypetoolStripComboBox3.Text;

            bool waitToGrade = obrGradingtoolStripComboBox3.Text == "Enable Grading";
            bool checkQuietZone = checkQuietZoneToolStripMenuItem.Text == "Check Quiet Zone";

            double rotateDegrees = double.Parse(obrRotationtoolStripTextBox5.Text);
            int timeout = int.Parse(obrTimeouttoolStripTextBox5.Text);

            int searchAngleTolerance = int.Parse(obrSearchAngleTolerancetoolStripTextBox5.Text);

            BarcodeGradingResultsReportingMethod gradeReportMethod;
            // Any text other than the two named methods selects LOWEST, the decoder's default.
            if (obrGradesReprotingMethod.Text == "GradesLowest")
                gradeReportMethod = BarcodeGradingResultsReportingMethod.LOWEST;
            else if (obrGradesReprotingMethod.Text == "GradesMedian")
                gradeReportMethod = BarcodeGradingResultsReportingMethod.MEDIAN;
            else
                gradeReportMethod = BarcodeGradingResultsReportingMethod.LOWEST;

            string indgrd1D = OBREnableIndividualGrade1D.Text;
            string indgrd2D = OBREnableIndividualGrade2D.Text;

            bool checkPosition = checkPositiontoolStripComboBox3.Text == "Check Position";
            bool positionAccuayHigh = positionAccurayLowToolStripMenuItem.Text == "PositionAccurayHigh";

            // The decoder fills this result object by reference. It is printed after the loop.
            TubeContracts.Inspection.Features.Barcode.IBarcodeInspectionResult result = new BarcodeInspectionResult();

            // Only one method text is handled. Every other choice falls through to the
            // not-implemented message.
            if (method == "MIL")
            {
                // Gray input is cropped to Roi directly. Color input instead gets an empty
                // Roi-sized gray image, which the conversion inside the loop fills.
                Image grayImage;
                if (CurrentImage.IsGray)
                    grayImage = CurrentImage.Crop(Roi, "GrayImage");
                else
                    grayImage = new Image(Roi.Width, Roi.Height, true, "GrayImage", false, true);

                // Everything read above is handed to the decoder, with the grading acceptance
                // level fixed at NONE.
                var decoder = new JalbeNix.MxLib.OBR(timeout, blackForeground, (BarcodeDetectionSpeed)readSpeed,
                    waitToGrade, checkQuietZone, barcodeType, rotateDegrees, BarcodeGradingAcceptanceLevel.NONE,
                    gradeReportMethod, searchAngleTolerance, indgrd1D, indgrd2D, checkPosition, positionAccuayHigh);

                // The decoder gets the gray image's size, stride and scan pointer once, before
                // timing starts. Every later step writes to or reads from that same gray image.
                BitmapData grayImageData = grayImage.Lock();
                decoder.SetDecodingImageInfo(grayImageData.Width, grayImageData.Height, grayImageData.Stride, grayImageData.Scan0);
                grayImage.Unlock(grayImageData);

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // The gray conversion is part of each timed iteration for color input, so the
                // reported time covers conversion plus decoding.
                for (int i = 0; i < timeMeasurementLoop; i++)
                {
                    // A new converter is created in every iteration, and the channel is looked up
                    // from the combo box text each time.
                    if (!CurrentImage.IsGray)
                    {

                        var inputImg = CurrentImage;

                        ImagingCore.BGRA2GrayAvx2 fun = new BGRA2GrayAvx2();
                        // If the text matches none of the four names, the channel stays at its
                        // initial value of 1.
                        int colorChannel = 1;
                        switch (obrGrayConversionTypetoolStripComboBox3.Text)
                        {
                            case "BlueChannel": colorChannel = fun.BlueChannel; break;
                            case "GreenChannel": colorChannel = fun.GreenChannel; break;
                            case "RedChannel": colorChannel = fun.RedChannel; break;
                            case "Average": colorChannel = fun.AverageChannel; break;
                        }

                        BitmapData srcData = inputImg.Lock();
                        BitmapData dstData = grayImage.Lock();

                        // The Roi part of the color image is converted straight into the Roi-sized
                        // gray image, using the destination stride.
                        fun.Process(srcData.Scan0, new Size(srcData.Width, srcData.Height), Roi, dstData.Scan0, dstData.Stride, 0, -1, colorChannel, 0);

                        inputImg.Unlock(srcData);
                        grayImage.Unlock(dstData);
                    }

                    // The gray image is locked again around detection and decoding, so its memory
                    // stays pinned while the decoder reads from it.
                    grayImageData = grayImage.Lock();

                    // The optional detection step runs before Process and writes into the same
                    // result.
                    if (detectBarcode)
                        decoder.DetectSetBarcodeInfo(ref result);
                    decoder.Process(ref result);

                    grayImage.Unlock(grayImageData);
                }

                stopwatch.Stop();

                // Lines above the separator echo the values that were set. Lines below it read the
                // decoder and result back. QuietZoneOk shows 'n' whenever QuietZoneNotFound
                // returns true.
                MessageBox.Show(
                    $"Detection result: {result.DefectCode}\n" +
                    $"Text=[{decoder.BarcodeString}]\n" +
                    $"Grading={decoder.IsGradingEnabled}\n" +
                    $"Grade={decoder.BarcodeGrade}\n"

                + $"ReadTimeout={decoder.ReadTimeout_ms}\n"
                + $"checkQuietZone={(checkQuietZone ? 'y' : 'n')}\n"
                + $"ForegroundColorBlack={(blackForeground ? 'y' : 'n')}\n"
                + $"ReadSpeed={decoder.DetectionSpeed}\n"
                + $"Rotaion={rotateDegrees}\n"
                + "---- GET ------\n"
                + $"Barcode Name={decoder.BarcodeType}\n"
                + $"ChekQuietZone={(decoder.CheckQuietZone ? 'y' : 'n')} QuietZoneOk={(decoder.QuietZoneNotFound() ? 'n' : 'y')}\n"
                + $"Rotation Degrees={decoder.RotationDegrees}\n"
                + $"Rotation Degrees(MIL)={result.Angle:F2}\n"
                + $"ForegroundColorBlack={(decoder.IsForegroundDarkOnBright ? 'y' : 'n')}\n"
                + $"IsPositionAccuracyHigh={(decoder.IsPositionAccuracyHigh ? 'y' : 'n')}\n"
                + $"Cell Size={result.CellSize:F2}\n"
                + $"Barcode Size:\n\tWidth->{result.BarcodeWidth:F2}\n\tHeight->{result.BarcodeHeight:F2}\n"
                + $"Grid Size:\n\t{(int)result.GridSizeX}\n\t x {(int)result.GridSizeY}\n"
                + $"Aperture Size={result.ApertureSize:F2}\n"
                + $"Position:\n\tTop Left=[{result.TopLeftX:F2}, {result.TopLeftY:F2}]\n"
                + $"\tTop Right=[{result.TopRightX:F2}, {result.TopRightY:F2}]\n"
                + $"\tBottom Left=[{result.BottomLeftX:F2}, {result.BottomLeftY:F2}]\n"
                + $"\tBottom Right=[{result.BottomRightX:F2}, {result.BottomRightY:F2}]\n"
                + $"Time={stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms"
                    , "OBR " + method, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The decoder is released after its properties have been read for the message.
                decoder.Release();
                return;
            }

            // Reached for any method text other than the handled one.
            MessageBox.Show("NOT IMPLEMENTED", "OBR " + method, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Reads a text string from the Roi of the current image with the settings from the tool
        /// strip. It draws the found string and its character boxes onto an overlay, then shows the
        /// result and the mean time per read.
        /// </summary>
        private void OCRprocessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;

            string method = OCRtoolStripComboBox3.Text;

            var enableAutoDetect = ocrAutoDetecttoolStripComboBox3.Text == "Enable Auto Detect";
            bool blackForeground = ocrForegroundtoolStripComboBox3.Text == "ForegroundBlack";
            int readSpeed = int.Parse(ocrSpeedtoolStripComboBox3.Text);

            double rotateDegrees = double.Parse(ocrRotationtoolStripTextBox5.Text);
            string OCRfontName = fontNametoolStripTextBox5.Text;
            int OCRfontSize = int.Parse(fontSizetoolStripTextBox5.Text);
            string OCRacceptableCharacters = fontCharstoolStripTextBox5.Text;
            int timeout = int.Parse(ocrTimeouttoolStripTextBox5.Text);

            double aspectRazioMin = double.Parse(ocrAspectRatioMintoolStripTextBox5.Text);
            double aspectRazioMax = double.Parse(ocrAspectRatioMaxtoolStripTextBox6.Text);
            int numberOfCharacterMin = int.Parse(ocrNumberOfCharactersMintoolStripTextBox6.Text);
            int numberOfCharacterMax = int.Parse(ocrNumberOfCharactersMaxtoolStripTextBox6.Text);
            double minimumQualityScore = double.Parse(ocrMinimumQualityScoretoolStripTextBox5.Text);

            TubeContracts.Inspection.Features.OCR.INumberRecognitionResult result = new NumberRecognitionResult();

            // Only this method text is handled. Any other choice shows the not-implemented
            // message.
            if (method == "MIL")
            {
                Image grayImage;

                Image overlay;
                // For gray input, the overlay is a 32bpp ARGB copy of the Roi so colored boxes can
                // be drawn on it. For color input, the overlay is a Roi crop in the image's own
                // format.
                if (CurrentImage.IsGray)
                {
                    grayImage = CurrentImage.Crop(Roi, "GrayImage");
                    overlay = CurrentImage.Crop(Roi, PixelFormat.Format32bppArgb, "Overlay");
                }
                else
                {
                    grayImage = new Image(Roi.Width, Roi.Height, true, "GrayImage", false, true);
                    overlay = CurrentImage.Crop(Roi, "Overlay");
                }

                // The speed integer is cast to NumberRecognitionSpeed. Font name, size, accepted
                // characters and rotation all come from the text boxes.
                var decoder = new JalbeNix.MxLib.OCR(timeout, blackForeground, (NumberRecognitionSpeed)readSpeed,
                    OCRfontName, OCRfontSize, OCRacceptableCharacters, rotateDegrees);

                BitmapData grayImageBmpData = grayImage.Lock();

                // As in the barcode path, the decoder gets the gray image's size, stride and
                // pointer once, before the loop.
                decoder.SetDecodingImageInfo(grayImageBmpData.Width, grayImageBmpData.Height, grayImageBmpData.Stride, grayImageBmpData.Scan0, false);
                grayImage.Unlock(grayImageBmpData);

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // For color input, each timed iteration includes gray conversion, string limits,
                // recognition and drawing on the overlay.
                for (int i = 0; i < timeMeasurementLoop; i++)
                {
                    if (!CurrentImage.IsGray)
                    {
                        var inputImg = CurrentImage;

                        ImagingCore.BGRA2GrayAvx2 fun = new BGRA2GrayAvx2();
                        int colorChannel = 1;
                        switch (ocrGrayConversionTypetoolStripComboBox3.Text)
                        {
                            case "BlueChannel": colorChannel = fun.BlueChannel; break;
                            case "GreenChannel": colorChannel = fun.GreenChannel; break;
                            case "RedChannel": colorChannel = fun.RedChannel; break;
                            case "Average": colorChannel = fun.AverageChannel; break;
                        }

                        BitmapData srcData = inputImg.Lock();
                        grayImageBmpData = grayImage.Lock();

                        fun.Process(srcData.Scan0, new Size(srcData.Width, srcData.Height), Roi, grayImageBmpData.Scan0, grayImageBmpData.Stride, 0, -1, colorChannel, 0);

                        inputImg.Unlock(srcData);
                        grayImage.Unlock(grayImageBmpData);
                    }

                    // The gray image stays locked while recognition runs, so the pointer given to
                    // the decoder stays pinned.
                    grayImageBmpData = grayImage.Lock();

                    // The aspect ratio and string length limits are set again on every iteration,
                    // before recognition.
                    decoder.StringAspectRatioMinFactor = aspectRazioMin;
                    decoder.StringAspectRatioMaxFactor = aspectRazioMax;
                    decoder.StringSizeMin = numberOfCharacterMin;
                    decoder.StringSizeMax = numberOfCharacterMax;

                    // With auto detection on, FindSetBestFontSize first searches for a font size
                    // that meets the minimum score, and Process then reads with it. Otherwise
                    // ProcessAndInitilize is called with the typed size and minimum score.
                    if (enableAutoDetect)
                    {
                        decoder.FindSetBestFontSize(ref result, OCRfontSize, minimumQualityScore);

                        decoder.Process(ref result);
                    }
                    else
                    {
                        decoder.ProcessAndInitilize(ref result, OCRfontSize, minimumQualityScore);
                    }

                    grayImage.Unlock(grayImageBmpData);

                    // The overlay is drawn on in every iteration, so the same string and boxes are
                    // drawn again at the same place each time.
                    BitmapData overlayBitmapData = overlay.Lock();

                    // The string is drawn in blue and each character box in red, using the
                    // overlay's width and height.
                    decoder.DrawString(overlayBitmapData.Scan0, overlayBitmapData.Width, overlayBitmapData.Height, Color.Blue);
                    decoder.DrawStringCharBox(overlayBitmapData.Scan0, overlayBitmapData.Width, overlayBitmapData.Height, Color.Red);

                    overlay.Unlock(overlayBitmapData);
                }
                stopwatch.Stop();

                MessageBox.Show($"Live Image:\nText=[{decoder.StringResult}]\n" +

                    $"ReadTimeout={decoder.ReadTimeout_ms}\n" +
                    $"ForegroundColorBlack={(decoder.IsForegroundDarkOnBright ? 'y' : 'n')}\n" +
                    $"ReadSpeed={decoder.RecognitionSpeed}\n" +
                    "---- GET ------\n" +
                    $"fontSize={decoder.FontSize}\n" +
                    $"Score: {decoder.Score:F3}\n" +
                    $"StringAspectRatio={decoder.StringAspectRatio:F3}\n" +
                    $"StringScale={decoder.StringScale:F3}\n"
                    + $"Time={stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms"
                    , "OCR " + method, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // As in the barcode path, the OCR decoder is released only after its properties
                // have been read for the message.
                decoder.Release();

                // SetAlpha runs on the overlay before it is added to the image list.
                overlay.SetAlpha();
                AddImage(overlay, AddImageType.Simple);
                return;
            }

            MessageBox.Show("NOT IMPLEMENTED", "OCR " + method, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Reads text from the Roi using a reader configured from the file named in the tool strip.
        /// It shows the string, the score and the mean time per read, then adds the gray image it
        /// read from.
        /// </summary>
        private void OcrReaderprocessToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            if (CurrentImage == null)
                return;

            // The config text is passed to the reader unchanged.
            string config = OcrReaderConfigFile.Text;

            var blackForeground = OcrReaderForeground.Text == "ForegroundBlack";
            int readSpeed = int.Parse(OcrReaderSpeed.Text);

            double rotateDegrees = double.Parse(OcrReaderRotationtoolStripTextBox5.Text);

            TubeContracts.Inspection.Features.OCR.INumberRecognitionResult result = new NumberRecognitionResult();

            Image grayImage;

            // As in the other readers, gray input is cropped to Roi, while color input gets an
            // empty Roi-sized gray image that the loop fills.
            if (CurrentImage.IsGray)
                grayImage = CurrentImage.Crop(Roi, "GrayImage");
            else
                grayImage = new Image(Roi.Width, Roi.Height, true, "GrayImage", false, true);

            // The reader takes the foreground flag, the speed cast to NumberRecognitionSpeed, the
            // rotation and the config name. There is no timeout or font setting here.
            var decoder = new JalbeNix.MxLib.OcrReader(blackForeground, (NumberRecognitionSpeed)readSpeed,
                rotateDegrees, config);

            BitmapData grayImageBmpData = grayImage.Lock();

            decoder.SetDecodingImageInfo(grayImageBmpData.Width, grayImageBmpData.Height, grayImageBmpData.Stride, grayImageBmpData.Scan0, false);
            grayImage.Unlock(grayImageBmpData);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            for (int i = 0; i < timeMeasurementLoop; i++)
            {
                if (!CurrentImage.IsGray)
                {
                    var inputImg = CurrentImage;

                    ImagingCore.BGRA2GrayAvx2 fun = new BGRA2GrayAvx2();
                    int colorChannel = 1;
                    // The channel is chosen from the same combo box as the OCR handler. Unmatched
                    // text leaves it at 1.
                    switch (ocrGrayConversionTypetoolStripComboBox3.Text)
                    {
                        case "BlueChannel": colorChannel = fun.BlueChannel; break;
                        case "GreenChannel": colorChannel = fun.GreenChannel; break;
                        case "RedChannel": colorChannel = fun.RedChannel; break;
                        case "Average": colorChannel = fun.AverageChannel; break;
                    }

                    BitmapData srcData = inputImg.Lock();
                    grayImageBmpData = grayImage.Lock();

                    fun.Process(srcData.Scan0, new Size(srcData.Width, srcData.Height), Roi, grayImageBmpData.Scan0, grayImageBmpData.Stride, 0, -1, colorChannel, 0);

                    inputImg.Unlock(srcData);
                    grayImage.Unlock(grayImageBmpData);
                }

                // Each iteration locks the gray image only around the read, and the reader writes
                // into the same result each time.
                grayImageBmpData = grayImage.Lock();
                decoder.Process(ref result);
                grayImage.Unlock(grayImageBmpData);
            }
            stopwatch.Stop();

            // The string and score shown come from the last iteration's read.
            MessageBox.Show($"Live Image:\nText=[{decoder.StringResult}]\nScore: {decoder.Score:F3}\n" +
                $"ForegroundColorBlack={(decoder.IsForegroundDarkOnBright ? 'y' : 'n')}\n" +
                $"ReadSpeed={decoder.RecognitionSpeed}\n" +
                "---- GET ------\n" +
                $"Time={stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms"
                , "OcrReader ", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The reader is released after its properties have been read for the message.
            decoder.Release();
            // The gray image is added so the exact pixels that were read can be inspected.
            AddImage(grayImage, AddImageType.Simple);
        }

        /// <summary>
        /// Converts the Roi of a color image to gray by averaging channels, with an optional
        /// rotation, and reports the mean time per conversion.
        /// </summary>
        private void UnmanagedColorToGrayAaverageprocessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // This parse happens outside the try block, so a non-integer rotation throws out of
            // the handler instead of showing the error box.
            int rotationDegree = int.Parse(UnmanagedColorToGrayAaverageRotationDegreetoolStripTextBox5.Text);

            try
            {
                // Gray input returns at once, with no message and no new image.
                if (CurrentImage.IsGray)
                    return;

                Image inputImg = CurrentImage;
                Image grayImage;
                // A rotation of 0 or 180 keeps the Roi size. Any other value swaps width and
                // height. For example, a 640x480 Roi rotated by 90 gives a 480x640 gray image.
                if (rotationDegree == 0 || rotationDegree == 180)
                    grayImage = new Image(Roi.Width, Roi.Height, true, "GrayImage", false, true);
                else
                    grayImage = new Image(Roi.Height, Roi.Width, true, "GrayImage", false, true);

                ImagingCore.BGRA2GrayAvx2 fun = new BGRA2GrayAvx2();

                BitmapData srcData = inputImg.Lock();
                BitmapData dstData = grayImage.Lock();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // The destination stride passed here belongs to the possibly swapped output, so
                // the rows are laid out in the rotated shape.
                for (int i = 0; i < timeMeasurementLoop; i++)
                    fun.Process(srcData.Scan0, new System.Drawing.Size(srcData.Width, srcData.Height), Roi, dstData.Scan0, dstData.Stride, 0, -1, fun.AverageChannel, rotationDegree);
                stopwatch.Stop();

                inputImg.Unlock(srcData);
                grayImage.Unlock(dstData);

                // The result is added before the timing message, so it is already in the list when
                // the message appears.
                AddImage(grayImage, AddImageType.Simple);
                MessageBox.Show(string.Format("Time={0} ms", stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop), "BGRA2Gray", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "BGRA2Gray error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Compares the current image with the one before it and adds the difference image.
        /// </summary>
        private void compareToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CurrentImage != null)
            {
                Image imgBefore = ImageBeforeCurrent;

                // Nothing happens when there is no current or previous image, or when Compare
                // returns false. In those cases there is no image and no message.
                if (imgBefore != null && CurrentImage.Compare(imgBefore, out var differences, out Image outputDiff))
                {
                    AddImage(outputDiff, AddImageType.Simple);

                    // A count above zero is reported as a number of differences. Zero means the
                    // images are equal.
                    if (differences > 0)
                    {
                        MessageBox.Show($"{differences} number of differences detected!", "Compare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("The images are equal!", "Compare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a multithreaded native blob analysis over the whole current image and shows the
        /// mean time per run. It then adds the label image the analysis writes to.
        /// </summary>
        private void briviviaProcessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // The thread count text must parse as an integer. It is applied only after the filter
            // has been configured.
            int noThread = int.Parse(briviviaNoThreadstoolStripTextBox5.Text);

            var inputImage = CurrentImage;

            int width = inputImage.Width; int height = inputImage.Height;
            Rectangle fullImageROI = new Rectangle(0, 0, width, height);

            // The input must be gray and its width must be a multiple of 4. For example, a width
            // of 1022 gives (1022/4)*4 = 1020, so the image is rejected.
            if (!CurrentImage.IsGray || (width / 4) * 4 != width)
            {
                MessageBox.Show("The input image is not 8-bit gray OR the width is not multiple of 4", "BRIVIVIA", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The filter is sized to the full image. Downsampling of 1 in both directions keeps
            // every pixel.
            nqBlobFilter blobAnalysis = new nqBlobFilter(width, height, 1);
            // Setup runs with one thread. The thread count from the text box is set later, just
            // before timing.
            blobAnalysis.NumberOfParallelThreads = 1;

            blobAnalysis.DownsamplingHorizontal = 1;
            blobAnalysis.DownsamplingVertical = 1;

            blobAnalysis.MinBlobExclusionWidth = 2;
            blobAnalysis.MinBlobExclusionHeight = 2;

            blobAnalysis.AreaSubFilterEnabled = true;
            // Each value of HRDefectInspectionMode gets its own slot, and the loop configures
            // every one of them the same way.
            int defectsInspectionModeCount = Enum.GetValues(typeof(HRDefectInspectionMode)).GetLength(0);
            for (int i = 0; i < defectsInspectionModeCount; i++)
            {
                // The minimum area width and height are both set to VerticalControlDistance. The
                // density is set to 100 percent and the streak minimums to 3 by 3.
                blobAnalysis.set_MinAreaWidth(i, VerticalControlDistance);
                blobAnalysis.set_MinAreaHeight(i, VerticalControlDistance);
                blobAnalysis.set_MinAreaDensityInPercent(i, 100);

                blobAnalysis.set_MinBlobStreakWidth(i, 3);
                blobAnalysis.set_MinBlobStreakHeight(i, 3);
            }

            Image imgBgra = new Image(width, height, false, "bgraImage", false, true);

            // The gray input goes through Gray2BGRA and then BGRA2Planar before analysis. The
            // planar image is the one the filter reads.
            Gray2BGRA(CurrentImage, imgBgra, fullImageROI);

            Image imgYuv = new Image(width, height, false, "defectImage", false, true);
            BGRA2Planar(imgBgra, imgYuv, fullImageROI);

            Image objectLablesImage = new Image(width, height, false, "ObjectLablesImage", false, true);
            // The label image is locked and its pointer is handed to the filter. It stays locked
            // for the whole timing loop so the filter writes to fixed memory.
            var objectLablesBmpData = objectLablesImage.Lock();

            // ToBuffer wraps the planar image as a native buffer, which ApplyInPlace processes in
            // every iteration.
            ExclusiveNativeBuffer hrBuffer = imgYuv.ToBuffer();

            blobAnalysis.ObjectLablesImage = objectLablesBmpData.Scan0;
            // The thread count typed by the user takes effect from here on, so the timing reflects
            // it.
            blobAnalysis.NumberOfParallelThreads = noThread;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            for (int i = 0; i < timeMeasurementLoop; i++)
                blobAnalysis.ApplyInPlace(hrBuffer);
            stopwatch.Stop();

            // Only the mean time is shown. The message points to another window for the matching
            // timing of the full pipeline.
            MessageBox.Show($"Time={stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop} ms\n" +
                $"Time(From tubescan)=see \"Features|Performance Measures\" window for ProcessImage_BuildObjectsMap "
                , "BLOBS", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The label image is unlocked only after timing finishes, and before it is added to
            // the list.
            objectLablesImage.Unlock(objectLablesBmpData);

            AddImage(objectLablesImage, AddImageType.Simple);
        }
    }
}
