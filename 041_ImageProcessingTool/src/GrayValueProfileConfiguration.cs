/*
 * Adapts the 1D gray-value form to the profile and edge-detection settings interfaces. The minimum
 * gradient and the mode, channel, filter and method choices are read from the form's controls on
 * every get. The limits are constants, and every setter discards its value, so nothing set through
 * the interfaces changes this object.
 */
using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace ImageProcessingTool
{
    public class GrayValueProfileConfiguration : IGrayValueProfileSettings, IEdgeDetectionSettings
    {
        private Form1DGrayValueDistribution form;

        public GrayValueProfileConfiguration(Form1DGrayValueDistribution form)
        {
            this.form = form;
        }

        public int MaximumNumberOfZonesAllowed { get { return 100; } set { } }
        public int MinimumNumberOfPixelsPerProcessingLine { get { return 5; } }
        public int MaximumNumberOfPixelsPerProcessingLine { get { return 100000; } set { } }
        public int MaximumNumberOfProcessingLinesPerMeasurement { get { return 100000; } set { } }
        public int MinimumGradientPerEdgePixel { get { return form.MinGradient; } set { } }
        /// <summary>
        /// These casts rely on each combo box listing its items in the same order as the enum's
        /// values. With no selection, SelectedIndex is -1, which becomes an undefined enum value.
        /// </summary>
        public GrayValueProfileEvaluationMode EvaluationMode { get { return (GrayValueProfileEvaluationMode)form.comboBoxMode.SelectedIndex; } }
        public GrayValueProfileChannelIndex ColorChannel { get { return (GrayValueProfileChannelIndex)form.comboBoxChannels.SelectedIndex; } set { } }
        public GrayValueProfileFilterType FilterType { get { return (GrayValueProfileFilterType)form.comboBoxFilter.SelectedIndex; } set { } }
        public GrayValueProfilePreciseEdgeDetectionMethod EdgeDetectionMethod { get { return (GrayValueProfilePreciseEdgeDetectionMethod)form.comboBoxMethod.SelectedIndex; } }
    }
}
