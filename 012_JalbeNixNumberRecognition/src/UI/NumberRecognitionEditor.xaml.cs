/*
 * Provides the WPF editor window for number recognition zones, hosting numberRecognitionControl,
 * which holds a display image and an overlay image drawn on top of it. Zone storage, selection,
 * drawing and processing all go through the shared ShapeControl.Instance. Control events for
 * creating, moving and resizing zones hide the floating zone settings window, or show it again
 * when one zone is selected. A mouse down saves the zone locations with ZonesChangedChecker, and
 * the matching mouse up processes the selected zones only if those locations changed. A
 * DispatcherTimer makes the overlay blink, and closing the window hides it so the same instance
 * can be shown again.
 */
using AuxiliaryFunctions;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using Brilato.Core.ImageProcessing;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Logic;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Imaging;
using ISettings = TubeContracts.Configuration.ISettings;
using SettingsType = TubeContracts.Configuration.SettingsType;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TubeWpfControls;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Interaction logic for NumberRecognitionEditor.xaml
    /// </summary>
    public partial class NumberRecognitionEditor : EditorWindowBase
    {
        #region Member Variables
        /// <summary>
        /// Shared view model instance; the constructor sets it as the window's DataContext.
        /// </summary>
        private readonly ViewModel m_viewModel = ViewModel.Instance;
        /// <summary>
        /// A single zone settings window is kept for the editor's lifetime and only shown or
        /// hidden, never recreated.
        /// </summary>
        private readonly NumberRecognitionZoneSettingsWindow m_numberRecognitionZoneSettingsWindow = new NumberRecognitionZoneSettingsWindow();
        /// <summary>
        /// The 'as' cast gives null if the registered settings object is of another type; the
        /// constructor reads the blink interval from it right away.
        /// </summary>
        private readonly NumberRecognitionSystemSettings m_numberRecognitionSystemSettings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
        private NumberRecognitionZoneSettings m_numberRecognitionZoneSettings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
        /// <summary>
        /// Each tick flips the overlay's visibility; SetBlinkInterveral enables the timer only for
        /// a positive interval.
        /// </summary>
        private readonly DispatcherTimer m_blinkTimer = new DispatcherTimer();
        /// <summary>
        /// True while the control row is collapsed; OnNumberRecognitionControlToggleSize flips it
        /// on every toggle.
        /// </summary>
        private bool fullSize;
        private GridLength m_rowControlDefaultHeight;
        /// <summary>
        /// Set only after Window_Loaded has loaded the zones, so Window_IsVisibleChanged does not
        /// load them before then.
        /// </summary>
        private bool m_loaded;
        /// <summary>
        /// Holds the zone locations saved at mouse down so they can be compared at mouse up.
        /// </summary>
        private ZonesChangedChecker m_zoneChangedChecker;
        #endregion
        private FontAssign m_fontAssign;

        #region Constructor
        public NumberRecognitionEditor()
        {
            this.InitializeComponent();

            // The checker gets GetZoneLocations as a delegate and calls it for both the saved and
            // the current snapshot.
            m_zoneChangedChecker = new ZonesChangedChecker(GetZoneLocations);

            new CommandHandler(this);

            // Captured before any toggle can set the row to zero height, so the original height
            // can be restored.
            m_rowControlDefaultHeight = RowControl.Height;
            numberRecognitionControl.ToggleSize += OnNumberRecognitionControlToggleSize;
            numberRecognitionControl.NumberRecognitionZoneCreated += OnNumberRecognitionZoneCreated;
            numberRecognitionControl.ShapeMoving += OnNumberRecognitionZoneMoving;
            numberRecognitionControl.ShapeStoppedMoving += OnNumberRecognitionZoneStoppedMoving;
            numberRecognitionControl.ShapeResized += OnNumberRecognitionZoneResized;
            numberRecognitionControl.GripReleasedAction = OnGripReleasedAction;
            stackPanelSettings.DataContext = m_numberRecognitionSystemSettings;

            // I subscribe to OverlayChanged here instead of NumberRecognitionControl because
            // I need to have the NumberRecognitionSystemSettings already assigned.
            JalbeNix.NumberRecognition.Logic.ShapeControl.Instance.OverlayChanged += OnOverlayChanged;
            m_numberRecognitionZoneSettingsWindow.ForceAutoFontSizeDetection += OnForceAutoFontSizeDetection;
            m_blinkTimer.Tick += OnBlinkTimerTick;
            // Starts blinking from the saved system setting; a value of zero or less leaves the
            // overlay steady and visible.
            SetBlinkInterveral(m_numberRecognitionSystemSettings.ResultStringBlinkInterval_ms);
            // Fills the combo through reflection with the PropertyInfo of each static color
            // property on Colors.
            comboBlinkColors.ItemsSource = typeof(System.Windows.Media.Colors).GetProperties();

            DataContext = m_viewModel;

            // The window stays on top unless a debugger is attached and the Topmost command-line
            // argument is not set.
            if (!Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet)
            {
                Topmost = true;
            }
        }

        /// <summary>
        /// The loop runs up to and including the item count, so it adds one row more than there are
        /// colors; for example, 141 items give 142 rows. Each child i is then placed in row i.
        /// </summary>
        private void OnBlinkColorsLoaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as Grid;
            if (panel != null)
            {
                // Needed to set the Row/Height settings perhaps other ways
                // but: currently, the RowDefinitions count is 0 for some reason
                if (panel.RowDefinitions.Count == 0)
                {
                    for (int i = 0; i <= comboBlinkColors.Items.Count; i++) // add one for the Transparent
                    {
                        panel.RowDefinitions.Add(new RowDefinition());
                    }
                }

                // Reorder the Children because they do not align to the grid rows with the
                // previous functionality for some reason...
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    Grid.SetRow(panel.Children[i], i);
                }
            }
        }

        private void OnBlinkTimerTick(object sender, EventArgs e)
        {
            // Hidden rather than Collapsed, so the overlay keeps its place in the layout while it
            // blinks.
            if(this.numberRecognitionControl.overlayImage is System.Windows.Controls.Image img)
            {
                if (img.Visibility == Visibility.Visible)
                {
                    img.Visibility = Visibility.Hidden;
                }
                else
                {
                    img.Visibility = Visibility.Visible;
                }
            }
        }

        private void OnForceAutoFontSizeDetection()
        {
            ShapeControl.Instance.ForceAutoFontSizeDetection();
        }

        private void OnOverlayChanged(WpfImage overlay)
        {
            // Shows the overlay's writeable bitmap on top of the display image.
            numberRecognitionControl.overlayImage.Source = overlay.Writeable as ImageSource;
        }
        #endregion

        #region Overrides
        public override WriteableBitmap Source
        {
            get
            {
                return numberRecognitionControl.displayImage.Source as WriteableBitmap;
            }
            // Setting a new image also makes sure the overlay exists and matches the new image's
            // size.
            set
            {
                numberRecognitionControl.displayImage.Source = value;
                CreateEmptyOverlayImage();
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// A positive value such as 500 ms flips the overlay every 500 ms. Zero or less stops the
        /// timer and forces the overlay visible, so it cannot stay hidden from a half-finished
        /// blink.
        /// </summary>
        public void SetBlinkInterveral(int milliseconds)
        {
            bool enabled = (milliseconds > 0);
            m_blinkTimer.IsEnabled = enabled;
            m_blinkTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            if(!enabled)
            {
                numberRecognitionControl.overlayImage.Visibility = Visibility.Visible;
            }
        }

        public void HandleZoneSettingsVisibility(bool isVisible = false)
        {
            m_numberRecognitionZoneSettingsWindow.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }
        public void HandleSettingsVisibility(bool isVisible = false)
        {
            stackPanelSettings.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Clears the ZoneSettings if the ESC key is pressed from NumberRecognitionEditor window.
        /// </summary>
        public void ClearSettings()
        {
            m_numberRecognitionZoneSettingsWindow.SetZoneData(null);
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so it can be shown again; zone settings
        /// are cleared first.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ClearSettings();
            e.Cancel = true;
            Hide();
        }
        #endregion

        #region Events
        private void CreateEmptyOverlayImage()
        {
            var other = numberRecognitionControl.displayImage;
            var overlay = numberRecognitionControl.overlayImage;
            // Rebuilds the overlay only when there is a display image and the overlay is missing
            // or a different size. For example, a 640x480 overlay over a 1024x768 image is
            // replaced with a blank 1024x768 one.
            if (other.Source is var source && source != null && 
                (overlay.Source == null || overlay.Source.Width != source.Width || overlay.Source.Height != source.Height))
            {
                // Background overlay is not the same size as the other or was not initialized
                // so recreate the overlay to the other size
                using (Brilato.Core.ImageProcessing.Image img = new Brilato.Core.ImageProcessing.Image((int)source.Width, (int)source.Height, false, "temp", false, true))
                {
                    // Creates a Bgra32 overlay from the temporary image, which the using block
                    // disposes afterwards.
                    overlay.Source = new WpfImage(img, PixelFormats.Bgra32).Writeable; 
                }
            }
        }

        private void OnNumberRecognitionControlToggleSize()
        {
            fullSize = !fullSize;
            if (fullSize)
            {
                // Full size collapses the control row to zero height, and the next toggle restores
                // the height saved in the constructor.
                RowControl.Height = new GridLength(0);
            }
            else
            {
                RowControl.Height = m_rowControlDefaultHeight;
            }
        }

        private void OnNumberRecognitionZoneCreated(NumberRecognitionZone zone)
        {
            // A null zone is ignored; otherwise the add-zone toggle is unchecked, which ends add
            // mode after one zone.
            if (zone == null) { return; }
            toggleButtonAddZone.IsChecked = false;
        }

        private void OnNumberRecognitionZoneMoving()
        {
            // Zone settings are hidden while a zone is moving or being resized, and reappear on
            // release only if exactly one zone is selected.
            HandleZoneSettingsVisibility(false);
        }

        private void OnNumberRecognitionZoneStoppedMoving(Point obj)
        {
            HandleZoneSettingsVisibility(ShapeControl.Instance.IsSingleZoneSelected);
        }

        private void OnNumberRecognitionZoneResized()
        {
            HandleZoneSettingsVisibility(false);
        }

        private void OnGripReleasedAction()
        {
            HandleZoneSettingsVisibility(ShapeControl.Instance.IsSingleZoneSelected);
            // Result strings are redrawn after a grip release so they follow the zone's new size.
            ShapeControl.Instance.DrawResultStrings();
        }

        private void HandleZoneSelection(bool hasOneSelected)
        {
            // Settings are shown only when the move-all mode is off and exactly one zone is
            // selected.
            var showSettings = !numberRecognitionControl.MoveAllShapes && hasOneSelected;
            HandleZoneSettingsVisibility(showSettings);

            if (showSettings)
            {
                var selected = ShapeControl.Instance.Selected;
                var zoneData = selected.ZoneData;                
                // The default state of the zone data is checked before the selected zone is passed
                // to the settings window.
                zoneData?.CheckIsDefault();
                m_numberRecognitionZoneSettingsWindow.SetZoneData(selected);
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Zones are reloaded from settings each time the window becomes visible after its
            // first load, and both settings panels start hidden.
            if (m_loaded && IsVisible)
            {
                ShapeControl.Instance.ZonesFromSettings(numberRecognitionControl);
            }

            stackPanelSettings.Visibility = Visibility.Hidden;
            HandleZoneSettingsVisibility(false);
        }

        /// <summary>
        /// If the stackPanelSettings gets focus we don't want the settings panel to disappear.
        /// </summary>
        private void StackPanelSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the event handled so it does not route further up the tree.
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Zones are loaded before m_loaded is set, so later visibility changes trigger
            // reloads.
            ShapeControl.Instance.ZonesFromSettings(numberRecognitionControl);
            m_loaded = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Redraws once the window content has rendered for the first time.
            numberRecognitionControl.Redraw();
        }     

        private void OnControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Save the current zone locations to compare in OnControlMouseLeftButtonUp
            m_zoneChangedChecker.SaveState();

            // Any click on the control also hides the system settings panel.
            HandleSettingsVisibility(false);
        }

        private List<(Rect zoneBox, bool isSelected)> GetZoneLocations()
        {
            var zoneLocations = new List<(Rect zoneBox, bool isSelected)>();
            ShapeControl.Instance.Zones.ForEach(z =>
            {
                // Zones without a bounding box are left out, so they never count as moved.
                if(z.UIZone.BoundingBox.HasValue) 
                {
                    zoneLocations.Add((z.UIZone.BoundingBox.Value, z.UIZone.IsSelected));
                }
            });

            return zoneLocations;
        }

        private void OnControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handled stops the up event from bubbling to window-level handlers such as
            // OnWindowMouseLeftButtonUp, which unselects every zone.
            e.Handled = true;

            HandleZoneSelection(ShapeControl.Instance.HasOneSelectedZone);

            // Check to see if we changed the location of some Zones and if so then process them
            if (m_zoneChangedChecker.CheckChanged())
            {
                ShapeControl.Instance.ProcessSelected();
            }

            if(m_numberRecognitionZoneSettingsWindow.IsVisible)
            {
                // Brings the settings window to the front after the click has focused the editor.
                m_numberRecognitionZoneSettingsWindow.Activate();
            }
        }

        private void OnWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click that reaches the window outside the control hides both panels and clears the
            // zone selection.
            stackPanelSettings.Visibility = Visibility.Hidden;
            ShapeControl.Instance.UnselectZones();
            HandleZoneSettingsVisibility(false);
        }

        /// <summary>
        /// Public way to clear the selection and hide zone settings, leaving the system settings
        /// panel untouched.
        /// </summary>
        public void UnselectZones()
        {
            ShapeControl.Instance.UnselectZones();
            HandleZoneSettingsVisibility(false);
        }
        #endregion

        private void OnBlinkColorChanged(object sender, SelectionChangedEventArgs e)
        {
            // Result strings are redrawn so the newly chosen blink color is applied.
            ShapeControl.Instance.DrawResultStrings();
        }

        private void buttonSelectFonts_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is opened on each click, seeded with the currently visible fonts.
            m_fontAssign = new FontAssign(m_numberRecognitionSystemSettings.UserVisibleFonts);
            var result = m_fontAssign.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true saves the assigned
            // fonts and checks the zone font names.
            if (result == true)
            {
                m_numberRecognitionSystemSettings.UserVisibleFonts = m_fontAssign.AssignedFonts;
                // We add the private fonts so if the selected fonts don't include one of the private
                // fonts then there will be no way to visualize the expected string results.
                // For the private fonts we will set them to * so that any font found will match.
                m_numberRecognitionZoneSettings.CheckValidFontNames();
            }
        }
    }
}
