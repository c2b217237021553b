/*
 * A window bound to itself that lists measurement metadata; ShowResults refills Results and shows
 * it, and the close button only hides it so the same instance can be shown again.
 */
namespace TubeWpfControls
{
    using System.Collections.ObjectModel;
    using System.Windows;

    using TubeContracts.Inspection.Features.Measurement;

    /// <summary>
    /// Interaction logic for MeasurementMetaDataWindow.xaml
    /// </summary>
    public partial class MeasurementMetaDataWindow : CleanWindow
    {
        public ObservableCollection<IMetaData> Results { get; set; } = new ObservableCollection<IMetaData>();
        public MeasurementMetaDataWindow()
        {
            this.DataContext = this;
            this.InitializeComponent();
            // Keeps the window above other windows.
            Topmost = true;
        }

        public void ShowResults(IMetaData[] data)
        {
            this.Results.Clear();
            foreach (var item in data)
            {
                // Items with Repeat of zero or less are left out.
                if (item.Repeat > 0)
                {
                    this.Results.Add(item);
                }
            }

            this.Show();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
