/*
 * Tests drive the tool's main form through the Ui helper. Most tests run inside Ui.Run, which
 * hands them the form and a folder. They add or load images, type into the ROI and bias boxes and
 * click menu items by their field names. Then they check the current image's size and pixels, the
 * saved file names or the texts of the shown messages. The three AlgorithmsBase subclasses keep
 * their results in static fields, so the algorithm panel tests can read what the panel ran. The
 * last tests skip the form and call FailingAlgorithm.Run, BinaryGetSeparatedComponents32 on locked
 * buffers and GridRegistration on GrayPlanes directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brilato.Core.ImageProcessing;
using Brilato.Core.Inspection;
using ImageProcessingTool.Algorithms;
using ImageProcessingTool.Settings;
using Xunit;
using Image = Brilato.Core.ImageProcessing.Image;
using Native.Tests;

namespace ImageProcessingTool.Tests
{
    /// <summary>
    /// An algorithm of the algorithm panel: one step with two parameters.
    /// </summary>
    public class SumAlgorithm : AlgorithmsBase
    {
        /// <summary>
        /// Static, so the test can read the outcome after the panel has run the instance it took
        /// from the combo box.
        /// </summary>
        public static int Result;

        /// <summary>
        /// The defaults 2 and 3 are what the panel shows in its two text boxes before editing. With
        /// the second box set to 5, the run gives 2 + 5 = 7.
        /// </summary>
        public void Sum(int first = 2, int second = 3)
        {
            Result = first + second;
        }
    }

    /// <summary>
    /// Two steps whose parameters share one name.
    /// </summary>
    public class TwoStepAlgorithm : AlgorithmsBase
    {
        public static int Result;

        /// <summary>
        /// Both steps name their parameter value. With 4 for Start and 5 for Add the result is 9,
        /// while handing both steps the same value would give 8 or 10.
        /// </summary>
        public void Start(int value = 2)
        {
            Result = value;
        }

        public void Add(int value = 3)
        {
            Result += value;
        }
    }

    /// <summary>
    /// Divide's default divisor of 0 makes the step throw a DivideByZeroException, which Run must
    /// report as a failure named after the step.
    /// </summary>
    public class FailingAlgorithm : AlgorithmsBase
    {
        public void Divide(int divisor = 0)
        {
            Result = 1 / divisor;
        }

        public static int Result;
    }

    public class ImageProcessingToolTests
    {
        /// <summary>
        /// Gray square image: a pixel gets inside when both its coordinates lie in from..to
        /// inclusive, and outside otherwise. For example, Square(30, 10, 19, 0, 255) is a black 10
        /// x 10 block on white.
        /// </summary>
        private static Image Square(int size, int from, int to, byte inside, byte outside) =>
            Ui.Gray(size, size, (x, y) => x >= from && x <= to && y >= from && y <= to ? inside : outside);

        [Fact]
        public void LoadedImagesCanBeCroppedClonedAndSavedAll()
        {
            Ui.Run((form, dir) =>
            {
                // Two 8 x 6 PNGs, each with one red pixel at (2, 3), so the crop below can be
                // checked by that pixel.
                foreach (var name in new[] { "a", "b" })
                    using (var bitmap = new Bitmap(8, 6))
                    {
                        bitmap.SetPixel(2, 3, Color.Red);
                        bitmap.Save(Path.Combine(dir, name + ".png"), ImageFormat.Png);
                    }
                // The cast keeps the string array as one argument, so that a params object[]
                // parameter does not take it as the whole argument list.
                Ui.Call(form, "LoadImages", (object)new[] { Path.Combine(dir, "a.png"), Path.Combine(dir, "b.png") });
                // The last loaded file becomes the current image, and the one loaded before it is
                // kept as ImageBeforeCurrent.
                Assert.Equal("b", Ui.Current(form).Name);
                Assert.Equal("a", Ui.Get<Image>(form, "ImageBeforeCurrent").Name);

                // A 4 x 2 ROI at (2, 3) puts the red pixel at the crop's (0, 0), which the
                // assertion below checks on the clone.
                Ui.SetText(form, "toolStripTextBoxRoiWidth", "4");
                Ui.SetText(form, "toolStripTextBoxRoiHeight", "2");
                Ui.SetText(form, "toolStripTextBoxRoiX", "2");
                Ui.SetText(form, "toolStripTextBoxRoiY", "3");
                Ui.Click(form, "cropToolStripMenuItem");
                Ui.Click(form, "cloneToolStripMenuItem");

                var clone = Ui.Current(form);
                Assert.Equal(new Size(4, 2), clone.Size);
                Assert.Equal(Color.Red.ToArgb(), clone.Bitmap.GetPixel(0, 0).ToArgb());
                Ui.Call(form, "SaveAllImages", dir);
                // Each saved file is named by index and image name, and crop and clone add their
                // suffix to the source's name. The ?_*.png pattern leaves out a.png and b.png.
                Assert.Equal(new[] { "0_a.png", "1_b.png", "2_b_crop.png", "3_b_crop_clone.png" },
                    Directory.GetFiles(dir, "?_*.png").Select(Path.GetFileName).OrderBy(n => n).ToArray());
            });
        }

        [Fact]
        public void AlgorithmPanelRunsTheStepWithTheEnteredParameters()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Click(form, "algorithmsToolStripMenuItem");
                var combo = Ui.Get<ComboBox>(form, "comboBoxAlgorithms");
                combo.SelectedItem = combo.Items.OfType<SumAlgorithm>().Single();
                var panel = Ui.Get<Panel>(form, "panelMethods");
                // The panel builds one TextBox per step parameter, filled with the parameter's
                // default.
                var boxes = panel.Controls.OfType<TextBox>().ToList();
                Assert.Equal(new[] { "2", "3" }, boxes.Select(b => b.Text));

                boxes[1].Text = "5";
                Ui.Get<Button>(form, "buttonRun").PerformClick();

                Assert.Equal(7, SumAlgorithm.Result);
                // The log names the step that ran, followed by a colon.
                Assert.Contains("Sum:", Ui.Get<TextBox>(form, "textBoxLog").Text);
            });
        }

        [Fact]
        public void AlgorithmPanelPassesEachStepItsOwnValueOfASharedParameterName()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Click(form, "algorithmsToolStripMenuItem");
                var combo = Ui.Get<ComboBox>(form, "comboBoxAlgorithms");
                combo.SelectedItem = combo.Items.OfType<TwoStepAlgorithm>().Single();
                var boxes = Ui.Get<Panel>(form, "panelMethods").Controls.OfType<TextBox>().ToList();

                boxes[0].Text = "4";
                boxes[1].Text = "5";
                Ui.Get<Button>(form, "buttonRun").PerformClick();

                Assert.Equal(9, TwoStepAlgorithm.Result);
            });
        }

        [Fact]
        public void AFailingAlgorithmStepIsReportedWithItsName()
        {
            // Run is called without the form, with an empty parameter dictionary. The step then
            // runs with divisor 0 and throws, and Run returns the failure instead of throwing.
            var result = new FailingAlgorithm().Run(new Dictionary<string, object>(), 1);

            Assert.True(result.HasFailed);
            Assert.StartsWith("Divide:", result.FailureMessage);
        }

        [Fact]
        public void GrayValueProfileFindsTheEdgeBetweenDarkAndBright()
        {
            Ui.Run((form, dir) =>
            {
                // The left 20 columns are 50 and the right 20 are 200, so the step lies between
                // columns 19 and 20, giving 19.5.
                Ui.Add(form, Ui.Gray(40, 20, (x, y) => x < 20 ? (byte)50 : (byte)200));
                Ui.Click(form, "grayValueProfileToolStripMenuItem");
                var window = Ui.Get<Form1DGrayValueDistribution>(form, "grayValueProfileWindow");
                // The window is fetched through its field after the menu click, and its profile is
                // computed explicitly before Edges is read.
                window.UpdateProfile();

                Assert.Equal(new[] { 19.5 }, window.Edges);
            });
        }

        [Fact]
        public void RoiBoxesSelectTheAreaAndArrowKeysMoveIt()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Add(form, Ui.Gray(50, 40, (x, y) => 0));
                Ui.SetText(form, "toolStripTextBoxRoiWidth", "20");
                Ui.SetText(form, "toolStripTextBoxRoiHeight", "10");
                Ui.SetText(form, "toolStripTextBoxRoiX", "10");
                Ui.SetText(form, "toolStripTextBoxRoiY", "5");
                // The four boxes together set the ROI as X, Y, width and height.
                Assert.Equal(new Rectangle(10, 5, 20, 10), Ui.Get<Rectangle>(form, "Roi"));

                // Ctrl+Right moves the ROI right by 5, from X 10 to 15, and the status label shows
                // the new rectangle as X, Y, W, H.
                form.FormMain_KeyDown(form, new KeyEventArgs(Keys.Right | Keys.Control));

                Assert.Equal(new Rectangle(15, 5, 20, 10), Ui.Get<Rectangle>(form, "Roi"));
                Assert.Equal("15, 5, 20, 10", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabelRoiValue").Text);
            });
        }

        [Fact]
        public void RoiReachingOutOfTheImageIsMarkedAndKeepsTheSelection()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Add(form, Ui.Gray(50, 40, (x, y) => 0));
                Ui.SetText(form, "toolStripTextBoxRoiWidth", "10");
                Ui.SetText(form, "toolStripTextBoxRoiHeight", "10");

                // Width 10 at X 45 would end at 55, beyond the 50-pixel image. The width box turns
                // red, and the ROI keeps its last valid value (0, 0, 10, 10).
                Ui.SetText(form, "toolStripTextBoxRoiX", "45");

                Assert.Equal(Color.Red, Ui.Get<ToolStripTextBox>(form, "toolStripTextBoxRoiWidth").ForeColor);
                Assert.Equal(new Rectangle(0, 0, 10, 10), Ui.Get<Rectangle>(form, "Roi"));
            });
        }

        [Fact]
        public void EdgeExtractionMarksTheBorderOfADarkSquare()
        {
            Ui.Run((form, dir) =>
            {
                // Black square at 10..19 on white. The result is 0 on the square's border column
                // 10 and 255 both inside it and outside it.
                Ui.Add(form, Square(30, 10, 19, 0, 255));
                Ui.Click(form, "runEdgeExtractionToolStripMenuItem");

                var edges = Ui.Current(form);
                Assert.Equal(0, Ui.At(edges, 10, 15));
                Assert.Equal(255, Ui.At(edges, 15, 15));
                Assert.Equal(255, Ui.At(edges, 2, 2));
            });
        }

        [Fact]
        public void LabelExtractionGivesTheInsideOfTheBiggestObject()
        {
            Ui.Run((form, dir) =>
            {
                // Black square at 10..29. The label result is 0 at its centre and 255 at its
                // corner pixel (10, 10), so only the inside of the object is marked.
                Ui.Add(form, Square(40, 10, 29, 0, 255));
                Ui.Click(form, "runLabelExtractionToolStripMenuItem");

                var label = Ui.Current(form);
                Assert.Equal(0, Ui.At(label, 20, 20));
                Assert.Equal(255, Ui.At(label, 10, 10));
                Assert.Equal(255, Ui.At(label, 2, 2));
            });
        }

        [Fact]
        public void Rotating90TurnsAGrayImageClockwise()
        {
            Ui.Run((form, dir) =>
            {
                // Pixel value x + 10 * y. A clockwise turn maps new (x', y') to old (y', 2 - x'),
                // so new (2, 1) reads old (1, 0) = 1 and new (0, 4) reads old (4, 2) = 24.
                Ui.Add(form, Ui.Gray(5, 3, (x, y) => (byte)(x + 10 * y)));
                Ui.Click(form, "toolStripMenuRotate32bpp90");

                var rotated = Ui.Current(form);
                Assert.Equal(new Size(3, 5), rotated.Size);
                Assert.Equal(1, Ui.At(rotated, 2, 1));
                Assert.Equal(24, Ui.At(rotated, 0, 4));
            });
        }

        /// <summary>
        /// Runs only where BufferFactAttribute does not set Skip.
        /// </summary>
        [BufferFact]
        public void CopyRectangleKeepsOnlyTheSelectedAreaOfAColorImage()
        {
            Ui.Run((form, dir) =>
            {
                using (var bitmap = new Bitmap(8, 8))
                {
                    using (var g = Graphics.FromImage(bitmap))
                        g.Clear(Color.Blue);
                    // The Image gets its own copy of the bitmap, because the original is disposed
                    // when the using block ends.
                    Ui.Add(form, new Image(new Bitmap(bitmap), "blue"));
                }
                Ui.SetText(form, "toolStripTextBoxRoiWidth", "2");
                Ui.SetText(form, "toolStripTextBoxRoiHeight", "2");
                Ui.SetText(form, "toolStripTextBoxRoiX", "3");
                Ui.SetText(form, "toolStripTextBoxRoiY", "3");
                // The copy keeps the image size, and only the 2 x 2 ROI at (3, 3) keeps its
                // colour. (4, 4) lies inside it and (1, 1) outside it, where the RGB is 0. The
                // masks drop the alpha byte.
                Ui.Click(form, "copyRectangleToolStripMenuItem");

                var copy = Ui.Current(form).Bitmap;
                Assert.Equal(Color.Blue.ToArgb() & 0xFFFFFF, copy.GetPixel(4, 4).ToArgb() & 0xFFFFFF);
                Assert.Equal(0, copy.GetPixel(1, 1).ToArgb() & 0xFFFFFF);
            });
        }

        [Fact]
        public void DownsamplingToBgraKeepsTheColor()
        {
            Ui.Run((form, dir) =>
            {
                var bitmap = new Bitmap(4, 2);
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.FromArgb(255, 200, 100, 50));
                Ui.Add(form, new Image(bitmap, "color"));
                Ui.SetText(form, "toolStripTextBoxRoiWidth", "4");
                Ui.SetText(form, "toolStripTextBoxRoiHeight", "2");
                Ui.SetText(form, "toolStripTextBoxRoiX", "0");
                Ui.SetText(form, "toolStripTextBoxRoiY", "0");
                // Answering wraps the click. Later tests read the message texts it returns.
                Ui.Answering(() => Ui.Click(form, "downSampleProcessToolStripMenuItem2"));

                var result = Ui.Current(form);
                Assert.False(result.IsGray);
                // The exact ARGB of (200, 100, 50) survives, and the result is not gray.
                Assert.Equal(Color.FromArgb(255, 200, 100, 50).ToArgb(), result.Bitmap.GetPixel(1, 0).ToArgb());
            });
        }

        [Fact]
        public void SubtractingThePreviousImageAddsTheBias()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Add(form, Ui.Gray(4, 4, (x, y) => 30));
                Ui.Add(form, Ui.Gray(4, 4, (x, y) => 100));
                Ui.SetText(form, "toolStripTextBox_ArithmeticalBias", "20");
                Ui.Click(form, "toolStripMenuItem_Subtract");

                // The current image minus the previous one plus the bias: 100 - 30 + 20 = 90.
                Assert.Equal(90, Ui.At(Ui.Current(form), 1, 1));
            });
        }

        [Fact]
        public void ArithmeticalBiasIsKeptWithin0And255()
        {
            Ui.Run((form, dir) =>
            {
                // Out-of-range input is clamped to 255, and text that is not a number becomes 0.
                Ui.SetText(form, "toolStripTextBox_ArithmeticalBias", "300");
                Assert.Equal("255", Ui.Get<ToolStripTextBox>(form, "toolStripTextBox_ArithmeticalBias").Text);
                Ui.SetText(form, "toolStripTextBox_ArithmeticalBias", "x");
                Assert.Equal("0", Ui.Get<ToolStripTextBox>(form, "toolStripTextBox_ArithmeticalBias").Text);
            });
        }

        [Fact]
        public void BinaryTaskOnAColorImageIsReportedAndAddsNoImage()
        {
            Ui.Run((form, dir) =>
            {
                // Image(6, 6, false, ...) is a colour image. Invert refuses it with a message
                // about 8 bit gray and adds no image.
                Ui.Add(form, new Image(6, 6, false, "color"));
                var messages = Ui.Answering(() => Ui.Click(form, "invertToolStripMenuItem"));

                Assert.Contains(messages, m => m.Contains("8 bit gray"));
                Assert.Single(Ui.Images(form));
            });
        }

        [Fact]
        public void OtsuThresholdSeparatesDarkFromBrightPixels()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Add(form, Ui.Gray(20, 10, (x, y) => x < 10 ? (byte)40 : (byte)200));
                // 40 and 200 lie on either side of the threshold reported as Threshold=..., so the
                // left half becomes 0 and the right half 255.
                var messages = Ui.Answering(() => Ui.Click(form, "otsuThresholdUnmanagedToolStripMenuItem"));

                Assert.Contains(messages, m => m.StartsWith("Threshold="));
                Assert.Equal(0, Ui.At(Ui.Current(form), 5, 5));
                Assert.Equal(255, Ui.At(Ui.Current(form), 15, 5));
            });
        }

        [Fact]
        public void RegistrationCornerIsACornerOfTheSquare()
        {
            Ui.Run((form, dir) =>
            {
                Ui.Add(form, Square(40, 10, 29, 0, 255));
                var messages = Ui.Answering(() => Ui.Click(form, "findRegistrationCornerToolStripMenuItem"));

                var text = messages.Single(m => m.StartsWith("point="));
                // The characters from index 7 up to the first ']' hold the comma-separated x and
                // y.
                var xy = text.Substring(7, text.IndexOf(']') - 7).Split(',').Select(int.Parse).ToArray();
                // Each coordinate must lie within 1 of one of the square's border lines, 10 or 29,
                // so any of the four corners passes.
                Assert.Contains(new[] { 10, 29 }, c => Math.Abs(c - xy[0]) <= 1);
                Assert.Contains(new[] { 10, 29 }, c => Math.Abs(c - xy[1]) <= 1);
            });
        }

        [Fact]
        public unsafe void SeparatedComponentsLeaveOutTheSeedAreaAndSmallAreas()
        {
            // A closed outline 5..24 and a 3 x 3 outline 26..28 with one pixel inside.
            var contours = Ui.Gray(30, 30, (x, y) =>
                (x == 5 || x == 24) && y >= 5 && y <= 24 || (y == 5 || y == 24) && x >= 5 && x <= 24
                || x >= 26 && x <= 28 && y >= 26 && y <= 28 && !(x == 27 && y == 27) ? (byte)0 : (byte)255);
            var labels = new Image(30, 30, true, "labels");
            // Seed Point.Empty is (0, 0), outside the big outline. MinimumSize 3 drops the
            // one-pixel hole inside the small outline.
            var task = new BinaryGetSeparatedComponents32 { Inverted = true, MinimumSize = 3, Seed = Point.Empty };
            var source = contours.Lock();
            var target = labels.Lock();
            // The contour stride is passed for both buffers, since both images are 30-wide gray
            // images.
            Assert.True(task.Run(source.Scan0, target.Scan0, source.Stride, 30, 30).Succeeded);
            contours.Unlock(source);
            labels.Unlock(target);

            // 0 marks the inside of the big outline. The seed area (1, 1), the small hole (27, 27)
            // and the outline itself (5, 15) stay 255.
            Assert.Equal(0, Ui.At(labels, 15, 15));
            Assert.Equal(255, Ui.At(labels, 1, 1));
            Assert.Equal(255, Ui.At(labels, 27, 27));
            Assert.Equal(255, Ui.At(labels, 5, 15));
        }

        [Fact]
        public void GridRegistrationFindsTheShiftOfEveryCell()
        {
            // The fixed seed makes the random reference the same on every run.
            var random = new Random(7);
            var reference = new GrayPlane(64, 64);
            random.NextBytes(reference.Values);
            var live = new GrayPlane(64, 64);
            for (var y = 0; y < 64; y++)
                for (var x = 0; x < 64; x++)
                    live[x, y] = reference[Math.Max(0, Math.Min(63, x - 3)), Math.Max(0, Math.Min(63, y + 2))];
            var settings = new OverallInspectionZoneSettings
            {
                GridSize = TubeContracts.DataClasses.Size.GetSize(32),
                RegistrationBoxSize = TubeContracts.DataClasses.Size.GetSize(16),
                RegistrationSearchRadius = TubeContracts.DataClasses.Size.GetSize(5)
            };
            var grids = new GridRegistration(settings, reference, new Rectangle(0, 0, 64, 64), 1, 1, null);

            grids.FindOffsets(live, Point.Empty);

            // Registered by the shift found in every cell, the live image matches the reference.
            var diff = GrayPlane.FromImage(grids.ReferenceToLiveDiff(reference.ToImage("reference"), live.ToImage("live")));
            Assert.All(diff.Values, d => Assert.Equal(0, d));
        }
    }
}
