/*
 * Runs image operations from the main form's menus on the form's image list: downscaling, corner
 * finding, pixelwise arithmetic between the two newest images, a timed flood fill, and template
 * registration with optional subpixel refinement. Handlers read their parameters from toolbar text
 * and combo boxes, run a task through RunImageTask or a registration object, and hand the result
 * to AddImage. Registration code shares the nqRegistration, referenceUpsampleImage and
 * liveUpsampleImage fields, so nqRegistration must hold a search object before
 * ExecuteRegistrationSubpixel calls ProcessGray8 on it. Timed handlers repeat their work
 * timeMeasurementLoop times and report the mean time per run.
 */
using System;
using System.Linq;
using ImagingCore;
using ImagingCore.Contracts;
using Brilato.Core;
using Brilato.Core.ImageProcessing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ImageUI;

namespace ImageProcessingTool
{
  public partial class FormMain : Form
  {
    #region image tasks

    private void downscaleToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The divider is parsed with Int32.Parse, so text that is not an integer throws here before
      // any task is built. The same value is used for both axes.
      int div = Int32.Parse(downScaleDividerTtoolStripComboBox1.Text);
      DownScale downscaleTask =
        new DownScale()
        {
          DivX = div,
          DivY = div
        };

      Brilato.Core.ImageProcessing.Image image = CurrentImage;

      // Output size is rounded up so a partial block at the edge still gets a pixel: a width of
      // 641 with divider 2 gives Math.Ceiling(320.5) = 321. The gray flag is copied from the
      // input.
      Brilato.Core.ImageProcessing.Image resultImage =
        RunImageTask(image, downscaleTask, "downScaled",
        (int)Math.Ceiling((double)image.Width / div),
        (int)Math.Ceiling((double)image.Height / div),
        image.IsGray
        );

      AddImage(resultImage, AddImageType.Simple);
    }

    private void squarePatternCornersToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Brilato.Core.ImageProcessing.Image image = CurrentImage;
      // The result keeps the input's width, height and gray flag.
      Brilato.Core.ImageProcessing.Image resultImage =
        RunImageTask(image, new FindSquarePatternCorners(), "squarePatternCorners",
        image.Width, image.Height, image.IsGray);

      AddImage(resultImage, AddImageType.Simple);
    }

    private void subtractToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The second argument becomes the name of the result image.
      RunArithmeticalTask(new Subtract(), "subracted");
    }

    private void absoluteDifferenceToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new AbsOfDifference(), "AbsoluteOfDifference");
    }

    private void absoluteDifference128ToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new AbsOfDifference128(), "AbsoluteOfDifference128");
    }

    // return - true=2 images available, false=1 img. or less
    bool PickLastTwoImages(out Brilato.Core.ImageProcessing.Image current, out Brilato.Core.ImageProcessing.Image beforeCurrent)
    {
      current = CurrentImage;
      beforeCurrent = ImageBeforeCurrent;

      // Returns false when either image is missing. Callers then do nothing.
      return !(current == null || beforeCurrent == null);
    }

    void RunArithmeticalTask(ArithmeticalTask task, string targetImageName)
    {
      Brilato.Core.ImageProcessing.Image current, beforeCurrent;
      // With fewer than two images this returns silently, with no message to the user.
      if(!PickLastTwoImages(out current, out beforeCurrent))
      {
        return;
      }

      // The second operand is passed to the task as a raw pointer, so it stays locked while
      // RunImageTask reads it. The first operand is the current image, which RunImageTask receives
      // directly.
      BitmapData beforeCurrent_lockData = beforeCurrent.Lock();

      task.SourceImagePointer2 = beforeCurrent_lockData.Scan0;
      // The TextChanged handler below keeps this text an integer in 0..255, which Byte.Parse
      // accepts.
      task.Bias = Byte.Parse(toolStripTextBox_ArithmeticalBias.Text);

      AddImage(RunImageTask(current, task, targetImageName, current.Width, current.Height, current.IsGray), AddImageType.Simple);

      // The unlock comes only after the result has been built and added, so the pointer given at
      // SourceImagePointer2 stays valid for the whole task.
      beforeCurrent.Unlock(beforeCurrent_lockData);
    }

    private void toolStripTextBox_ArithmeticalBias_TextChanged(object sender, EventArgs e)
    {
      int parsedBias;

      // Assigning Text raises TextChanged again. On that second pass the value is valid, so the
      // handler returns without changing it. Examples: "abc" becomes "0", "300" becomes "255",
      // "-4" becomes "0".
      if(!Int32.TryParse(toolStripTextBox_ArithmeticalBias.Text, out parsedBias))
      {
        toolStripTextBox_ArithmeticalBias.Text = "0";
        return;
      }

      if(parsedBias > 255)
      {
        toolStripTextBox_ArithmeticalBias.Text = "255";
        return;
      }

      if(parsedBias < 0)
      {
        toolStripTextBox_ArithmeticalBias.Text = "0";
        return;
      }
    }

    private void toolStripMenuItem_Add_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Add(), "added");
    }

    private void toolStripMenuItem_Subtract_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Subtract(), "subracted");
    }

    private void toolStripMenuItem_Multiply_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Multiply(), "multiplied");
    }

    private void toolStripMenuItem_Divide_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Divide(), "divided");
    }

    private void toolStripMenuItem_And_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new And(), "anded");
    }

    private void toolStripMenuItem_Or_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Or(), "ored");
    }

    private void toolStripMenuItem_Xor_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Xor(), "xored");
    }

    private void toolStripMenuItem_Complement_Click(object sender, EventArgs e)
    {
      RunArithmeticalTask(new Complement(), "complement");
    }

    private void floodFillRunToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Brilato.Core.ImageProcessing.Image image = CurrentImage;

      // The threshold box's TextChanged handler disables this menu item while its text is not a
      // valid byte.
      Byte threshold = Byte.Parse(toolStripTextBoxFloodFillThreshold.Text);
      Brilato.Core.ImageProcessing.Image resultImage =null;

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      // A new flood-fill task runs on each pass, seeded at the ROI's top-left corner. Only the
      // last result is kept, and the output is always created as gray.
      for(int ii=0; ii<timeMeasurementLoop; ii++)
      {
        resultImage = RunImageTask(image, new FloodFillOptimized(new Point(Roi.X, Roi.Y), threshold), "floodFillOptimized",
          image.Width, image.Height, true);
      }

      stopwatch.Stop();

      AddImage(resultImage, AddImageType.Simple);
      // The time shown is the total elapsed time divided by the loop count, so it is the mean for
      // one flood fill.
      System.Windows.Forms.MessageBox.Show(
      string.Format("Threshold={0}\n", threshold) +
      string.Format("Time={0} ms", stopwatch.Elapsed.TotalMilliseconds / timeMeasurementLoop),
      "Threshold",
      MessageBoxButtons.OK,
      MessageBoxIcon.Asterisk);
    }

    private void toolStripTextBoxFloodFillThreshold_TextChanged(object sender, EventArgs e)
    {
      Byte threshold;

      // Instead of rewriting bad text, the handler marks it red and disables the run item. This
      // keeps Byte.Parse in the click handler from seeing text it cannot parse.
      bool isSuccess = Byte.TryParse(toolStripTextBoxFloodFillThreshold.Text, out threshold);

      if(isSuccess)
      {
        toolStripTextBoxFloodFillThreshold.ForeColor = SystemColors.WindowText;
        floodFillRunToolStripMenuItem.Enabled = true;
      }
      else
      {
        floodFillRunToolStripMenuItem.Enabled = false;
        toolStripTextBoxFloodFillThreshold.ForeColor = Color.Red;
      }
    }

    private void MatchingToolStripMenuItem7_Click2(object sender, EventArgs e)
    {
      // Test rectangles as X, Y, width, height: four groups of five rectangles each. The trailing
      // comments give the offsets expected for each rectangle. ii indexes the group and jj the
      // rectangle.
      int[,,] atr = new int[4, 5, 4] {
            // Image3
            {
                /// SmallSearch 
                { 116, 48, 26, 21 }, // 0.000, 0.000
                { 172, 47, 30, 26 }, //5.125, -2.875
                { 245, 47, 30, 31 }, //5.375, -2.625
                { 317, 43, 30, 31 ,}, //-5.625,2.375
                { 372, 47, 30, 23 }, //-5.875, 2.125
            },
            // Image4
            {
                /// SmallSearch 
                { 116, 107, 26, 21 }, // 6,  2    - correct
                { 172, 101, 30, 26 }, // 11, -0.875
                { 251, 98, 30, 31 }, //  11.375, -0.625
                { 324, 96, 30, 31 }, //  0.375, 4.625
                { 368, 95, 30, 23 }, //  0.125, 4.375
            },
            // Image5
            {
                /// SmallSearch 
                { 116, 147, 26, 21 }, // 12, 4
                { 174, 143, 30, 31 }, // 17.125, 1.125
                { 259, 146, 30, 31 }, // 17.375, 1.375
                { 325, 148, 30, 31 }, // 6.375, 10.375
                { 370, 146, 30, 23 }, // 6.125, 10.125
            },
            // Image6
            {
                /// SmallSearch 
                { 116, 194, 26, 26 }, // 18, 6
                { 180, 196, 30, 31 }, // 22.625, 4.125
                { 262, 193, 30, 31 }, // 23.375, 3.375
                { 328, 192, 30, 31 }, // 12.375, 16.375
                { 371, 196, 30, 23 }, // 12.125, 16.125
            }
        };

      // Counts failed matches for each (group, rectangle) pair. The counts add up across every
      // live image tested.
      int[,] testResult = new int[atr.GetLength(0), atr.GetLength(1)];
      List<string> liveImageNameList = new List<string>();
      string analyzeFeedback = "noisy images; 0.125 resolution";
      string referenceImageName = "subpixel-template-noisy";

      // Each live image name carries its expected offset as "regX=<x> regY=<y>". The loop below
      // parses these values out of the name.
      liveImageNameList.Add("subpixel-regX=0.000 regY=0.000-noisy");
      liveImageNameList.Add("subpixel-regX=5.125 regY=-2.875-noisy");
      liveImageNameList.Add("subpixel-regX=5.375 regY=-2.625-noisy");
      liveImageNameList.Add("subpixel-regX=-5.625 regY=2.375-noisy");
      liveImageNameList.Add("subpixel-regX=-5.875 regY=2.125-noisy");
      liveImageNameList.Add("subpixel-regX=6.000 regY=2.000-noisy");
      liveImageNameList.Add("subpixel-regX=-6.000 regY=-2.000-noisy");

      // load the images from file
      string path = @"D:\temp\images\subpixel\";

      // The reference and live images are loaded as new entries in the image list with
      // AddImageType.KeepRoi. The loop that follows walks the whole list, including any images
      // that were already loaded.
      AddImage(new Brilato.Core.ImageProcessing.Image(path + referenceImageName + ".png", 0, 0), AddImageType.KeepRoi);
      foreach(var item in liveImageNameList)
      {
        AddImage(new Brilato.Core.ImageProcessing.Image(path + item + ".png", 0, 0), AddImageType.KeepRoi);
      }

      Brilato.Core.ImageProcessing.Image referenceImage = images.Where(x => x.Name == referenceImageName).FirstOrDefault();
      Trace.WriteLine("reference image:[" + referenceImage.Name + "]");

      foreach(Brilato.Core.ImageProcessing.Image liveP in images)
      {
        Trace.WriteLine("Live image:[" + liveP.Name + "]");
        // The reference image is skipped by comparing file names.
        if(liveP.FileName == referenceImage.FileName) continue;

        Brilato.Core.ImageProcessing.Image img2 = liveP;
        double rgX, rgY;
        string tmpstr = liveP.Name;
        // Parsing trace for "subpixel-regX=5.125 regY=-2.875-noisy": the text between the first
        // '=' and the first space gives 5.125. The text between the second '=' and "-noisy" gives
        // -2.875. If the name has no "-noisy", the Y value runs to the end of the name.
        int tmpInt = tmpstr.IndexOf('=');
        int tmpInt2 = tmpstr.IndexOf(' ');
        rgX = Double.Parse(tmpstr.Substring(tmpInt + 1, tmpInt2 - tmpInt - 1));
        tmpInt = tmpstr.IndexOf('=', tmpstr.IndexOf('=') + 1);
        tmpInt2 = tmpstr.IndexOf("-noisy");
        if(tmpInt2 == -1)
        {
          tmpInt2 = tmpstr.Length;
        }
        rgY = Double.Parse(tmpstr.Substring(tmpInt + 1, tmpInt2 - tmpInt - 1));

        for(int ii = 0; ii < atr.GetLength(0); ii++) // i- Live Image
        {
          for(int jj = 0; jj < atr.GetLength(1); jj++) // j - Roi P
          {
            for(int kk = 0; kk < 1; kk++) // k - Variation alla partendo da Roi[jj]
            {
              // kk picks a variant of the rectangle. 0 selects the whole rectangle. 1 to 4 select
              // the half-width, half-height quarters: top-left, top-right, bottom-right and
              // bottom-left.
              switch(kk)
              {
                case 0:
                  {
                    drawingContext.SetSelectedArea(new Rectangle(atr[ii, jj, 0], atr[ii, jj, 1], atr[ii, jj, 2], atr[ii, jj, 3]), false);
                    break;
                  }
                case 1:
                  {
                    drawingContext.SetSelectedArea(new Rectangle(atr[ii, jj, 0], atr[ii, jj, 1], atr[ii, jj, 2] / 2, atr[ii, jj, 3] / 2), false);
                    break;
                  }
                case 2:
                  {
                    drawingContext.SetSelectedArea(new Rectangle(atr[ii, jj, 0] + atr[ii, jj, 2] / 2, atr[ii, jj, 1], atr[ii, jj, 2] / 2, atr[ii, jj, 3] / 2), false);
                    break;
                  }
                case 3:
                  {
                    drawingContext.SetSelectedArea(new Rectangle(atr[ii, jj, 0] + atr[ii, jj, 2] / 2, atr[ii, jj, 1] + atr[ii, jj, 3] / 2, atr[ii, jj, 2] / 2, atr[ii, jj, 3] / 2), false);
                    break;
                  }
                case 4:
                  {
                    drawingContext.SetSelectedArea(new Rectangle(atr[ii, jj, 0], atr[ii, jj, 1] + atr[ii, jj, 3] / 2, atr[ii, jj, 2] / 2, atr[ii, jj, 3] / 2), false);
                    break;
                  }
              }

              MatchingResult resFinal = new MatchingResult();
              Point regOffset = new Point(0, 0);
              Point regOffset2 = new Point(0, 0);//regOffset + regOffset2
              double offUpX = 0, offUpY = 0; // offset after upsample
              string registrationMethod = SearchMethodtoolStripComboBox3.Text;
              Size searchMethodSize = new Size(
                  Int32.Parse(matchingSADSearchWidthTtoolStripTextBox.Text), Int32.Parse(matchingSADSearchHeightToolStripTextBox.Text));
              string subPixelEnable = SubPixelDisabletoolStripComboBox4.Text;
              Size subPixelUpSample = new Size(
                  Int32.Parse(SubPixelXtoolStripTextBox5.Text), Int32.Parse(SubPixelYtoolStripTextBox6.Text));
              Size subPixelSearch = new Size(
                  Int32.Parse(SubPixelRegSearchWidthtoolStripTextBox7.Text), Int32.Parse(SubPixelRegSearchHeighttoolStripTextBox8.Text));

              Stopwatch stopwatch = new Stopwatch();
              stopwatch.Start();
              for(int kk2 = 0; kk2 < timeMeasurementLoop; kk2++)
              {
                // The coarse offset is reset on each pass, so a run without the coarse step adds
                // zero to the total.
                regOffset2.X = regOffset2.Y = 0;
                // The modes are: "Disable" runs the coarse search only. "Enable 1 Step" runs only
                // the subpixel search, around the unshifted ROI. "Enable 2 Steps" runs the coarse
                // search and then refines around the ROI shifted by the coarse result.
                if(subPixelEnable == "Disable" || subPixelEnable == "Enable 2 Steps")
                {
                  if(registrationMethod == "FastNcc64x64")
                  {
                    resFinal = ProcessFastNcc64x64(searchMethodSize);
                  }
                  else
                  {
                    resFinal = Process_SAD_SSD(referenceImage, liveP,
                        new Size(searchMethodSize.Width, searchMethodSize.Height));
                  }
                  regOffset2.X = resFinal.OffsetX;
                  regOffset2.Y = resFinal.OffsetY;
                }

                if(subPixelEnable == "Enable 1 Step" || subPixelEnable == "Enable 2 Steps")
                {
                  Rectangle Roi2 = new Rectangle(0, 0, 0, 0);
                  // Rectangle is a struct, so shifting Roi2 leaves Roi unchanged.
                  Roi2 = Roi;
                  Roi2.X += regOffset2.X;
                  Roi2.Y += regOffset2.Y;

                  // An unknown method name only shows a message. nqRegistration then keeps
                  // whatever object it already held.
                  if(registrationMethod == "SSD")
                  {
                    nqRegistration = new SumOfSquaredDifferencesCpu();
                  }
                  else if(registrationMethod == "SSD_AVX2")
                  {
                    nqRegistration = new SumOfSquaredDifferencesAvx2();
                  }
                  else if(registrationMethod == "SAD")
                  {
                    nqRegistration = new SumOfAbsoluteDifferencesCpu();
                  }
                  else if(registrationMethod == "SAD_AVX2")
                  {
                    nqRegistration = new SumOfAbsoluteDifferencesAvx2();
                  }
                  else
                  {
                    System.Windows.Forms.MessageBox.Show(
                    "NOT IMPLEMENTED",
                    "Registration results (FastNcc64x64)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                  }

                  // The reference is upsampled over the ROI alone. The live buffer also covers the
                  // search margin on both sides. Example: ROI 30x26, search 2x2, scale 8x8 gives
                  // (30+4)*8 = 272 by (26+4)*8 = 240.
                  referenceUpsampleImage = referenceImage.Upsample(Roi, subPixelUpSample);//print image 0 in Ds test
                  int upSampledWidth = (Roi.Width + 2 * subPixelSearch.Width) * subPixelUpSample.Width;
                  int upSampledHeight = (Roi.Height + 2 * subPixelSearch.Height) * subPixelUpSample.Height;
                  liveUpsampleImage = new Brilato.Core.ImageProcessing.Image(upSampledWidth, upSampledHeight, true, "liveUpsample");

                  if(registrationMethod == "FastNcc64x64")
                  {
                    System.Windows.Forms.MessageBox.Show(
    "NOT IMPLEMENTED",
    "Registration results (FastNcc64x64)",
    MessageBoxButtons.OK,
    MessageBoxIcon.Asterisk);
                  }
                  else
                  {
                    // total new method subpixel registration
                    regOffset = ExecuteRegistrationSubpixel(img2, referenceUpsampleImage, liveUpsampleImage,
                        Roi2, subPixelSearch, subPixelUpSample);
                  }

                  // Converts the offset from upsampled pixels back to source pixels. At scale 8,
                  // an offset of 41 becomes 5.125.
                  offUpX = (double)(regOffset.X) / subPixelUpSample.Width;
                  offUpY = (double)(regOffset.Y) / subPixelUpSample.Height;
                }


              }
              stopwatch.Stop();
              var measuredTotalTime = stopwatch.Elapsed;
              // This is an exact double comparison against the offset parsed from the file name.
              // With a power-of-two scale such as 8, expected values like 5.125 are represented
              // exactly.
              if((rgX != (regOffset2.X + offUpX)) || (rgY != (regOffset2.Y + offUpY)))
              {
                testResult[ii, jj]++;
                Trace.WriteLine(string.Format("ii={0}, jj={1}, kk={2} ===> not ok.", ii, jj, kk));
                Trace.WriteLine(
                    string.Format("Registration window=[{0}, {1}, {2}, {3}]\n", Roi.X, Roi.Y, Roi.Width, Roi.Height) +
                    string.Format("Serach window width={0}\nSerach window height={1}\nregOffsetX ={2}\nregOffsetY={3}\n", searchMethodSize.Width, searchMethodSize.Height, resFinal.OffsetX, resFinal.OffsetY) +
                    "quality=" + resFinal.Quality.ToString("0.000") + "\n" +
                    "==> Subpixel(" + subPixelEnable + ") ---\n" +
                    string.Format("Serach window width={0}\nSerach window height={1}\noffUpX ={2}\noffUpY={3}\n", subPixelSearch.Width, subPixelSearch.Height, offUpX, offUpY) +
                    "==> Total Registration offsets ---\n" +
                    string.Format("OffsetX ={0}\nOffsetY ={1}\n", regOffset2.X + offUpX, regOffset2.Y + offUpY)
                    + string.Format("Time={0} ms\n-------------------\n", measuredTotalTime.TotalMilliseconds / timeMeasurementLoop)
                );
              }
              else
              {
                Trace.WriteLine(string.Format("ii={0}, jj={1}, kk={2} ===> ok.", ii, jj, kk));
              }

            }
          }
        }

      }

      Trace.WriteLine(analyzeFeedback);

      // Prints the failure counts as one row per group, with one column per rectangle.
      for(int ii = 0; ii < atr.GetLength(0); ii++)
      {
        for(int jj = 0; jj < atr.GetLength(1); jj++)
        {
          Trace.Write(string.Format("{0} ", testResult[ii, jj]));
        }
        Trace.WriteLine("");
      }

    }

    /// <summary>
    /// Performs the same coarse-then-subpixel steps as the test loop, returning the integer offset
    /// and the subpixel offset through ref parameters. Both are zeroed first, so a step the mode
    /// skips reports zero.
    /// </summary>
    void ProcessRegistration(Brilato.Core.ImageProcessing.Image referenceImage, Brilato.Core.ImageProcessing.Image liveImage, int liveImageTopLine, ulong liveImageRowMask,
        Brilato.Core.ImageProcessing.Image referenceUpsampled, Brilato.Core.ImageProcessing.Image liveUpsampled, Rectangle roi, string searchMethod, Size searchSize, string upsampleSearchMethod, Size upsampleSearchSize, Size upsampleScale,
        ref Point registrationOffset, ref PointF upsampleOffset)
    {
      MatchingResult resFinal = new MatchingResult();
      Point regOffset = new Point(0, 0);
      registrationOffset.X = registrationOffset.Y = 0;
      upsampleOffset.X = upsampleOffset.Y = 0;

      // Here upsampleSearchMethod takes the same mode strings that the handlers read from the
      // subpixel combo box.
      if(upsampleSearchMethod == "Disable" || upsampleSearchMethod == "Enable 2 Steps")
      {
        if(searchMethod == "FastNcc64x64")
        {
          resFinal = ProcessFastNcc64x64(searchSize);
        }
        else
        {
          resFinal = Process_SAD_SSD(referenceImage, liveImage,
              new Size(searchSize.Width, searchSize.Height));
        }

        registrationOffset.X = resFinal.OffsetX;
        registrationOffset.Y = resFinal.OffsetY;
      }

      if(upsampleSearchMethod == "Enable 1 Step" || upsampleSearchMethod == "Enable 2 Steps")
      {
        Rectangle Roi2 = new Rectangle(0, 0, 0, 0);
        // The shifted window is built from the form's Roi plus the coarse offset.
        Roi2 = Roi;
        Roi2.X += registrationOffset.X;
        Roi2.Y += registrationOffset.Y;

        if(searchMethod == "SSD")
        {
          nqRegistration = new SumOfSquaredDifferencesCpu();
        }
        else if(searchMethod == "SSD_AVX2")
        {
          nqRegistration = new SumOfSquaredDifferencesAvx2();
        }
        else if(searchMethod == "SAD")
        {
          nqRegistration = new SumOfAbsoluteDifferencesCpu();
        }
        else if(searchMethod == "SAD_AVX2")
        {
          nqRegistration = new SumOfAbsoluteDifferencesAvx2();
        }
        else
        {
          System.Windows.Forms.MessageBox.Show(
          "NOT IMPLEMENTED",
          "Registration results (FastNcc64x64)",
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk);
        }

        // The reference is upsampled over the form's Roi, and a fresh live buffer is sized for
        // that ROI plus the margin on both sides, times the scale.
        referenceUpsampleImage = referenceImage.Upsample(Roi, upsampleScale);//print image 0 in Ds test
        int upSampledWidth = (Roi.Width + 2 * upsampleSearchSize.Width) * upsampleScale.Width;
        int upSampledHeight = (Roi.Height + 2 * upsampleSearchSize.Height) * upsampleScale.Height;
        liveUpsampleImage = new Brilato.Core.ImageProcessing.Image(upSampledWidth, upSampledHeight, true, "liveUpsample");

        if(searchMethod == "FastNcc64x64")
        {
          System.Windows.Forms.MessageBox.Show(
    "NOT IMPLEMENTED",
    "Registration results (FastNcc64x64)",
    MessageBoxButtons.OK,
    MessageBoxIcon.Asterisk);
        }
        else
        {
          regOffset = ExecuteRegistrationSubpixel(liveImage, referenceUpsampleImage, liveUpsampleImage,
            Roi2, upsampleSearchSize, upsampleScale);
        }

        // Dividing by the scale converts upsampled pixels to source pixels. The result is then
        // narrowed to float for the PointF.
        upsampleOffset.X = (float)((double)(regOffset.X) / upsampleScale.Width);
        upsampleOffset.Y = (float)((double)(regOffset.Y) / upsampleScale.Height);

      }

    }
    #endregion

    private void MatchingToolStripMenuItem7_Click(object sender, EventArgs e)
    {
      // The current image serves as the template and the image before it as the live image.
      // Results are shown in a dialog rather than added as an image.
      MatchingResult resFinal = new MatchingResult();
      Point regOffset = new Point(0, 0);
      Point regOffset2 = new Point(0, 0);//regOffset + regOffset2
      double offUpX = 0, offUpY = 0; // offset after upsample
      string registrationMethod = SearchMethodtoolStripComboBox3.Text;
      // Both listed menu texts enable the down-sampling path. Only
      // "ConvertRGB2Gray_and_DownSampling" also asks InitDownSampling to actually reduce the
      // image.
      bool enableDownSample = (matchingEnableDownSamplingToolStripMenuItem.Text == "ConvertRGB2Gray_and_DownSampling" || matchingEnableDownSamplingToolStripMenuItem.Text == "ConvertRGB2Gray_and_no_DownSampling") ? true : false;
      bool doActualDownSampling = (matchingEnableDownSamplingToolStripMenuItem.Text == "ConvertRGB2Gray_and_DownSampling") ? true : false;
      Size searchMethodSize = new Size(
          Int32.Parse(matchingSADSearchWidthTtoolStripTextBox.Text), Int32.Parse(matchingSADSearchHeightToolStripTextBox.Text));
      string subPixelEnable = SubPixelDisabletoolStripComboBox4.Text;
      Size subPixelUpSample = new Size(
          Int32.Parse(SubPixelXtoolStripTextBox5.Text), Int32.Parse(SubPixelYtoolStripTextBox6.Text));
      Size subPixelSearch = new Size(
          Int32.Parse(SubPixelRegSearchWidthtoolStripTextBox7.Text), Int32.Parse(SubPixelRegSearchHeighttoolStripTextBox8.Text));

      nqFastNcc64x64 nqFastNccSearch = new nqFastNcc64x64();

      Native.ExclusiveNativeBuffer beforeCurrentImageBuffer = null;
      // For FastNcc, the live buffer is converted and the template set up once, before the
      // stopwatch starts, so the timing covers only the per-run registration.
      if(registrationMethod == "FastNcc64x64")
      {
        beforeCurrentImageBuffer = ImageBeforeCurrent.ToBuffer();
        nqFastNccSearch.SetupTemplateImage(
            (TubeContracts.Inspection.Buffers.IExclusiveNativeBuffer)CurrentImage.ToBuffer(), Roi.X, Roi.Y, Roi.Width, Roi.Height, false);
      }
      else
      {
        // An unmatched method name leaves nqRegistration as it was.
        if(registrationMethod == "SSD")
        {
          nqRegistration = new SumOfSquaredDifferencesCpu();
        }
        else if(registrationMethod == "SSD_AVX2")
        {
          nqRegistration = new SumOfSquaredDifferencesAvx2();
        }
        else if(registrationMethod == "SAD")
        {
          nqRegistration = new SumOfAbsoluteDifferencesCpu();
        }
        else if(registrationMethod == "SAD_AVX2")
        {
          nqRegistration = new SumOfAbsoluteDifferencesAvx2();
        }

        if(enableDownSample)
        {
          // The template is locked only long enough to hand its pointer, stride and size to
          // InitDownSampling. This also happens before timing starts.
          var templateImageLockData = CurrentImage.Lock();
          nqRegistration.InitDownSampling(templateImageLockData.Scan0, templateImageLockData.Stride, new Size(templateImageLockData.Width, templateImageLockData.Height),
              Roi, searchMethodSize, CurrentImage.IsGray, doActualDownSampling);
          CurrentImage.Unlock(templateImageLockData);
        }
      }

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      for(int ii = 0; ii < timeMeasurementLoop; ii++)
      {
        regOffset2.X = regOffset2.Y = 0;
        if(subPixelEnable == "Disable" || subPixelEnable == "Enable 2 Steps")
        {
          // new method; dev
          if(registrationMethod == "FastNcc64x64")
          {
            // The live image is set up at the ROI's top-left corner on every pass, before each
            // FastNcc registration.
            nqFastNccSearch.SetupLiveImage(beforeCurrentImageBuffer, Roi.X, Roi.Y);
            int FastNccOffsetX, FastNccOffsetY;
            nqFastNccSearch.Registration(false, false, 0, out FastNccOffsetX, out FastNccOffsetY);

            resFinal.OffsetX = FastNccOffsetX;
            resFinal.OffsetY = FastNccOffsetY;
          }
          else if(enableDownSample)
          {
            resFinal = Process_SAD_SSD_WithDownSample(CurrentImage, ImageBeforeCurrent,
                new Size(searchMethodSize.Width, searchMethodSize.Height), Roi);
          }
          else
          {
            resFinal = Process_SAD_SSD(CurrentImage, ImageBeforeCurrent,
                new Size(searchMethodSize.Width, searchMethodSize.Height));
          }
          regOffset2.X = resFinal.OffsetX;
          regOffset2.Y = resFinal.OffsetY;
        }

        if(subPixelEnable == "Enable 1 Step" || subPixelEnable == "Enable 2 Steps")
        {
          // new method; dev
          if(registrationMethod == "FastNcc64x64")
          {
            // FastNcc has no subpixel path. The handler leaves here without showing the results
            // dialog.
            System.Windows.Forms.MessageBox.Show(
            "NOT IMPLEMENTED",
            "Registration results (FastNcc64x64)",
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
            return;
          }

          Rectangle Roi2 = new Rectangle(0, 0, 0, 0);
          Roi2 = Roi;
          Roi2.X += regOffset2.X;
          Roi2.Y += regOffset2.Y;

          // The reference buffer is rebuilt on each timed pass, so its cost is included in the
          // measured time.
          referenceUpsampleImage = CurrentImage.Upsample(Roi, subPixelUpSample);//print image 0 in Ds test
          int upSampledWidth = (Roi.Width + 2 * subPixelSearch.Width) * subPixelUpSample.Width;
          int upSampledHeight = (Roi.Height + 2 * subPixelSearch.Height) * subPixelUpSample.Height;
          liveUpsampleImage = new Brilato.Core.ImageProcessing.Image(upSampledWidth, upSampledHeight, true, "liveUpsample");

          // total new method subpixel registration
          regOffset = ExecuteRegistrationSubpixel(ImageBeforeCurrent, referenceUpsampleImage, liveUpsampleImage,
            Roi2, subPixelSearch, subPixelUpSample);

          offUpX = (double)(regOffset.X) / subPixelUpSample.Width;
          offUpY = (double)(regOffset.Y) / subPixelUpSample.Height;
        }
      }

      stopwatch.Stop();
      var measuredTotalTime = stopwatch.Elapsed;

      // SAD and SSD results include quality and the subpixel step. The total offset is the coarse
      // integer offset plus the subpixel fraction. The FastNcc dialog shows only the window size
      // it reports and the coarse offset.
      if(SearchMethodtoolStripComboBox3.Text == "SSD" || SearchMethodtoolStripComboBox3.Text == "SSD_AVX2"
          || SearchMethodtoolStripComboBox3.Text == "SAD" || SearchMethodtoolStripComboBox3.Text == "SAD_AVX2")
      {
        System.Windows.Forms.MessageBox.Show(
          string.Format("Registration window width={0}\nRegistration window height={1}\n", Roi.Width, Roi.Height) +
          string.Format("Serach window width={0}\nSerach window height={1}\nregOffsetX ={2}\nregOffsetY={3}\n", searchMethodSize.Width, searchMethodSize.Height, resFinal.OffsetX, resFinal.OffsetY) +
          "quality=" + resFinal.Quality.ToString("0.000") + "\n" +
          "==> Subpixel(" + subPixelEnable + ") ---\n" +
          string.Format("Serach window width={0}\nSerach window height={1}\noffUpX ={2}\noffUpY={3}\n", subPixelSearch.Width, subPixelSearch.Height, offUpX, offUpY) +
          "==> Total Registration offsets ---\n" +
          string.Format("OffsetX ={0}\nOffsetY ={1}\n", regOffset2.X + offUpX, regOffset2.Y + offUpY)
          + string.Format("Time={0} ms", measuredTotalTime.TotalMilliseconds / timeMeasurementLoop),
          "Registration results " + registrationMethod,
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk);
      }
      else // FastNcc
      {
        System.Windows.Forms.MessageBox.Show(
          string.Format("Registration window width={0}\nRegistration window height={1}\n", nqFastNccSearch.mXWindow, nqFastNccSearch.mYWindow) +
          string.Format("Serach window width={0}\nSerach window height={1}\nregOffsetX ={2}\nregOffsetY={3}\n", searchMethodSize.Width, searchMethodSize.Height, resFinal.OffsetX, resFinal.OffsetY)
          + string.Format("Time={0} ms", measuredTotalTime.TotalMilliseconds / timeMeasurementLoop),
          "Registration results " + registrationMethod,
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk);
      }
    }

    /// <summary>
    /// Refines a match at subpixel precision. It cuts a search area around roi from the live image,
    /// extended by the search margin and clamped to the image. It then upsamples that area into
    /// liveUpsampled and runs nqRegistration on it, using the whole upsampled reference as the
    /// template. The returned point is in upsampled pixels; callers divide it by the scale.
    /// </summary>
    Point ExecuteRegistrationSubpixel(Brilato.Core.ImageProcessing.Image liveImage, Brilato.Core.ImageProcessing.Image referenceUpsampled, Brilato.Core.ImageProcessing.Image liveUpsampled,
      Rectangle roi, Size upSampleSearchSize, Size upsampleScale)
    {

      Point regOffset = new Point(0, 0);

      Rectangle upsampleRoi;
      int upsampleRoiLeft;
      // regOffset records where the ROI starts inside the upsampled search area. With search 2 and
      // scale 8, a ROI at X=116 gives left 114 and start 16. A ROI at X=1 is clamped to left 0 and
      // gives start 8.
      if(roi.X - upSampleSearchSize.Width >= 0)
      {
        upsampleRoiLeft = roi.X - upSampleSearchSize.Width;
        regOffset.X = upSampleSearchSize.Width * upsampleScale.Width;
      }
      else
      {
        upsampleRoiLeft = 0;
        regOffset.X = roi.X * upsampleScale.Width;
      }

      int upsampleRoiTop;
      if(roi.Y - upSampleSearchSize.Height >= 0)
      {
        upsampleRoiTop = roi.Y - upSampleSearchSize.Height;
        regOffset.Y = upSampleSearchSize.Height * upsampleScale.Height;
      }
      else
      {
        upsampleRoiTop = 0;
        regOffset.Y = roi.Y * upsampleScale.Height;
      }

      // The right and bottom edges are clamped to the last pixel of the image. Example: X=116,
      // width 30, search 2 gives right 147. The width is then 147-114+1 = 34, which matches the
      // 30+2*2 used when sizing the live buffer.
      int roiRight = Math.Min(liveImage.Width - 1, roi.X + roi.Width + upSampleSearchSize.Width - 1);
      int roiBottom = Math.Min(liveImage.Height - 1, roi.Y + roi.Height + upSampleSearchSize.Height - 1);

      // final upsample roi
      int upsampleWidth = roiRight - upsampleRoiLeft + 1;
      int upsampleHeight = roiBottom - upsampleRoiTop + 1;

      upsampleRoi = new Rectangle(upsampleRoiLeft, upsampleRoiTop, upsampleWidth, upsampleHeight);

      ProcessUpsampling(liveImage, upsampleRoi, upsampleScale, liveUpsampled);

      Brilato.Core.ImageProcessing.Image registrationTemplate = referenceUpsampled;
      Brilato.Core.ImageProcessing.Image registrationSearch = liveUpsampled;
      Rectangle registrationTemplateRoi = new Rectangle(0, 0, registrationTemplate.Width, registrationTemplate.Height);
      Point registrationSearchStartPointOffset = regOffset;
      // The search extent in each direction equals the margin times the scale: 2*8 = 16 upsampled
      // pixels.
      Size registrationSearchStep = new Size(upSampleSearchSize.Width * upsampleScale.Width, upSampleSearchSize.Height * upsampleScale.Height);

      long processedLines = 0;
      long processedLineMask = -1;

      Point resultOffsetPoint;
      double regQuality;

      // Both upsampled images stay locked while ProcessGray8 reads their raw pointers, and are
      // unlocked only after it returns.
      BitmapData templatePdf = registrationTemplate.Lock();
      BitmapData livePdf = registrationSearch.Lock();
      // The template ROI covers the entire upsampled reference. processedLines is passed as 0 and
      // processedLineMask as -1, with all bits set.
      nqRegistration.ProcessGray8(templatePdf.Scan0, templatePdf.Stride, new Size(templatePdf.Width, templatePdf.Height), registrationTemplateRoi,
          livePdf.Scan0, livePdf.Stride, new Size(livePdf.Width, livePdf.Height), registrationSearchStartPointOffset, registrationSearchStep, processedLines,
          processedLineMask, out resultOffsetPoint, out regQuality);
      referenceUpsampled.Unlock(templatePdf);
      liveUpsampled.Unlock(livePdf);

      return resultOffsetPoint;
    }

  }
}
