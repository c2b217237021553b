/*
 * Computes a one-dimensional gray value profile across the main window's selected area and finds
 * the edges in it. UpdateProfile chains three static steps: Columns reads the locked bitmap,
 * Filter smooths the values and FindEdges finds the edge positions. The profile and the edges are
 * kept in Profile and Edges, which the paint handler draws. Every selector and the gradient box
 * calls UpdateProfile again, and the window does a first update when it is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using TubeContracts.Enums;

namespace ImageProcessingTool
{
    /// <summary>
    /// Gray value profile across the selected area of the main window's current image: one value
    /// per column, taken from the rows the evaluation mode names, of the chosen channel, optionally
    /// filtered. Edges are the places where the profile changes by at least the minimum gradient;
    /// their exact position comes from the gradient centroid or the inflection point.
    /// </summary>
    public class Form1DGrayValueDistribution : Form
    {
        private readonly FormMain owner;
        /// <summary>
        /// UpdateProfile reads the evaluation mode, channel, filter, minimum gradient and edge
        /// method through this object.
        /// </summary>
        private readonly GrayValueProfileConfiguration configuration;
        internal ComboBox comboBoxMode;
        internal ComboBox comboBoxChannels;
        internal ComboBox comboBoxFilter;
        internal ComboBox comboBoxMethod;
        private NumericUpDown numericUpDownGradient;
        private PictureBox pictureBoxProfile;
        private Label labelEdges;

        public Form1DGrayValueDistribution(FormMain owner)
        {
            this.owner = owner;
            configuration = new GrayValueProfileConfiguration(this);
            InitializeComponent();
        }

        /// <summary>
        /// The box allows 0 to 255 and starts at 20; the cast drops any fraction.
        /// </summary>
        public int MinGradient => (int)numericUpDownGradient.Value;

        /// <summary>
        /// The profile of the last update.
        /// </summary>
        public double[] Profile { get; private set; } = new double[0];

        /// <summary>
        /// The edge positions of the last update, in image columns.
        /// </summary>
        public List<double> Edges { get; } = new List<double>();

        /// <summary>
        /// Reads the profile again from the main window.
        /// </summary>
        public void UpdateProfile()
        {
            var image = owner.CurrentImage;
            // Without an image, the previous profile and edges stay in place.
            if (image == null)
                return;
            var roi = owner.Roi;
            // Roi returns a copy, so clipping it to the image leaves the main window untouched.
            // When the area lies completely outside the image, it becomes empty and the profile
            // has no values.
            roi.Intersect(image.Domain);
            Profile = Filter(Columns(image.Bitmap, roi, configuration.EvaluationMode, configuration.ColorChannel), configuration.FilterType);
            Edges.Clear();
            // FindEdges returns positions relative to the area. Adding roi.Left turns them into
            // image columns, for example 4.5 with Left 100 becomes 104.5.
            Edges.AddRange(FindEdges(Profile, configuration.MinimumGradientPerEdgePixel, configuration.EdgeDetectionMethod).Select(e => e + roi.Left));
            labelEdges.Text = "Edges: " + string.Join("; ", Edges.Select(e => e.ToString("0.00")));
            pictureBoxProfile.Invalidate();
        }

        internal static unsafe double[] Columns(Bitmap bitmap, Rectangle roi, GrayValueProfileEvaluationMode mode, GrayValueProfileChannelIndex channel)
        {
            var gray = bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            var centre = roi.Top + roi.Height / 2;
            // The third branch takes the centre row and its two neighbours, limited to the area.
            // With Top 10 and Height 2 the centre is 11, so rows 10 and 11 are used and row 12 is
            // dropped.
            var rows = mode == GrayValueProfileEvaluationMode.CenterOnly ? new[] { centre }
                : mode == GrayValueProfileEvaluationMode.AverageOfAll ? Enumerable.Range(roi.Top, roi.Height).ToArray()
                : new[] { centre - 1, centre, centre + 1 }.Where(r => r >= roi.Top && r < roi.Bottom).ToArray();
            var profile = new double[roi.Width];
            // When the width is positive but the height is zero, the result is a profile of zeros
            // and the bitmap is never locked.
            if (roi.Width <= 0 || roi.Height <= 0)
                return profile;
            // The whole bitmap is locked in its own format, so the row offsets must use
            // data.Stride and not the width.
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                for (var x = 0; x < roi.Width; x++)
                {
                    var values = rows.Select(y =>
                    {
                        // For 8 bpp indexed images the stored byte is used directly as the value;
                        // every other format is read as 4 bytes per pixel.
                        var p = (byte*)data.Scan0 + (long)y * data.Stride + (roi.Left + x) * (gray ? 1 : 4);
                        if (gray)
                            return (double)p[0];
                        switch (channel)
                        {
                            // GDI+ stores 32 bit pixels in blue, green, red order, so red is byte
                            // 2. With no single channel chosen, the three bytes are averaged.
                            case GrayValueProfileChannelIndex.Red: return p[2];
                            case GrayValueProfileChannelIndex.Green: return p[1];
                            case GrayValueProfileChannelIndex.Blue: return p[0];
                            default: return (p[0] + p[1] + p[2]) / 3.0;
                        }
                    }).OrderBy(v => v).ToList();
                    // The values are sorted so that Count / 2 picks the median. For values 10, 50
                    // and 200 the median mode gives 50, while the others give their average of
                    // about 86.7. With two rows, the higher value is taken.
                    profile[x] = mode == GrayValueProfileEvaluationMode.CenterWithMedianOfNeighbors ? values[values.Count / 2] : values.Average();
                }
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable when reading a pixel throws.
                bitmap.UnlockBits(data);
            }
            return profile;
        }

        /// <summary>
        /// A three-tap smoothing filter, 1-2-1 for Gauss and 1-1-1 otherwise. At the ends only the
        /// taps that exist are counted, so [0, 10, 20] with Gauss gives (2·0 + 10) / 3 ≈ 3.33 at
        /// index 0. None returns the same array instance.
        /// </summary>
        internal static double[] Filter(double[] profile, GrayValueProfileFilterType filter)
        {
            if (filter == GrayValueProfileFilterType.None)
                return profile;
            var weights = filter == GrayValueProfileFilterType.Gauss ? new[] { 1.0, 2.0, 1.0 } : new[] { 1.0, 1.0, 1.0 };
            return profile.Select((v, i) =>
            {
                double sum = 0, weight = 0;
                for (var k = -1; k <= 1; k++)
                    if (i + k >= 0 && i + k < profile.Length)
                    {
                        sum += weights[k + 1] * profile[i + k];
                        weight += weights[k + 1];
                    }
                return sum / weight;
            }).ToArray();
        }

        /// <summary>
        /// Edges between columns: runs of steps of at least <paramref name="minimumGradient"/>
        /// in one direction. Centroid: the step weighted mean of the run; inflection point: the
        /// vertex of the parabola through the largest step and its neighbours. Positions are
        /// column numbers of the profile (a step between i and i + 1 lies at i + 0.5).
        /// </summary>
        internal static List<double> FindEdges(double[] profile, int minimumGradient, GrayValueProfilePreciseEdgeDetectionMethod method)
        {
            var edges = new List<double>();
            // A profile of n values gives n − 1 steps; empty or single-value profiles give none
            // and therefore no edges.
            var steps = Enumerable.Range(0, Math.Max(0, profile.Length - 1)).Select(i => profile[i + 1] - profile[i]).ToArray();
            for (var i = 0; i < steps.Length;)
            {
                // The explicit zero check keeps flat stretches out even when the minimum gradient
                // is 0.
                if (steps[i] == 0 || Math.Abs(steps[i]) < minimumGradient)
                {
                    i++;
                    continue;
                }
                var sign = Math.Sign(steps[i]);
                var end = i;
                // A run grows while the steps keep their sign and stay at or above the threshold.
                // For example, profile [0,0,30,70,80,80] with a minimum of 20 has steps
                // [0,30,40,10,0], so the run covers steps 1 and 2.
                while (end + 1 < steps.Length && Math.Sign(steps[end + 1]) == sign && Math.Abs(steps[end + 1]) >= minimumGradient)
                    end++;
                if (method == GrayValueProfilePreciseEdgeDetectionMethod.Centroid)
                {
                    var weight = Enumerable.Range(i, end - i + 1).Sum(k => Math.Abs(steps[k]));
                    // For that run the centroid is (30·1.5 + 40·2.5) / 70 ≈ 2.07.
                    edges.Add(Enumerable.Range(i, end - i + 1).Sum(k => Math.Abs(steps[k]) * (k + 0.5)) / weight);
                }
                else
                {
                    // OrderByDescending is stable, so when two steps are equally large, the first
                    // one is the peak.
                    var peak = Enumerable.Range(i, end - i + 1).OrderByDescending(k => Math.Abs(steps[k])).First();
                    // The neighbours come from all steps, including those below the threshold. In
                    // the example, peak 2 gives left 30, centre 40 and right 10.
                    double left = peak > 0 ? Math.Abs(steps[peak - 1]) : 0, centre = Math.Abs(steps[peak]), right = peak < steps.Length - 1 ? Math.Abs(steps[peak + 1]) : 0;
                    var denominator = left - 2 * centre + right;
                    // Denominator 30 − 80 + 10 = −40, so the offset is 20 / (2·−40) = −0.25 and
                    // the edge lies at 2.25. A flat triple with a zero denominator keeps peak +
                    // 0.5.
                    edges.Add(peak + 0.5 + (denominator == 0 ? 0 : (left - right) / (2 * denominator)));
                }
                // Scanning resumes after the run, so each run gives exactly one edge, and a rising
                // run next to a falling run gives two.
                i = end + 1;
            }
            return edges;
        }

        /// <summary>
        /// In each combo the first item is selected before its change handler is attached, and the
        /// gradient value is set before its handler, so building the form triggers no update; the
        /// first update comes from Shown.
        /// </summary>
        private void InitializeComponent()
        {
            ComboBox Combo(Type enumType, int top)
            {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, top), Width = 200 };
                combo.Items.AddRange(Enum.GetNames(enumType));
                combo.SelectedIndex = 0;
                combo.SelectedIndexChanged += (s, e) => UpdateProfile();
                Controls.Add(new Label { Text = enumType.Name.Replace("GrayValueProfile", string.Empty), Location = new Point(8, top + 3), AutoSize = true });
                Controls.Add(combo);
                return combo;
            }

            SuspendLayout();
            Text = "Gray value profile";
            ClientSize = new Size(520, 360);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            comboBoxMode = Combo(typeof(GrayValueProfileEvaluationMode), 8);
            comboBoxChannels = Combo(typeof(GrayValueProfileChannelIndex), 36);
            comboBoxFilter = Combo(typeof(GrayValueProfileFilterType), 64);
            comboBoxMethod = Combo(typeof(GrayValueProfilePreciseEdgeDetectionMethod), 92);
            Controls.Add(new Label { Text = "Min. gradient", Location = new Point(330, 11), AutoSize = true });
            numericUpDownGradient = new NumericUpDown { Location = new Point(420, 8), Width = 80, Maximum = 255, Value = 20 };
            numericUpDownGradient.ValueChanged += (s, e) => UpdateProfile();
            Controls.Add(numericUpDownGradient);
            labelEdges = new Label { Location = new Point(8, 122), Size = new Size(500, 20) };
            Controls.Add(labelEdges);
            pictureBoxProfile = new PictureBox { Location = new Point(8, 146), Size = new Size(504, 206), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, BackColor = Color.White };
            pictureBoxProfile.Paint += PictureBoxProfile_Paint;
            Controls.Add(pictureBoxProfile);
            Shown += (s, e) => UpdateProfile();
            ResumeLayout(false);
        }

        private void PictureBoxProfile_Paint(object sender, PaintEventArgs e)
        {
            if (Profile.Length < 2)
                return;
            var size = pictureBoxProfile.ClientSize;
            // Index 0 to n − 1 is spread over the width, and value 0 to 255 runs from the bottom
            // to the top. For example, 255 lands on row 0.
            var points = Profile.Select((v, i) => new PointF(i * (size.Width - 1f) / (Profile.Length - 1), (float)(size.Height - 1 - v * (size.Height - 1) / 255))).ToArray();
            e.Graphics.DrawLines(Pens.Black, points);
            var left = owner.Roi.Left;
            foreach (var edge in Edges)
            {
                // Edges are kept in image columns, so the area's left border is subtracted again
                // to get profile indices before scaling them like the curve.
                var x = (float)((edge - left) * (size.Width - 1f) / (Profile.Length - 1));
                e.Graphics.DrawLine(Pens.Red, x, 0, x, size.Height);
            }
        }
    }
}
