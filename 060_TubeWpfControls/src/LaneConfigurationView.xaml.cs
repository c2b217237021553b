/*
 * A view that exposes values for display: Title read from the DataContext view model, Unit from
 * the IUserIOConversionService looked up in the service registry, and TempThreshold, a local value
 * that raises PropertyChanged when it changes.
 */
namespace TubeWpfControls
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using JalbeNix.ServiceRegistry;

    using TubeContracts.Infrastructure;
    using TubeContracts.MVVM;

    using TubeResources;

    /// <summary>
    /// Interaction logic for LaneConfigurationView.xaml
    /// </summary>
    public partial class LaneConfigurationView : UserControl, IViewBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Fetched once per instance at creation; if the registry entry is not an
        /// IUserIOConversionService, the field is null and reading Unit throws.
        /// </summary>
        private IUserIOConversionService m_UserIOConversionService = ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;

        private int m_TempThreshold = 50;

        public LaneConfigurationView()
        {
            this.InitializeComponent();
        }

        public string Title
        {
            get
            {
                // Requires the DataContext to implement IViewModelBase; otherwise the cast yields
                // null and the getter throws.
                return (DataContext as IViewModelBase).Title;
            }
        }

        public string Unit
        {
            get
            {
                return this.m_UserIOConversionService.UserUnitMM; 
            }
        }

        private void sldThreshold_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void sldThreshold_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        public int TempThreshold
        {
            get => this.m_TempThreshold;
            set
            {
                // Notifies only on a real change; the starting value is 50.
                if (value != this.m_TempThreshold)
                {
                    this.m_TempThreshold = value;
                    this.NotifyPropertyChange(nameof(TempThreshold));
                }
            }
        }


        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            // The empty delegate on PropertyChanged lets this run without a null check.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnClearAutoMatrix_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }
    }
}
