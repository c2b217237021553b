/*
 * Wires menu commands to image-processing tasks and hands each result to AddImage, which puts it
 * in the form's image list. Most handlers take CurrentImage, run a task through RunBinaryTask or
 * RunImageTask, and let ResolveImageTaskResult turn the outcome into either an image or an error
 * box plus a timing in the status bar. The label, edge and matrix pipelines chain these calls.
 * They can show intermediate images, and they dispose the intermediates that were not handed to
 * the viewer. Two unsafe CropRotate overloads copy a rectangle of 32-bit pixels into an 8-bit gray
 * image while rotating it by a multiple of a quarter turn. Several tasks write through a raw
 * pointer into a locked helper bitmap, which has to stay locked until the task has run.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using TubeContracts.Enums;
using ImageUI;
using Brilato.Core.ImageProcessing;
using Native;
using TubeContracts.Inspection.Buffers;
using TubeUtilities;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
   public partial class FormMain : Form
   {
      /// <summary>
      /// Copies the roi of a 32bpp bitmap into an 8bpp gray image rotated by rotationType, and
      /// returns the target, creating one if targetImage is null. Each gray value is the truncated
      /// mean of the three low bytes of the 32-bit pixel, and the top byte is ignored. Example:
      /// bytes 30, 60 and 90 give 180 / 3.0 = 60. The largest possible sum, 765, gives exactly 255,
      /// so the byte cast never overflows.
      /// </summary>
      public unsafe Image CropRotateImage32bppTo8bpp(
         Image sourceImage,
         Image targetImage,
         Rectangle roi,
         Rotation4 rotationType)
      {
         var sourceImageBitmap = sourceImage.Bitmap;
         // Odd Rotation4 values (Rotation90, Rotation270) swap width and height; for a 200x100 ROI
         // turned 90 degrees the target is 100x200. This relies on the enum being ordered RotationNone,
         // Rotation90, Rotation180, Rotation270.
         var targetRoi = ((int)rotationType & 1) == 0 ?
            new Rectangle(0, 0, roi.Width, roi.Height) :
            new Rectangle(0, 0, roi.Height, roi.Width);
         // A supplied targetImage is used as is and locked at targetRoi, so it has to be at least
         // that size for LockBits to succeed.
         var targetImg = targetImage ?? new Image(targetRoi.Width, targetRoi.Height, true, "target");
         var targetImageBitmap = targetImg.Bitmap;

         // Locking at roi places Scan0 at the roi's top-left pixel, so the loops below index rows
         // and columns from 0 relative to the rectangle.
         var sourceData = sourceImageBitmap.LockBits(roi,
                                                     ImageLockMode.ReadOnly,
                                                     sourceImageBitmap.PixelFormat);
         var targetData = targetImageBitmap.LockBits(targetRoi,
                                                     ImageLockMode.WriteOnly,
                                                     targetImageBitmap.PixelFormat);

         var sp = (int*)sourceData.Scan0;
         var tp = (byte*)targetData.Scan0;

         var sourceWidth = sourceData.Width;
         var sourceHeight = sourceData.Height;
         var sourceStride = sourceData.Stride;
         var targetStride = targetData.Stride;
         // These hold the last source row and column index (roi.Height - 1 and roi.Width - 1),
         // which the rotated branches use to mirror coordinates.
         var targetHeight = roi.Height - 1;
         var targetWidth = roi.Width - 1;

         if (rotationType == Rotation4.RotationNone)
         {
            // No rotation: source (row, col) goes to the same place in the target, one byte per
            // pixel on target rows targetStride bytes apart.
            for (var row = 0; row < roi.Height; row++)
            {
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[row * sourceImageBitmap.Width + col];
                  tp[row * targetStride + col] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }
            }
         }
         else if (rotationType == Rotation4.Rotation90)
         {
            // Rotation90 puts source (row, col) at target row col, column targetHeight - row,
            // which is a clockwise turn. For a 200x100 roi, source (0, 0) lands at target (0, 99),
            // the top-right corner.
            for (var row = 0; row < roi.Height; row++)
            {
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[row * sourceImageBitmap.Width + col];
                  tp[col * targetStride + targetHeight - row] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }
            }
         }
         else if (rotationType == Rotation4.Rotation180)
         {
            // Rotation180 mirrors both axes and keeps the roi's size. Source (0, 0) of a 200x100
            // roi lands at target (99, 199), the bottom-right corner.
            for (var row = 0; row < roi.Height; row++)
            {
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[row * sourceImageBitmap.Width + col];
                  tp[(targetHeight - row) * targetStride + targetWidth - col] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }
            }
         }
         else if (rotationType == Rotation4.Rotation270)
         {
            // Rotation270 puts source (row, col) at target row targetWidth - col, column row,
            // which is a counter-clockwise turn. Source (0, 0) of a 200x100 roi lands at target
            // (199, 0), the bottom-left corner.
            for (var row = 0; row < roi.Height; row++)
            {
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[row * sourceImageBitmap.Width + col];
                  tp[(targetWidth - col) * targetStride + row] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }
            }
         }

         // Both bitmaps are unlocked before the target is returned. The source was locked
         // read-only, so its pixels are unchanged.
         sourceImageBitmap.UnlockBits(sourceData);
         targetImageBitmap.UnlockBits(targetData);

         return targetImg;
      }

      /// <summary>
      /// Does the same conversion as the Image overload, but reads the source from an
      /// ExclusiveNativeBuffer line by line through a RowIterator over roi, so no source bitmap is
      /// locked. The index mapping for each rotation is identical to the overload above.
      /// </summary>
      public unsafe Image CropRotateImage32bppTo8bpp(
        ExclusiveNativeBuffer sourceImage,
        Image targetImage,
        Rectangle roi,
        Rotation4 rotationType)
      {
         var targetRoi = ((int)rotationType & 1) == 0 ?
            new Rectangle(0, 0, roi.Width, roi.Height) :
            new Rectangle(0, 0, roi.Height, roi.Width);
         var targetImg = targetImage ?? new Image(targetRoi.Width, targetRoi.Height, true, "target");
         var targetImageBitmap = targetImg.Bitmap;
         var targetData = targetImageBitmap.LockBits(targetRoi,
                                                     ImageLockMode.WriteOnly,
                                                     targetImageBitmap.PixelFormat);
         var targetP = (byte*)targetData.Scan0;
         var targetStride = targetData.Stride;

         var targetHeight = roi.Height - 1;
         var targetWidth = roi.Width - 1;

         // In each branch, row counts the lines handed out by the iterator. sp is taken as the
         // start of the current roi line, so col indexes from the roi's left edge.
         var rowIterator = new RowIterator(roi, sourceImage);

         if (rotationType == Rotation4.RotationNone)
         {
            var row = 0;
            while (rowIterator.HasLine)
            {
               var sp = (int*)rowIterator.Line;
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[col];
                  targetP[row * targetStride + col] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }

               row++;
               rowIterator.NextLine();
            }
         }
         else if (rotationType == Rotation4.Rotation90)
         {
            var row = 0;
            while (rowIterator.HasLine)
            {
               var sp = (int*)rowIterator.Line;
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[col];
                  targetP[col * targetStride + targetHeight - row] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }

               row++;
               rowIterator.NextLine();
            }
         }
         else if (rotationType == Rotation4.Rotation180)
         {
            var row = 0;
            while (rowIterator.HasLine)
            {
               var sp = (int*)rowIterator.Line;
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[col];
                  targetP[(targetHeight - row) * targetStride + targetWidth - col] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }

               row++;
               rowIterator.NextLine();
            }
         }
         else if (rotationType == Rotation4.Rotation270)
         {
            var row = 0;
            while (rowIterator.HasLine)
            {
               var sp = (int*)rowIterator.Line;
               for (var col = 0; col < roi.Width; col++)
               {
                  var pixel = sp[col];
                  targetP[(targetWidth - col) * targetStride + row] = (byte)(((pixel & 0xFF) + ((pixel >> 8) & 0xFF) + ((pixel >> 16) & 0xFF)) / 3.0);
               }

               row++;
               rowIterator.NextLine();
            }
         }

         // Only the target is unlocked here, because this method never locks the source buffer.
         targetImageBitmap.UnlockBits(targetData);

         return targetImg;
      }

      private void sobelToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // The edge image is added as a new entry, and CurrentImage itself is left in the list.
         AddImage(CurrentImage.CreateEdgeImage());
      }

      private void meanToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.CreateSmoothImage(GetSmoothKernelSize()));
      }

      /// <summary>
      /// Kernel sizes come straight from the combo box text. int.Parse throws a FormatException if
      /// the text is not a whole number, and nothing here catches it.
      /// </summary>
      private int GetRankKernelSize()
      {
         return int.Parse(toolStripComboBoxRankKernelSize.Text);
      }

      private int GetSmoothKernelSize()
      {
         return int.Parse(toolStripComboBoxSmoothKernelSize.Text);
      }

      private void medianToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // All rank filters share the size from the rank combo box and differ only in the
         // RankOrderProcessingType they pass.
         AddImage(CurrentImage.CreateRankImage(Image.RankOrderProcessingType.Median, GetRankKernelSize()));
      }

      private void minimumToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.CreateRankImage(Image.RankOrderProcessingType.Minimum, GetRankKernelSize()));
      }

      private void maximumToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.CreateRankImage(Image.RankOrderProcessingType.Maximum, GetRankKernelSize()));
      }

      private void adaptiveLogToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.CreateRankImage(Image.RankOrderProcessingType.AdaptiveLog, GetRankKernelSize()));
      }

      private void adaptiveComplexToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.CreateRankImage(Image.RankOrderProcessingType.AdaptiveComplex, GetRankKernelSize()));
      }

      private void toolStripMenuRotate32bpp90_Click(object sender, EventArgs e)
      {
         // 8bpp indexed images go to RotateImage8bpp, and every other pixel format goes to
         // RotateImage32bpp.
         if (CurrentImage.Bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            RotateImage8bpp(Rotation4.Rotation90);
         else
            RotateImage32bpp(Rotation4.Rotation90);
      }

      private void toolStripMenuRotate32bpp180_Click(object sender, EventArgs e)
      {
         if (CurrentImage.Bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            RotateImage8bpp(Rotation4.Rotation180);
         else
            RotateImage32bpp(Rotation4.Rotation180);
      }

      private void toolStripMenuRotate32bpp270_Click(object sender, EventArgs e)
      {
         if (CurrentImage.Bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            RotateImage8bpp(Rotation4.Rotation270);
         else
            RotateImage32bpp(Rotation4.Rotation270);
      }

      private void averageToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // The color-to-gray handlers differ only in their ColorToGrayConversionMode. The
         // "maximum" item maps to ByMaxima and "perceptive" maps to LuminanceLinear.
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Average, false));
      }

      private void medianToolStripMenuItem1_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Median, false));
      }

      private void minimumToolStripMenuItem1_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Minimum, false));
      }

      private void maximumToolStripMenuItem1_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.ByMaxima, false));
      }

      private void redChannelToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Red, false));
      }

      private void greenChannelToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Green, false));
      }

      private void blueChannelToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.Blue, false));
      }

      private void perceptiveToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.ToGray(ImageTask.ColorToGrayConversionMode.LuminanceLinear, false));
      }

      private void boundaryTracingToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(CurrentImage.BoundaryTracing(Image.NeighborhoodRelation.Eight));
      }

      private void stentifordToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // Both thinning variants run as binary tasks and name their result after the algorithm
         // used.
         AddImage(RunBinaryTask(CurrentImage, new BinaryThinningStentiford(), "thinnedStentiford"));
      }

      private void structuringElementsToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBinaryTask(CurrentImage, new BinaryThinningWithStructuringElements(), "thinnedSE"));
      }

      private void dilationToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // The four morphology handlers each pass a fixed task name that RunMorphTask matches in
         // its switch.
         RunMorphTask("dilate");
      }

      private void erosionToolStripMenuItem_Click(object sender, EventArgs e)
      {
         RunMorphTask("erode");
      }

      private void openingToolStripMenuItem_Click(object sender, EventArgs e)
      {
         RunMorphTask("open");
      }

      private void closingToolStripMenuItem_Click(object sender, EventArgs e)
      {
         RunMorphTask("close");
      }

      /// <summary>
      /// Builds a binary morphology task from the kernel-size menu and the structuring-element
      /// combo box, runs it on CurrentImage and adds the result. With kernel size 5, a square
      /// "erode" gives a BinaryErode named "erode5". Any other element choice gives a BinaryErodeSE
      /// with a circular element, named "erodeSE5". Only "erode", "dilate", "open" and "close"
      /// select a task.
      /// </summary>
      public void RunMorphTask(string taskType)
      {
         var kernel = GetKernelMorph();
         Kernel seKernel = null;
         BinaryImageTask task = null;
         var processName = string.Empty;
         if (IsMorphTypeSquare)
         {
            processName = $"{taskType}{kernel.Size}";
            switch (taskType)
            {
               case "erode":
                  task = new BinaryErode(kernel);
                  break;
               case "dilate":
                  task = new BinaryDilate(kernel);
                  break;
               case "open":
                  task = new BinaryOpening(kernel);
                  break;
               case "close":
                  task = new BinaryClosing(kernel);
                  break;
            }
         }
         else
         {
            processName = $"{taskType}SE{kernel.Size}";
            // The SE variants receive both a circular structuring element of the kernel's size and
            // the plain kernel.
            seKernel = new Kernel(kernel.Size);
            seKernel.FillCircular();
            switch (taskType)
            {
               case "erode":
                  task = new BinaryErodeSE(seKernel, kernel);
                  break;
               case "dilate":
                  task = new BinaryDilateSE(seKernel, kernel);
                  break;
               case "open":
                  task = new BinaryOpeningSE(seKernel, kernel);
                  break;
               case "close":
                  task = new BinaryClosingSE(seKernel, kernel);
                  break;
            }
         }

         AddImage(RunBinaryTask(CurrentImage, task, processName));
      }

      private bool IsMorphTypeSquare
      {
         get
         {
            // Any combo text other than exactly "Square", case included, selects the circular
            // structuring-element path.
            return comboBoxSEMorphologyToolStripMenuItem.Text ==
               "Square";
         }
      }

      private Kernel GetKernelMorph()
      {
         return new Kernel(int.Parse(kernelSizeValueMorphologyToolStripMenuItem.Text));
      }

      /// <summary>
      /// Builds a circular kernel of the given size, the same way the SE branch of RunMorphTask
      /// builds seKernel.
      /// </summary>
      private Kernel GetStructuringElement(int size)
      {
         var structuringElement = new Kernel(size);
         structuringElement.FillCircular();

         return structuringElement;
      }
      /// <summary>
      /// Runs a general ImageTask with the given target size and gray flag, and routes the outcome
      /// through ResolveImageTaskResult. The last argument to image.RunImageTask is always false
      /// here.
      /// </summary>
      private Image RunImageTask(
         Image image,
         ImageTask task,
         string targetImageName,
         int targetWidth,
         int targetHeight,
         bool targetIsGray)
      {
         return ResolveImageTaskResult(
            image.RunImageTask(
               task,
               targetImageName,
               targetWidth,
               targetHeight,
               targetIsGray, false));

      }

      /// <summary>
      /// Returns the task's result image, or null after an error box if the task failed.
      /// </summary>
      private Image RunBinaryTask(
         Image image,
         BinaryImageTask task,
         string targetImageName)
      {
         return ResolveImageTaskResult(
            image.RunBinaryTask(
               task,
               targetImageName));
      }

      /// <summary>
      /// A failed task shows its exception and returns null. Callers pass that null on to AddImage,
      /// and pipelines stop at it.
      /// </summary>
      private Image ResolveImageTaskResult(ImageProcessingResult result)
      {
         if (!result.ProcessingResult.Succeeded)
         {
            MessageBox.Show(this,
                           result.ProcessingResult.Exception.ToString(),
                           "IP Tool Error",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Error);
            return null;
         }
         else
         {
            // On success the elapsed time is shown rounded to whole milliseconds, so 12.6 ms reads
            // "Time: 13 ms".
            toolStripStatusLabelProcessingTime.Text =
               string.Format("Time: {0:0} ms",
                             result.ProcessingResult.ProcessingTime.TotalMilliseconds);
         }

         return result.ResultImage;
      }

      /// <summary>
      /// Runs either the boundary-components task or the biggest-component task. Both receive the
      /// Scan0 pointer of a fresh helper image the size of the source, so the helper must stay
      /// locked for as long as the task runs. It is unlocked only after RunBinaryTask has returned
      /// and is then disposed, and only the task's result is returned.
      /// </summary>
      private Image RunBriviviaTask(Image image, BriviviaTaskType type)
      {
         Image notConnectedComponentsImage = new Image(image.Bitmap.Width, image.Bitmap.Height, false, "labels", true, true);
         var data = notConnectedComponentsImage.Bitmap.LockBits(notConnectedComponentsImage.Domain, ImageLockMode.ReadWrite, notConnectedComponentsImage.Bitmap.PixelFormat);
         BinaryImageTask task = null;

         if (type == BriviviaTaskType.Boundary)
         {
            task = new BinaryGetBoundaryComponents(data.Scan0);
         }
         else
         {
            task = new BinaryGetBiggestConnectedComponent(data.Scan0);
         }

         var processedImage = RunBinaryTask(image, task, "brivivia");

         notConnectedComponentsImage.Bitmap.UnlockBits(data);
         notConnectedComponentsImage.Dispose();

         return processedImage;
      }

      /// <summary>
      /// Runs BinaryFillOuter on image with a writable pointer into a locked clone, and returns the
      /// result, or null if the task failed. The clone stays locked until RunBinaryTask returns. It
      /// is locked with image's Domain and pixel format, so the clone has to match the source in
      /// both.
      /// </summary>
      public Image FillOuter(Image image)
      {
         var temporaryImage = image.Clone("temporary");
         var tempData = temporaryImage.Bitmap.LockBits(image.Domain, ImageLockMode.ReadWrite, image.Bitmap.PixelFormat);

         var task = new BinaryFillOuter(tempData.Scan0);
         var processedImage = RunBinaryTask(image, task, "outerFill");

         temporaryImage.Bitmap.UnlockBits(tempData);

         return processedImage;
      }


      private void simpleToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBinaryTask(CurrentImage, new BinaryContourSimple(), "contourSimple"));
      }

      private void kernelToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBinaryTask(CurrentImage, new BinaryContour(), "contour"));
      }

      private void invertToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBinaryTask(CurrentImage, new BinaryInvert(), "inverted"));
      }

      /// <summary>
      /// Runs the label extraction pipeline: biggest connected component, simple contour, two
      /// dilations of size 3, outer fill, then invert. Each step reads the previous result, which
      /// is released only after the next step has produced its image. The pipeline stops at the
      /// first step that returns null.
      /// </summary>
      private void runLabelExtractionToolStripMenuItem_Click(object sender, EventArgs e)
      {
         if (CurrentImage == null)
            return;

         var addIntermediateSteps = intermediateImagesLabelExtractionToolStripMenuItem.Checked;

         var processedImage = RunBriviviaTask(CurrentImage, BriviviaTaskType.Biggest);
         if (processedImage == null)
            return;
         // AddImage with doAdd hands the image back only when it was not shown. ReleaseImage then
         // disposes exactly those hidden intermediates and does nothing with the null returned for
         // shown ones.
         var newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBinaryTask(processedImage, new BinaryContourSimple(), "contour");
         ReleaseImage(newImage);
         if (processedImage == null)
            return;
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBinaryTask(processedImage, new BinaryDilate(3), "dilated");
         ReleaseImage(newImage);
         if (processedImage == null)
            return;
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBinaryTask(processedImage, new BinaryDilate(3), "dilated");
         ReleaseImage(newImage);
         if (processedImage == null)
            return;
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = FillOuter(processedImage);
         ReleaseImage(newImage);
         if (processedImage == null)
            return;
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBinaryTask(processedImage, new BinaryInvert(), "inverted");
         ReleaseImage(newImage);
         AddImage(processedImage);
      }

      /// <summary>
      /// With doAdd false, the image goes back to the caller, which owns and later disposes it.
      /// With doAdd true, the image is added and the view redrawn, and pending window messages are
      /// processed so the step appears while the pipeline keeps running on the UI thread. Null is
      /// then returned so the caller's ReleaseImage leaves the shown image alone.
      /// </summary>
      private Image AddImage(Image image, bool doAdd)
      {
         if (!doAdd)
            return image;

         AddImage(image);
         drawingContext.Redraw();
         Application.DoEvents();

         return null;
      }

      private void ReleaseImage(Image image)
      {
         if (image == null)
            return;

         image.Dispose();
      }

      /// <summary>
      /// Runs the edge extraction pipeline: smooth with size 3, build the edge image, convert to
      /// gray by ByMaxima if the starting image was color, then threshold with the menu value.
      /// isGray is read from the original image before any step replaces processedImage.
      /// </summary>
      private void runEdgeExtractionToolStripMenuItem_Click(object sender, EventArgs e)
      {
         if (CurrentImage == null)
            return;

         var addIntermediateSteps = intermediateImagesEdgeExtractionToolStripMenuItem.Checked;
         var isGray = CurrentImage.IsGray;

         var processedImage = CurrentImage.CreateSmoothImage(3);
         var newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = processedImage.CreateEdgeImage();
         ReleaseImage(newImage);
         newImage = AddImage(processedImage, addIntermediateSteps);

         if (!isGray)
         {
            processedImage = processedImage.ToGray(ImageTask.ColorToGrayConversionMode.ByMaxima, false);
            ReleaseImage(newImage);
            newImage = AddImage(processedImage, addIntermediateSteps);
         }

         // byte.Parse throws for text that is not a number or lies outside 0 to 255, such as
         // "300". The threshold is applied with 255 as the second argument.
         byte threshold = byte.Parse(thresholdValueEdgeExtractionToolStripMenuItem.Text);
         processedImage = processedImage.Threshold(threshold, 255);
         ReleaseImage(newImage);
         AddImage(processedImage);
      }

      /// <summary>
      /// Removes the selected image from the list and from the thumbnail selector, then shows
      /// whatever the selector selects next. The index returned by RemoveSelected is used directly
      /// on images, so the list and the selector have to stay in the same order. A negative index
      /// means nothing is left to show.
      /// </summary>
      private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
      {
         if (CurrentImage == null)
            return;

         // Nothing is removed unless CurrentImage matches a list entry by Bitmap reference and is
         // also found by IndexOf.
         var image = images.Where(x => x.Bitmap == CurrentImage.Bitmap).FirstOrDefault();
         if (image == null)
            return;

         var index = images.IndexOf(CurrentImage);
         if (index < 0)
            return;

         images.RemoveAt(index);
         index = imageSelector.RemoveSelected();
         if (index < 0)
            return;

         drawingContext.Image = images[index].Bitmap;
         imageSelector.UpdateSelection();
      }

      private void fillOuterToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(FillOuter(CurrentImage));
      }

      private void floodFillToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // The fill waits for a picked point. The lambda is stored and later called with that
         // point, and CurrentImage is read when it runs, not when this item is clicked.
         imagePointAction =
         (p) =>
         {
            AddImage(RunBinaryTask(CurrentImage,
                                                    new BinaryFloodFill(p),
                                                    "floodFill"));
         };

         GetPointInteractive();
      }

      /// <summary>
      /// Enters point-picking mode by disabling the menu and the thumbnails, showing a cross cursor
      /// and raising waitForImagePoint. Nothing in this method re-enables the controls.
      /// </summary>
      private void GetPointInteractive()
      {
         menuStrip1.Enabled = false;
         panelThumbs.Enabled = false;
         Cursor = Cursors.Cross;

         waitForImagePoint = true;
      }

      private void byMouseFillToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // Follows the same point-picking flow as flood fill but uses BinaryFill, and its result
         // carries the same "floodFill" name.
         imagePointAction =
            (p) =>
         {
            AddImage(RunBinaryTask(CurrentImage, new BinaryFill(p), "floodFill"));
         };

         GetPointInteractive();
      }

      /// <summary>
      /// Shared handler that flips the Checked state of the menu item that raised it. The as-casts
      /// yield null if the sender is any other type.
      /// </summary>
      private void ToggleCheckedState(object sender, System.EventArgs e)
      {
         (sender as ToolStripMenuItem).Checked = !(sender as ToolStripMenuItem).Checked;
      }

      /// <summary>
      /// Runs the matrix extraction pipeline: dilation of size 3, invert, boundary components, then
      /// dilation of size 7, naming results such as "dilated3" and "dilated7". processedImage
      /// starts as CurrentImage but newImage starts as null, so ReleaseImage only ever receives
      /// task results and never disposes the current image.
      /// </summary>
      private void runMatrixExtractionToolStripMenuItem_Click(object sender, EventArgs e)
      {
         if (CurrentImage == null)
            return;

         var addIntermediateSteps = intermediateImagesMatrixExtractionToolStripMenuItem.Checked;

         var size = 3;
         var processedImage = CurrentImage;
         Image newImage = null;

         processedImage = RunBinaryTask(processedImage, new BinaryDilate(size), $"dilated{size}");
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBinaryTask(processedImage, new BinaryInvert(), "inverted");
         ReleaseImage(newImage);
         newImage = AddImage(processedImage, addIntermediateSteps);

         processedImage = RunBriviviaTask(processedImage, BriviviaTaskType.Boundary);
         ReleaseImage(newImage);
         newImage = AddImage(processedImage, addIntermediateSteps);

         size = 7;
         processedImage = RunBinaryTask(processedImage, new BinaryDilate(size), $"dilated{size}");
         ReleaseImage(newImage);

         AddImage(processedImage);
      }

      private void getBiggestToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBriviviaTask(CurrentImage, BriviviaTaskType.Biggest));
      }

      private void getBoundaryToolStripMenuItem_Click(object sender, EventArgs e)
      {
         AddImage(RunBriviviaTask(CurrentImage, BriviviaTaskType.Boundary));
      }

      /// <summary>
      /// Follows the same pattern as RunBriviviaTask: a locked clone of the current image supplies
      /// the task's working buffer and is unlocked and disposed only after the task has run.
      /// </summary>
      private void getSeparatedToolStripMenuItem_Click(object sender, EventArgs e)
      {
         var temporaryImage = CurrentImage.Clone("temp");
         var data = temporaryImage.Lock();

         var task = new BinaryGetSeparatedComponents(data.Scan0);
         AddImage(RunBinaryTask(CurrentImage, task, "separatedBrivivia"));

         temporaryImage.Unlock(data);

         temporaryImage.Dispose();
      }
      private void contourEditorToolStripMenuItem_Click(object sender, EventArgs e)
      {
         var image = CurrentImage;
         if (image == null)
            return;

         // Opens the zone editor modeless and owned by this form, and keeps it in zoneEditor. A
         // later click replaces that reference with a new editor.
         zoneEditor = new FormZoneEditor(image);

         zoneEditor.Show(this);
      }

      /// <summary>
      /// Configures AreaDetectAveraging from the menu controls, runs it on the current image and
      /// selects the best matching area it found. If the similarity box holds an integer, the
      /// result is also compared with the first image in the list.
      /// </summary>
      private void averagingRunToolStripMenuItem_Click(object sender, EventArgs e)
      {
         var image = CurrentImage;

         var gridSize = GetAveragingGridSize();

         int marginLeft = 0;
         int marginTop = 0;
         int marginRight = 0;
         int marginBottom = 0;

         // Margins are validated before the null image check, so a bad margin string shows its
         // error even when no image is loaded.
         if (!GetAveragingMarginFromGui(ref marginLeft, ref marginTop, ref marginRight, ref marginBottom))
         {
            MessageBox.Show($"The string for margin '{toolStripTextBoxAveragingMargin.Text}' is not correct!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
         }

         if (image == null)
            return;

         var task = new AreaDetectAveraging();
         task.Initialize(marginLeft, marginTop, marginRight, marginBottom, gridSize, image.Width, image.Height, image.IsGray);
         task.DoOptimizeXPosition = averagingImproveXPositionToolStripMenuItem.Checked;
         task.SearchWidthForXPositionImprovement = 256;
         // The combo holds a whole percentage, so "5" becomes 0.05, and dividing by 100.0 keeps
         // the fraction.
         task.AllowedQualityLossPercentage = int.Parse(qualityLossPercentageToolStripComboBox.Text) / 100.0;
         // The returned image is discarded, so only an error box or the timing reaches the user.
         // The code below reads the task's own Result instead.
         ResolveImageTaskResult(
            image.RunImageTask(task, "contourSimple", image.Width, image.Height, CurrentImage.IsGray, true));

         if (int.TryParse(similarityThresholdToolStripComboBox.Text, out int percentage))
         {
            // images[0] serves as the reference and has to match the current image in width,
            // height and pixel format.
            var reference = images[0];
            if (image.Width != reference.Width || image.Height != reference.Height || image.Bitmap.PixelFormat != reference.Bitmap.PixelFormat)
               MessageBox.Show(this, "Wrong image size of format of image to compare detected!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
               var referenceData = reference.Lock();
               // The minimum upper line is three quarters of the height, truncated, so a
               // 1000-pixel-high image gives 750.
               var upperLineMinimum = (int)(image.Height * 0.75);
               var similarity = task.CheckSimilarity(referenceData.Scan0, referenceData.Stride, referenceData.Width, upperLineMinimum);
               reference.Unlock(referenceData);

               // The text is a percentage and is compared with the similarity as a fraction, so
               // "90" passes when similarity is 0.9 or more.
               var message = similarity >= percentage / 100.0 ? "Similarity check succeeded!" : "Similarity check failed!";
               MessageBox.Show(this, message, "Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }

         // The best matching area is selected after the optional check, whatever the check's
         // outcome.
         drawingContext.SetSelectedArea(task.Result.BestMatchingArea, false);
      }

      private Size GetAveragingGridSize()
      {
         // Each grid dimension has its own combo box, and int.Parse throws if either holds
         // non-numeric text.
         return new Size(int.Parse(toolStripComboBoxAveragingGridSizeX.Text),
                           int.Parse(toolStripComboBoxAveragingGridSizeY.Text));
      }

      /// <summary>
      /// Reads four semicolon-separated integers in left;top;right;bottom order, for example
      /// "10;20;10;20". A parse error or fewer than four parts is caught and returns false, and
      /// parts after the fourth are ignored. Margins parsed before a failure keep their new values.
      /// </summary>
      private bool GetAveragingMarginFromGui(
         ref int marginLeft,
         ref int marginTop,
         ref int marginRight,
         ref int marginBottom)
      {
         try
         {
            var margins = toolStripTextBoxAveragingMargin.Text.Split(';');

            marginLeft = int.Parse(margins[0]);
            marginTop = int.Parse(margins[1]);
            marginRight = int.Parse(margins[2]);
            marginBottom = int.Parse(margins[3]);
         }
         catch
         {
            return false;
         }

         return true;
      }

      private void FormMain_Shown(object sender, EventArgs e)
      {
      }

      /// <summary>
      /// Runs eigenvalue line detection with kernel size 11, sized to the current image. Both image
      /// and newImage refer to CurrentImage.
      /// </summary>
      private void eigenValueToolStripMenuItem_Click(object sender, EventArgs e)
      {
         var image = CurrentImage;

         var newImage = CurrentImage;

         var task = new BinaryLineDetectionEigenValue(image.Width, image.Height);
         task.KernelSize = 11;

         AddImage(RunBinaryTask(newImage, task, "eigenValue"));
      }
   }
}
