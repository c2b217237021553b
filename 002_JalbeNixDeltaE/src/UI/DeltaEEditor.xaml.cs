using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace JalbeNix.DeltaE.UI
{
    /// <summary>
    /// Zone editor of the deltaE zones on the reference image. Closing only hides it, so the
    /// service keeps one instance.
    /// </summary>
    public partial class DeltaEEditor : EditorWindowBase
    {
        private readonly CommandHandler m_commandHandler;
        private bool m_loaded;

        public override WriteableBitmap Source { get => deltaEControl.Source as WriteableBitmap; set => deltaEControl.Source = value; }

        public DeltaEEditor()
        {
            InitializeComponent();
            m_commandHandler = new CommandHandler(this);
            deltaEControl.ZoneCreated += OnZoneCreated;
            stackPanelSettings.DataContext = DeltaESystemSettings.Instance;
            DataContext = ViewModel.Instance;
        }

        public void HandleSettingsVisibility(bool isVisible = false)
        {
            stackPanelSettings.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void OnZoneCreated()
        {
            toggleButtonAddZone.IsChecked = false;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each showing rebuilds the zones from the settings, so edits cancelled last time are
            // gone.
            if (m_loaded && IsVisible)
            {
                ShapeControl.Instance.ZonesFromSettings(deltaEControl);
            }
            HandleSettingsVisibility();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShapeControl.Instance.ZonesFromSettings(deltaEControl);
            m_loaded = true;
        }
    }
}
