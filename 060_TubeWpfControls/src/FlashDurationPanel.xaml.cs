namespace TubeWpfControls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using TubeContracts.Inspection.Features.Strobing;

    using TubeResources;

    /// <summary>
    /// Interaction logic for FlashDurationPanel.xaml
    /// </summary>
    public partial class FlashDurationPanel : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlashDurationPanel"/> class.
        /// </summary>
        public FlashDurationPanel()
        {
            // Builds the visual tree declared in FlashDurationPanel.xaml; the panel adds no
            // code-behind state or behaviour of its own.
            this.InitializeComponent();
        }
    }
}
