/*
 * Shows a histogram of an image region and lets the user drag lower and upper thresholds for one
 * channel at a time. The constructor builds a Histogram from the bitmap and ROI and seeds each
 * channel's thresholds from its first and last non-empty bins. The HistogramViewer callbacks write
 * into the shared thresholds object and report the whole set to the caller. Nothing is drawn until
 * the form's Shown event sets initialized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ImageUI;
using Brilato.Core.ImageProcessing;
using System.Windows.Forms.Integration;
using ImageUI.WpfControls;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    /// <summary>
    /// Form to display a histogram of gray values
    /// </summary>
    public partial class FormHistogram : Form
    {
        Histogram histogram;
        /// <summary>
        /// Stays false until Shown, so the redraw and threshold callbacks do nothing while the form
        /// is being built.
        /// </summary>
        bool initialized;
        ColorThresholds thresholds = new ColorThresholds();
        private Image image;
        private Action<ColorThresholds> histogramThresholdChangedHandler;
        private Action<ColorThresholds> thresholdsToImageHandler;

        public FormHistogram(Image image, Rectangle roi, Action<ColorThresholds> histogramThresholdChangedHandler, Action<ColorThresholds> thresholdsToImageHandler,
            List<string> channelNames = null)
        {
            InitializeComponent();
            this.histogramThresholdChangedHandler = histogramThresholdChangedHandler;
            this.thresholdsToImageHandler = thresholdsToImageHandler;

            // These callbacks only take effect after Shown, because both handlers check
            // initialized first.
            this.histogramViewer1.LowerThresholdChangedHandler = OnHistoMinimumChanged;
            this.histogramViewer1.UpperThresholdChangedHandler = OnHistoMaximumChanged;

            if (channelNames != null)
            {
                foreach (var name in channelNames)
                {
                    comboBoxChannels.Items.Add(name);
                }
                // Selecting an index here raises SelectedIndexChanged while histogram is still
                // null. The initialized guard in UpdateHistogramWpf keeps that null from being
                // used.
                comboBoxChannels.SelectedIndex = 0;
                panelChannel.Visible = true;
            }
           
            this.image = image;
            histogram = new Histogram(image.Bitmap, roi);
            this.ThresholdsFromHistogram();
            this.UpdateHistogramWpf();
            // The caller gets the seeded thresholds at once, before any drag in the viewer.
            histogramThresholdChangedHandler?.Invoke(thresholds);
        }

        void ThresholdsFromHistogram()
        {
            // For example, bins [0,0,5,7,0] give Minimum 2 and Maximum 3. A channel with all-zero
            // bins keeps the thresholds it already had.
            for(int i=0,end=histogram.Elements.Count; i<end; ++i)
            {
                var data = histogram.Elements[i];
                var th = this.ThresholdFromIndex(i);
                for (var j = 0; j < data.Count; ++j)
                {
                    if(data[j] > 0)
                    {
                        th.Minimum = (byte)j;
                        break;
                    }
                }
                for (var j = data.Count - 1; j >= 0; --j)
                {
                    if (data[j] > 0)
                    {
                        th.Maximum = (byte)j;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Index of color selected -> 0:R, 1:G, 2:B
        /// </summary>
        public int SelectedColorIndex
        {
            get
            {
                // Returns -1 when no channel names were given, because the combo box is then
                // empty.
                return this.comboBoxChannels.SelectedIndex;
            }
        }

        int ChannelIndex { get {
                // Reads the panel's visibility, which the constructor sets only when channel names
                // are supplied. Otherwise the Red slot is used.
                if (this.IsGrayImage)
                    return this.comboBoxChannels.SelectedIndex;
                else
                    return 0;
            }
        }

        bool IsGrayImage { get { return panelChannel.Visible; } }

        /// <summary>
        /// Recomputes the histogram but keeps the current thresholds, so the viewer redraws with
        /// the previous limits.
        /// </summary>
        public void UpdateHistogram(Image image, Rectangle roi)
        {
            this.image = image;
            this.histogram = new Histogram(image.Bitmap, roi);
            this.UpdateHistogramWpf();
        }

        public void UpdateHistogramWpf()
        {
            if (!this.initialized) return;

            var th = this.ThresholdFromIndex(ChannelIndex);
            var histogramData = this.histogram.ToRelative(ChannelIndex);
            // When ToRelative returns null for the channel, the viewer keeps its previous content.
            if (histogramData == null) return;

            this.histogramViewer1.Change(histogramData, th.Minimum, th.Maximum);

        }

        private ColorThreshold ThresholdFromIndex(int index)
        {
            // Index 0 maps to Red and 1 to Green; any other index, including 2, maps to Blue.
            // Assigning a member of the result only compiles for a reference type, so writes reach
            // the stored thresholds.
            if (index == 0)
                return this.thresholds.Red;
            else if (index == 1)
                return this.thresholds.Green;
            else
                return this.thresholds.Blue;
        }

        private void OnHistoMinimumChanged(byte minimum)
        {
            if (!this.initialized)
                return;

            this.ThresholdFromIndex(ChannelIndex).Minimum = minimum;
            labelMinVal.Text = minimum.ToString();
            // The caller always receives all three channels, not only the one that changed.
            this.histogramThresholdChangedHandler?.Invoke(this.thresholds);
        }

        private void OnHistoMaximumChanged(byte maximum)
        {
            if (!this.initialized)
                return;

            this.ThresholdFromIndex(ChannelIndex).Maximum = maximum;
            this.labelMaxVal.Text = maximum.ToString();
            this.histogramThresholdChangedHandler?.Invoke(this.thresholds);
        }


        private void comboBoxChannels_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.Refresh();
            this.UpdateHistogramWpf();
        }

        private void FormHistogram_Shown(object sender, EventArgs e)
        {
            this.initialized = true;
            this.UpdateHistogramWpf();
        }

        private void buttonToImage_Click(object sender, EventArgs e)
        {
            // Without channel names only the Red slot is filled; Green and Blue then stay at the
            // values a new ColorThresholds holds.
            ColorThresholds th = new ColorThresholds();
            // These slots share the same ColorThreshold objects as the form's own thresholds.
            th.Red = this.ThresholdFromIndex(0);
            if (this.IsGrayImage)
            {
                th.Green = this.ThresholdFromIndex(1);
                th.Blue = this.ThresholdFromIndex(2);
            }
            this.thresholdsToImageHandler?.Invoke(th);
        }
    }
}
