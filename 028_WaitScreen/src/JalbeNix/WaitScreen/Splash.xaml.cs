/*
 * Code-behind for the wait window. It sets the initial message, hides the attention panel, and
 * shows the license serial number when a license service is already registered. Otherwise it
 * listens for service initialization and fills in the serial number later, moving onto the
 * window's dispatcher when the event arrives on another thread. The subscription is removed when
 * the window closes. DispatcherThread sets the progress and attention text on this window's own
 * thread.
 */
using System.Linq;
using System.Windows;
using AuxiliaryFunctions;
using TubeContracts.Infrastructure;

namespace JalbeNix.WaitScreen
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash
    {
        /// <summary>
        /// The default is true; the hourglass variant created by WaitScreenService passes false.
        /// </summary>
        public static readonly DependencyProperty IsSplashProperty = DependencyProperty.Register(nameof(IsSplash), typeof(bool), typeof(FrameworkElement), new PropertyMetadata(true));
        public bool IsSplash
        {
            get => (bool)GetValue(IsSplashProperty);
            set => SetValue(IsSplashProperty, value);
        }

        public Splash(string message, bool isSplash = true)
        {
            IsSplash = isSplash;

            DataContext = this;
            InitializeComponent();

            // The window is topmost unless a debugger is attached; in that case the Topmost
            // command-line argument turns it back on.
            Topmost = !System.Diagnostics.Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet;

            if (!string.IsNullOrWhiteSpace(message))
                tbMessage.Text = message;

            Attention.Visibility = Visibility.Collapsed;

            if (ServiceRegistry.ServiceExtensions.Services[ServiceType.License] is Brilato.Licensing.ILicenseService lservice)
                tbSerialNumber.Text = lservice.LicenseSystemSN;
            else
                tbSerialNumber.Visibility = Visibility.Collapsed;

            // Catches a license service that is initialized after this window opens. The Closed
            // handler unsubscribes, so the registry's event does not keep a closed window
            // reachable.
            ServiceRegistry.ServiceExtensions.Services.ServiceInitialized += OnServiceInitialized;
            Closed += (s, e) => ServiceRegistry.ServiceExtensions.Services.ServiceInitialized -= OnServiceInitialized;
        }

        private void OnServiceInitialized(IService[] services)
        {
            if (services.FirstOrDefault(s => s.ServiceType == ServiceType.License) is Brilato.Licensing.ILicenseService lservice)
                SetSerialNumber(lservice.LicenseSystemSN);
        }

        private void SetSerialNumber(string sn)
        {
            // The event can arrive off the window thread, so the call is requeued there instead of
            // touching controls directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => SetSerialNumber(sn), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            tbSerialNumber.Text = sn;
            tbSerialNumber.Visibility = Visibility.Visible;
        }

        internal void SetProgressMessage(string message)
        {
            // An ellipsis is appended only to real text, so "Loading" becomes "Loading..."; null
            // or blank text is written unchanged.
            if (!string.IsNullOrWhiteSpace(message))
                message += "...";

            tbProgressMessage.Text = message;
        }

        internal void ShowAttentionMessage(string message)
        {
            // Blank messages are ignored, which leaves any attention text already shown in place.
            if (!string.IsNullOrWhiteSpace(message))
            {
                tbAttentionMessage.Text = message;
                Attention.Visibility = Visibility.Visible;
            }
        }
    }
}
