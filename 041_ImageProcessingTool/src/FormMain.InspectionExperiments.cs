/*
 * Experimental main-form menu handlers run image-processing and inspection routines on the current
 * image, time them over timeMeasurementLoop repetitions and add intermediate and result images
 * back to the form's image list through AddImage. Most handlers take their parameters by parsing
 * tool-strip text boxes, use CurrentImage as the live input and ImageBeforeCurrent as the second
 * input, and several also use the form's Roi. The text and texture handlers first hand their
 * settings to shared inspection controls. They then store a new SumOfAbsoluteDifferencesAvx2 in
 * nqRegistration, initialise its downsampling and pass the coarse offset from
 * Process_SAD_SSD_WithDownSample into grid registration. Two pixel helpers convert between
 * four-byte interleaved pixels and planar or gray layouts through locked bitmaps.
 */
using Brilato.Core.ImageProcessing;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Point = System.Drawing.Point;

using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using Image = Brilato.Core.ImageProcessing.Image;
using Size = TubeContracts.DataClasses.Size;
using ImagingCore;
using Native;
using System.Drawing.Imaging;
using Brilato.Core.Inspection;
using Brilato.Core.TextInspection;
using System.Collections.Generic;
using ImageProcessingTool.Settings;
using static Brilato.Core.TextInspection.PerspectiveRegistration;
using TubeContracts.DataClasses;
using TubeContracts.Inspection;
using TubeContracts.Configuration.Inspection;
using Brilato.Core.TextureInspection;
using TubeContracts.Inspection.Buffers;
using TubeWpfControls;
using System.Diagnostics;


namespace ImageProcessingTool
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Splits four-byte pixels into three channel runs inside each target row. A target row of
        /// 4 × Width bytes gets the first source byte of every pixel in its first quarter, the
        /// second byte in its second quarter and the third byte in its third quarter. The fourth
        /// source byte is not copied and the last quarter of each target row is not written.
        /// </summary>
        public unsafe void BGRA2Planar(Image sourceImage, Image targetImage, System.Drawing.Rectangle roi)
        {
            var bmpSource = sourceImage.Bitmap;
            var bmpTarget = targetImage.Bitmap;
            
            // Both bitmaps are locked over the same roi, each in its own pixel format. All offsets
            // below are computed from Width alone, with four bytes per source pixel and no Stride
            // term.
            var dataSource = bmpSource.LockBits(roi, ImageLockMode.ReadOnly, bmpSource.PixelFormat);
            var dataTarget = bmpTarget.LockBits(roi, ImageLockMode.WriteOnly, bmpTarget.PixelFormat);
            
            var toPtr = (byte*)dataSource.Scan0;
            var fromPtr = (byte*)dataTarget.Scan0;
           
            int rects = dataSource.Width;
            int height = dataSource.Height;
           
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < rects; col++)
                {
                    // Worked example with Width 100, row 2, col 5: from_index = (200 + 5) * 4 =
                    // 820 and to_index = 2 * 100 * 4 + 5 = 805. The three channel bytes land at
                    // 805, 905 and 1005.
                    int from_index = (row *rects + col) * 4;
                    int to_index = row *rects*4 + col;
                    fromPtr[to_index] = toPtr[from_index];
                    fromPtr[to_index + rects] = toPtr[from_index + 1];
                    fromPtr[to_index + 2 * rects] = toPtr[from_index + 2];
                }
            }
            // Each LockBits needs a matching UnlockBits before the bitmap is drawn or locked
            // again.
            bmpSource.UnlockBits(dataSource);
            bmpTarget.UnlockBits(dataTarget);
        }

        /// <summary>
        /// Expands an 8-bit gray roi into opaque 32-bit pixels. Each gray byte is repeated in the
        /// low three bytes of the target pixel, and the top byte is set to 0xFF.
        /// </summary>
        public unsafe void Gray2BGRA(Image sourceImage, Image targetImage, System.Drawing.Rectangle roi)
        {
            var bmpSource = sourceImage.Bitmap;
            var bmpTarget = targetImage.Bitmap;

            var dataSource = bmpSource.LockBits(roi, ImageLockMode.ReadOnly, bmpSource.PixelFormat);
            var dataTarget = bmpTarget.LockBits(roi, ImageLockMode.WriteOnly, bmpTarget.PixelFormat);

            var toPtr = (byte*)dataSource.Scan0;
             var fromPtr = (uint*)dataTarget.Scan0;
            const uint alpha = 0xff000000;
           
            int rects = dataSource.Width;
            // The gray source rows may be padded, so reads use Stride. Writes use the target
            // Stride in whole pixels, since a locked roi keeps the full bitmap row length.
            int stride = dataSource.Stride;
            int targetRects = dataTarget.Stride / 4;
           
            for (int row = 0; row < dataSource.Height; row++)
            {
                for (int col = 0; col < rects; col++)
                {
                    byte gray = toPtr[row * stride + col];
                    int to_index = row * targetRects + col;
                    // Worked example: gray 0x80 gives 0x80 + 0x8000 + 0x800000 + 0xFF000000 =
                    // 0xFF808080. Stored little-endian, that is the bytes 80 80 80 FF.
                    fromPtr[to_index] = (uint)(gray + (gray << 8) + (gray << 16) + alpha);
                }
            }
            bmpSource.UnlockBits(dataSource);
            bmpTarget.UnlockBits(dataTarget);
        }
        
        #region Event handlers

        #region menu item

        /// <summary>
        /// Show is non-modal, so the form stays usable, and each click opens another window.
        /// </summary>
        private void performanceMeasuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var window = new PerformanceMonitoringWindow();
            window.Show();
        }

        private void fromGrayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var srcImage = CurrentImage;

            // Only a gray current image is converted; with no image or a colour image the click
            // does nothing.
            if (srcImage == null || !srcImage.IsGray)
                return;

            // Bitmap.Clone with a target pixel format returns a converted copy of the whole image.
            // The gray source stays in the list, and the copy is added after it.
            AddImage(new Image(srcImage.Bitmap.Clone(new Rectangle(0, 0, srcImage.Width, srcImage.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb), "temp"), FormMain.AddImageType.Simple);
        }

        private void combineImagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var srcImage = CurrentImage;
            var overlayImage = ImageBeforeCurrent;
            // Both the current image and the one before it must exist and be colour images,
            // otherwise nothing happens.
            if (srcImage == null || srcImage.IsGray || overlayImage == null || overlayImage.IsGray)
                return;

            // The overlay is drawn onto a clone, so the current image itself is not changed.
            var newImage = (srcImage.Clone() as Image);
            newImage.DrawImage(overlayImage);
            AddImage(newImage, AddImageType.Simple);

        }


        /// <summary>
        /// Runs grid registration of the current image against the image before it and adds the
        /// overlay, aligned and difference images. Settings come from the text-detection tool-strip
        /// boxes.
        /// </summary>
        private void textDetectionprocessToolStripMenuItem2P_Click(object sender, EventArgs e)
        {
            // Every box is parsed with int.Parse or double.Parse, so a non-numeric entry throws
            // before anything runs. The doubles use the invariant culture, so '.' is the decimal
            // separator. The search radius takes one box for both dimensions. Harris is enabled
            // only when its box parses to 1, and SSD only when the text is exactly "useSSD".
            var settings = new OverallInspectionZoneSettings
            {
                GridSize = TubeContracts.DataClasses.Size.GetSize(int.Parse(textDetectionGridSizeWidth.Text), int.Parse(textDetectionGridSizeHeight.Text)),
                RegistrationBoxSize = TubeContracts.DataClasses.Size.GetSize(int.Parse(textDetectionRegBoxWidthtoolStripTextBox5.Text), int.Parse(textDetectionRegBoxHeighttoolStripTextBox6.Text)),
                RegistrationSearchRadius = TubeContracts.DataClasses.Size.GetSize(int.Parse(textDetectionRegBoxSearchtoolStripTextBox5.Text), int.Parse(textDetectionRegBoxSearchtoolStripTextBox5.Text)),
                CornersMaxNumber = int.Parse(textDetectionCornersMaxNotoolStripTextBox5.Text),
                CornersQualityLevel = double.Parse(textDetectionCornersQualityLeveltoolStripMenuItem28.Text, System.Globalization.CultureInfo.InvariantCulture),
                CornersMinDistance = double.Parse(textDetectionCornersDistancetoolStripTextBox5.Text, System.Globalization.CultureInfo.InvariantCulture),
                CornersAverageBlockSize = int.Parse(textDetectionCornersBlockSizetoolStripTextBox5.Text),
                CornersUseHarrisDetector = int.Parse(textDetectionCornersUseHarristoolStripTextBox5.Text) == 1 ? true : false,
                CornersFreeParameterHarrisDetector = double.Parse(textDetectionCornersHarrisParamtoolStripTextBox5.Text, System.Globalization.CultureInfo.InvariantCulture),
                UseSSD = textDetectionUseSSDToolStripMenuItem.Text == "useSSD" ? true : false,
            };
            TextInspectionControl.Instance.CustomSettings = settings;

            // Subsampling is fixed at 1 in both directions for text inspection, so no downsampling
            // is requested through these settings.
            ZoneProcessingControl<ITextInspectionSettings, TextInspectionZone>.CustomInspectionSettings = new Brilato.Core.InspectionSettings
            {
                SubsamplingHorizontal = 1,
                SubsamplingVertical = 1
            };
            System.Drawing.Rectangle roi;
            // An X of -1 selects the whole image, and the Y, width and height boxes are then not
            // read.
            if (int.Parse(textDetectionZoneRoiX.Text) == -1)
            {
                roi = new Rectangle(0, 0, CurrentImage.Width, CurrentImage.Height);
            }
            else
            {
                roi = new Rectangle(int.Parse(textDetectionZoneRoiX.Text),
                        int.Parse(textDetectionZoneRoiY.Text), int.Parse(textDetectionZoneRoiWidth.Text), int.Parse(textDetectionZoneRoiHeight.Text));
            }
            // The form's Roi is the registration box for the coarse SAD search, separate from the
            // zone roi above.
            var textROIEdfect = Roi;
            // Checks that the registration box is at most 300 pixels on each side and ends inside
            // the image on the right and bottom. Example: a 250×200 box at X 900 in a 1024-wide
            // image ends at 1150, so it is rejected with a message.
            if ((textROIEdfect.Width > 300) || (textROIEdfect.Height > 300) || ((textROIEdfect.X + textROIEdfect.Width) > CurrentImage.Width) || ((textROIEdfect.Y + textROIEdfect.Height) > CurrentImage.Height))
            {
                MessageBox.Show("error in Registration ROI size or ...", "Text Detection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // lo only takes the value 1, so the body runs once.
            for (var lo = 1; lo < 2; lo++)
            {
                var currentImage = CurrentImage;
                var image1 = new WpfImage(currentImage);

                var imageProcessingbeforeCurr = ImageBeforeCurrent;
                // Two buffers come from the same image: nativeBuf1 feeds grid registration, and
                // nativeBuf receives the image with the offsets applied.
                var nativeBuf1 = imageProcessingbeforeCurr.ToBuffer();
                var nativeBuf = imageProcessingbeforeCurr.ToBuffer();

                FeatureDetection featureDetection = null;
                System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
                stopWatch1.Start();
                // Each timed iteration builds a new FeatureDetection and repeats the whole
                // coarse-then-grid registration.
                for (var xx = 0; xx < timeMeasurementLoop; xx++)
                {
                    featureDetection = new FeatureDetection(currentImage, roi, image1);
                    MatchingResult mResult = new MatchingResult();
                    mResult = default(MatchingResult);
                    //newregistration
                    nqRegistration = new SumOfAbsoluteDifferencesAvx2();
                    var downSampleSizeAuto = new System.Drawing.Size(30, 30);
                    var bitmapCurrentData = currentImage.Lock();
                    // The current image is locked only for the InitDownSampling call and unlocked
                    // right after it. The call receives the raw pointer, stride, full size,
                    // registration box, a fixed 30×30 downsample size and the gray flag.
                    nqRegistration.InitDownSampling(bitmapCurrentData.Scan0, bitmapCurrentData.Stride, new System.Drawing.Size(bitmapCurrentData.Width, bitmapCurrentData.Height), textROIEdfect, downSampleSizeAuto, currentImage.IsGray);//useCompression
                    currentImage.Unlock(bitmapCurrentData);
                    // The coarse offset found between the current and previous images seeds the
                    // per-grid search below.
                    mResult = Process_SAD_SSD_WithDownSample(currentImage, imageProcessingbeforeCurr, downSampleSizeAuto, textROIEdfect);
                    var offset = new Point(mResult.OffsetX, mResult.OffsetY);
                    featureDetection.FindGridsRegistrationOffsets(nativeBuf1, offset);
                }
                // featureDetection is used after the loop, so timeMeasurementLoop must be at least
                // 1 here.
                stopWatch1.Stop();
               

                AddImage(new Image(image1.Bitmap, "temp"), AddImageType.Simple);
                // The grid offsets from the last timed iteration are applied to the second buffer,
                // giving the aligned image.
                featureDetection.ApplyRegistrationOffsetsToImage(nativeBuf1, nativeBuf, 0, 0);
                AddImage(new Image(nativeBuf, false), AddImageType.Simple); //aligned image   
                // Three images are added in order: the overlay drawn on image1, the aligned buffer
                // and the reference-to-live difference.
                AddImage(featureDetection.ReferenceToLiveDiff(currentImage, imageProcessingbeforeCurr), AddImageType.Simple); //diff    
            }
        }

        /// <summary>
        /// Runs the texture or blob inspection pipeline on the current image with settings from the
        /// texture tool-strip boxes. The pipeline covers optional subsampling of the reference,
        /// coarse and grid registration, illumination correction, defect-image generation and
        /// optional background suppression. The per-run time is reported through ShowResult.
        /// </summary>
        private void TextureInspectiontoolStripMenuItem32_Click(object sender, EventArgs e)
        {
            var subsamplH = int.Parse(TextureInspectionSubsamplingHorizontal.Text);
            var subsamplV = int.Parse(TextureInspectionSubsamplingVertical.Text);

            // Voting suppression, extreme suppression, voting radius 1×1, the vote threshold and
            // the offset-difference limit are fixed here, and downsampling registration is turned
            // off. The boolean options are true only when their box holds the exact keyword text.
            // Blob sizes use the WPF Size type.
            var settings = new OverallInspectionZoneSettings
            {
                GridSize = TubeContracts.DataClasses.Size.GetSize(int.Parse(TextureInspectionGridSizeWidth.Text), int.Parse(TextureInspectionGridSizeHeight.Text)),
                RegistrationBoxSize = TubeContracts.DataClasses.Size.GetSize(int.Parse(TextureInspectionRegistrationBoxWidth.Text), int.Parse(TextureInspectionRegistrationBoxHeight.Text)),
                RegistrationSearchRadius = TubeContracts.DataClasses.Size.GetSize(int.Parse(TextureInspectionRegistrationSearch.Text), int.Parse(TextureInspectionRegistrationSearch.Text)),
                CornersMaxNumber = int.Parse(TextureInspectionCornersMaxNo.Text),
                CornersQualityLevel = double.Parse(TextureInspectionCornersQualityLevel.Text, System.Globalization.CultureInfo.InvariantCulture),
                CornersMinDistance = double.Parse(TextureInspectionCornersDistance.Text, System.Globalization.CultureInfo.InvariantCulture),
                CornersAverageBlockSize = int.Parse(TextureInspectionCornersBlockSize.Text),
                CornersUseHarrisDetector = int.Parse(TextureInspectionCornersUseHarris.Text) == 1,
                CornersFreeParameterHarrisDetector = double.Parse(TextureInspectionCornersHarrisParam.Text, System.Globalization.CultureInfo.InvariantCulture),
                UseSSD = TextureInspectionUseSSD.Text == "useSSD" ? true : false,
                EnableBadRegistrationSuppressionVoting = true,
                EnableBadRegistrationSuppressionExtreme = true,
                VotingWindowRadiusSize = TubeContracts.DataClasses.Size.GetSize(1, 1),
                MinimumVotesAcceptanceThreshold = 1,
                MaximumAcceptableRegOffsetDifferenceForGrids = 1,
                EnableDownSamplingRegistration = false,
                IsForegroundDarkOnBright = TextureInspectionBlobsForegourndBlack.Text == "ForegroundBlack" ? true : false,
                ApplyRegistrationAfterPreprocessing = TextureInspectionApplyRegistrationAfterPreprocessing.Text == "ApplyRegistrationAfterPreprocessing" ? true : false,
                SuppressBackgroundDefects = TextureInspectionSuppressBackgroundDefects.Text == "SuppressBackgroundDefects" ? true : false,
                PreprocessingErosionDilationRadius = int.Parse(TextureInspectionBlobsErosionDilationRadius.Text),
                BlobsLightTolerance = int.Parse(TextureInspectionBlobsLionLightTolerance.Text),
                BlobSizeMin = new System.Windows.Size(int.Parse(TextureInspectionBlobsMinSizeWidth.Text), int.Parse(TextureInspectionBlobsMinSizeHeight.Text)),  //Min size considered as blob
                BlobMinAreaInPercent = int.Parse(TextureInspectionBlobsMinPixelPercentage.Text), //Defines which portion of a segmented region must be defect pixels in order to be recognized as defect 
                BlobSizeMax = new System.Windows.Size(int.Parse(TextureInspectionBlobsMaxSizeWidth.Text), int.Parse(TextureInspectionBlobsMaxSizeHeight.Text)), //Max size considered as blob
                BlobMaxAreaInPercent = int.Parse(TextureInspectionBlobsMaxPixelPercentage.Text) ,//Defines which portion of a segmented region must be defect pixels in order to be recognized as defect 
                BlurRadius = int.Parse(TextureInspectionBlurRadius.Text),
            };

            // The parsed subsampling factors are used here and also to scale the registration
            // offset further down. They therefore must not be zero.
            var inspectionSettings = new Brilato.Core.InspectionSettings
            {
                SubsamplingHorizontal = subsamplH,
                SubsamplingVertical = subsamplV
            };
            ZoneProcessingControl<ITextureInspectionSettings, TextureInspectionZone>.CustomInspectionSettings = inspectionSettings;
            TextureInspectionControl.Instance.CustomSettings = settings;
            System.Drawing.Rectangle roi;
            if (int.Parse(TextureInspectionZoneRoiX.Text) == -1)
            {
                roi = new Rectangle(0, 0, CurrentImage.Width, CurrentImage.Height);
            }
            else
            {
                roi = new Rectangle(int.Parse(TextureInspectionZoneRoiX.Text),
                        int.Parse(TextureInspectionZoneRoiY.Text), int.Parse(TextureInspectionZoneRoiWidth.Text), int.Parse(TextureInspectionZoneRoiHeight.Text));
            }
            // The same registration-box limits as the text handler apply: at most 300 pixels per
            // side and inside the image on the right and bottom.
            var textROIEdfect = Roi;
            if ((textROIEdfect.Width > 300) || (textROIEdfect.Height > 300) || ((textROIEdfect.X + textROIEdfect.Width) > CurrentImage.Width) || ((textROIEdfect.Y + textROIEdfect.Height) > CurrentImage.Height))
            {
                MessageBox.Show("error in Registration ROI size or ...", "Text Detection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            for (var lo = 1; lo < 2; lo++)
            {
                var currentImage = CurrentImage;
                var image1 = new WpfImage(currentImage);

                // overlaysEnabled is a local set to true, so all five overlay canvases are copies
                // of the current image. The blob inspection draws its intermediate steps onto
                // these copies.
                WpfImage blurOverTextureZone = null;
                WpfImage overPreprocessedTextureZone = null;
                WpfImage overDownsampledPreprocessedTextureZone = null;
                WpfImage overLivePreprocessedTextureZone = null;
                WpfImage overDefectImage = null;
                bool overlaysEnabled = true;
                
                if (overlaysEnabled)
                {
                    blurOverTextureZone = new WpfImage(currentImage);
                    overPreprocessedTextureZone = new WpfImage(currentImage);
                    overDownsampledPreprocessedTextureZone = new WpfImage(currentImage);
                    overLivePreprocessedTextureZone = new WpfImage(currentImage);
                    overDefectImage = new WpfImage(currentImage);
                }

                Image deSampeledImageProcessingbeforeCurr;
                var ROICurrimage = new System.Drawing.Rectangle(0, 0, currentImage.Width, currentImage.Height);
                var imageProcessingbeforeCurr = ImageBeforeCurrent;
                  

                // When subsampling is enabled, the reference is shrunk into a new gray image sized
                // from the current image with integer division. Example: 1000×600 with factors 3
                // and 2 gives 333×300.
                if (inspectionSettings.SubsamplingIsEnabled)
                {
                    deSampeledImageProcessingbeforeCurr = new Image(currentImage.Width / inspectionSettings.SubsamplingHorizontal, currentImage.Height / inspectionSettings.SubsamplingVertical, false, "downSampleLiveImage");
                    ProcessDownsampling(imageProcessingbeforeCurr, ROICurrimage, deSampeledImageProcessingbeforeCurr, new System.Drawing.Size(inspectionSettings.SubsamplingHorizontal, inspectionSettings.SubsamplingVertical), false);
                }
                else
                    deSampeledImageProcessingbeforeCurr = imageProcessingbeforeCurr;
               
                
                
                // Both buffers come from the possibly subsampled reference: nativeBufref is the
                // preprocessing input and nativeBuf the aligned output.
                var nativeBufref = deSampeledImageProcessingbeforeCurr.ToBuffer();
                var nativeBuf = deSampeledImageProcessingbeforeCurr.ToBuffer();

                BlobInspection textureInspectionZone = null;
               


                System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
                stopWatch1.Start();
               
                   

                // Each timed iteration rebuilds the inspection from scratch, so only the last
                // iteration's object and buffers are displayed.
                for (var xx = 0; xx < timeMeasurementLoop; xx++)
                {
                    // The method is picked by the exact combo-box text; any other text runs
                    // nothing and leaves textureInspectionZone null.
                    if(TextureInspectionMethod.Text == "Blob Detection")
                    {
                        textureInspectionZone = new BlobInspection();
                        textureInspectionZone.BlurOverlay = blurOverTextureZone;
                        textureInspectionZone.FirstErosionOrDilationOverlay = overPreprocessedTextureZone;
                        textureInspectionZone.SecondDilationOrErosionOverlay = overDownsampledPreprocessedTextureZone;
                        textureInspectionZone.EdgeOverlay = overDefectImage;
                        textureInspectionZone.DiffOverlay = overLivePreprocessedTextureZone;
                        // The overlay canvases are set before Initialize, together with the zone
                        // roi and image1 as the drawing target.
                        textureInspectionZone.Initialize(null, currentImage, roi, image1);
                        nqRegistration = new SumOfAbsoluteDifferencesAvx2();

                        var downSampleSizeAuto = new System.Drawing.Size(30, 30);
                        var bitmapCurrentData = currentImage.Lock();
                        nqRegistration.InitDownSampling(bitmapCurrentData.Scan0, bitmapCurrentData.Stride, new System.Drawing.Size(bitmapCurrentData.Width, bitmapCurrentData.Height), textROIEdfect, downSampleSizeAuto, currentImage.IsGray);//useCompression
                        currentImage.Unlock(bitmapCurrentData);
                        var mResult = Process_SAD_SSD_WithDownSample(currentImage, imageProcessingbeforeCurr, downSampleSizeAuto, textROIEdfect);
                        // The full-resolution coarse offset is divided by the subsampling factors
                        // with integer division, which truncates toward zero. Example: offsets 7
                        // and -7 with factor 2 become 3 and -3.
                        var offUnscaled = new Point(mResult.OffsetX/subsamplH, mResult.OffsetY/subsamplV);

                        // nativeBufref is requested again from the reference in each iteration
                        // before illumination correction works on its memory pointer.
                        nativeBufref = deSampeledImageProcessingbeforeCurr.ToBuffer();
                        textureInspectionZone.CorrectIlluminationAndSegmentLive(nativeBufref.MemoryPtr, nativeBufref.Stride, nativeBufref.Width, nativeBufref.Height, nativeBufref.BytesPerPixel);
                        nativeBuf = deSampeledImageProcessingbeforeCurr.ToBuffer();
                        // nativeBuf is a new buffer that receives a copy of the corrected
                        // reference data, and registration then writes into it.
                        ExclusiveNativeBuffer.CloneDataBlock2Memory(nativeBufref, nativeBuf);

                        // The grid offsets are searched either on the preprocessed live image or
                        // on the unprocessed previous image. Both paths then apply them from
                        // nativeBufref into nativeBuf.
                        if (settings.ApplyRegistrationAfterPreprocessing)
                        {
                            textureInspectionZone.FindGridsRegistrationOffsets(textureInspectionZone.TextureZoneImageLivePreprocessed, offUnscaled);
                            //apply also to "fore"
                            textureInspectionZone.ApplyRegistrationOffsetsToImage(nativeBufref, nativeBuf, 0, 0);
                        }
                        else
                        {
                            textureInspectionZone.FindGridsRegistrationOffsets(imageProcessingbeforeCurr.ToBuffer(), offUnscaled);
                            //apply also to "fore"
                            textureInspectionZone.ApplyRegistrationOffsetsToImage(nativeBufref, nativeBuf, 0, 0);
                        }

                        // The defect image is produced from the aligned buffer, so registration
                        // has to run first.
                        textureInspectionZone.GenerateDefectImage(nativeBuf);


                        // Background suppression works on the defect image that
                        // GenerateDefectImage just produced.
                        if (settings.SuppressBackgroundDefects)
                        {
                            textureInspectionZone.SuppressBackgroundDefects(textureInspectionZone.DefectImage);
                        }
                 
                    }
                    else if (TextureInspectionMethod.Text == "Text Detection")
                    {
                        // This branch only copies the corner settings again and runs no
                        // inspection. textureInspectionZone then stays null, so no result is
                        // displayed.
                        settings.CornersMaxNumber = int.Parse(TextureInspectionCornersMaxNo.Text);
                        settings.CornersQualityLevel = double.Parse(TextureInspectionCornersQualityLevel.Text, System.Globalization.CultureInfo.InvariantCulture);
                        settings.CornersMinDistance = double.Parse(TextureInspectionCornersDistance.Text, System.Globalization.CultureInfo.InvariantCulture);
                        settings.CornersAverageBlockSize = int.Parse(TextureInspectionCornersBlockSize.Text);
                        settings.CornersUseHarrisDetector = int.Parse(TextureInspectionCornersUseHarris.Text) == 1;
                        settings.CornersFreeParameterHarrisDetector = double.Parse(TextureInspectionCornersHarrisParam.Text, System.Globalization.CultureInfo.InvariantCulture);
                        settings.ShowCorners = false;
                    }
                }
                stopWatch1.Stop();
                AddImage(new Image(image1.Bitmap, "temp"), AddImageType.Simple);
                if (overlaysEnabled)
                {
                    AddImage(new Brilato.Core.ImageProcessing.Image(blurOverTextureZone.Bitmap, "temp"), AddImageType.Simple);
                    AddImage(new Brilato.Core.ImageProcessing.Image(overPreprocessedTextureZone.Bitmap, "temp"), AddImageType.Simple);
                    AddImage(new Brilato.Core.ImageProcessing.Image(overDownsampledPreprocessedTextureZone.Bitmap, "temp"), AddImageType.Simple);
                    AddImage(new Brilato.Core.ImageProcessing.Image(overLivePreprocessedTextureZone.Bitmap, "temp"), AddImageType.Simple);
                    AddImage(new Brilato.Core.ImageProcessing.Image(overDefectImage.Bitmap, "temp"), AddImageType.Simple);
                }
                // With no blob inspection run, only the overlays are added and no result is shown.
                // continue ends the single-pass loop.
                if (textureInspectionZone == null)
                    continue;
                AddImage(textureInspectionZone.TextureZoneImagePreprocessed, AddImageType.Simple);
                // The downsampled preprocessed image is added only when subsampling is on.
                if (inspectionSettings.SubsamplingIsEnabled)
                    AddImage(textureInspectionZone.TextureZoneImagePreprocessedDownsampled, AddImageType.Simple);
                AddImage(textureInspectionZone.TextureZoneImageLivePreprocessed, AddImageType.Simple);
                AddImage(new Image(nativeBuf, false), AddImageType.Simple); //aligned image   
                AddImage(textureInspectionZone.ReferenceToLiveDiff(currentImage, imageProcessingbeforeCurr), AddImageType.Simple); //diff    
                // The total is divided by timeMeasurementLoop to give a per-run time.
                ShowResult("TextureInspection", textureInspectionZone.DefectImage, TimeSpan.FromMilliseconds((stopWatch1.Elapsed.TotalMilliseconds) / timeMeasurementLoop));
                
            } //for 
        }

        /// <summary>
        /// Wraps one image and one timing into an ImageProcessingResult under the given task name,
        /// passes it to ResolveImageTaskResult and adds the image to the list as well.
        /// </summary>
        private void ShowResult(string taskName, Image image, TimeSpan elapsed)
        {
            var result = new ImageProcessingResult()
            {
                ProcessingResult = new ImageTaskResult(taskName)
                {
                    ProcessingTimes = new List<TimeSpan>() { elapsed }
                },
                ResultImage = new Image(image.Bitmap, "temp")
            };

            ResolveImageTaskResult(result);
            AddImage(image, AddImageType.Simple);
        }
        /// <summary>
        /// Repeats the registration-corner search in the form's Roi timeMeasurementLoop times and
        /// reports the last point with the mean time per run.
        /// </summary>
        private void findRegistrationCornerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var image = CurrentImage;
            Point pt = new Point(0,0);

            System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
            stopWatch1.Start();
            for (var i = 0; i < timeMeasurementLoop; i++)
            {
                // Only the point from the final iteration is kept; if the loop does not run, (0,
                // 0) is reported.
                pt = OCV.FindRegisterationFeaturePoint(null, image, Roi);
            }
            stopWatch1.Stop();
            MessageBox.Show(string.Format("point=[{0}, {1}]\n", pt.X, pt.Y) + string.Format("Time={0} ms\n", (stopWatch1.Elapsed.TotalMilliseconds) / timeMeasurementLoop), "Registration Corner", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Runs the web-boundary search in the form's Roi, drawing into a clone so the current
        /// image stays unchanged. It reports the left and right bounds of the last run with the
        /// mean time.
        /// </summary>
        private void fiindWebBoundaryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var image = CurrentImage;
            var image2 = (image.Clone() as Image);
            int left = 0;
            int right = 0;
            System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
            stopWatch1.Start();
            for (var i = 0; i < timeMeasurementLoop; i++)
            {
                // left and right are out parameters, overwritten on every iteration.
                OCV.FindWebBoundary(null, image, Roi, out left, out right, image2);
            }
            stopWatch1.Stop();
            AddImage(image2, AddImageType.Simple);
            MessageBox.Show(string.Format("Left={0}, Right={1}\n", left, right) + string.Format("Time={0} ms\n", (stopWatch1.Elapsed.TotalMilliseconds) / timeMeasurementLoop), "Registration Corner", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
           
       
        /// <summary>
        /// Times perspective registration of the current image and adds a clone named "draw" as the
        /// output image.
        /// </summary>
        private void perspectiveRegistrationPprocessToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            var image = CurrentImage.Clone("draw");
            System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
            stopWatch1.Start();
            for (var i = 0; i < timeMeasurementLoop; i++)
            {
                // Every iteration passes the same clone as the output, so the displayed image
                // comes from repeated runs into one bitmap.
                PerspectiveRegistration.RegisterImage(CurrentImage, image);
            }
            stopWatch1.Stop();
            MessageBox.Show(string.Format("Time={0} ms\n", (stopWatch1.Elapsed.TotalMilliseconds) / timeMeasurementLoop), "Text Detection", MessageBoxButtons.OK, MessageBoxIcon.Information);
            AddImage(image, AddImageType.Simple);
        }


        /// <summary>
        /// Applies erosion, dilation, opening or closing with separate X and Y radii inside the
        /// form's Roi and reports the mean time per run.
        /// </summary>
        private void morphologyPprocessToolStripMenuItem2_Click(object sender, EventArgs e)
        {           
            var operation = morphologyToolStripComboBox3.Text;
            var radiusX = int.Parse(morphologyRadusX.Text);
            var radiusY = int.Parse(morphologyRadusY.Text);

            var image = CurrentImage;
            // Both buffers keep the current image's pixel format. nativeBuf1 is passed first to
            // each operation and nativeBuf2 second, and nativeBuf2 is what gets displayed.
            var nativeBuf1 = image.ToBufferUsePixelFormat();
            var nativeBuf2 = image.ToBufferUsePixelFormat();

            System.Diagnostics.Stopwatch stopWatch1 = new System.Diagnostics.Stopwatch();
            stopWatch1.Start();
            for (var i = 0; i < timeMeasurementLoop; i++)
            {
                if(operation == "Erode")
                {
                    OCV.Erode(nativeBuf1, nativeBuf2, radiusX, radiusY, Roi);
                }
                else if(operation == "Dilate")
                {
                    OCV.Dilate(nativeBuf1, nativeBuf2, radiusX, radiusY, Roi);
                }
                else if(operation == "Open")
                {
                    OCV.Open(nativeBuf1, nativeBuf2, radiusX, radiusY, Roi);
                }
                else
                {
                    // Any text other than "Erode", "Dilate" or "Open", including an empty box,
                    // runs Close.
                    OCV.Close(nativeBuf1, nativeBuf2, radiusX, radiusY, Roi);
                }
            }
            stopWatch1.Stop();
            MessageBox.Show(string.Format("Time={0} ms\n", (stopWatch1.Elapsed.TotalMilliseconds) / timeMeasurementLoop), "Morphology:" + operation, MessageBoxButtons.OK, MessageBoxIcon.Information);
            
            // A one-byte-per-pixel result goes through the grayscale bitmap conversion; wider
            // pixels become an Image from the buffer.
            if (nativeBuf2.BytesPerPixel == 1)
                AddImage(new Image(nativeBuf2.AsGrayscaleToBitmap(false), "temp"), AddImageType.Simple);
            else
                AddImage(new Image(nativeBuf2, false), AddImageType.Simple);
        }
        #endregion
        #endregion

    }
}
