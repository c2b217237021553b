/*
 * Main settings dialog, bound to the texture settings when texture inspection is enabled and to
 * the text settings otherwise. AssignDataContexts points the window and its five setter controls
 * at that object and at its tolerance, grid and registration members. HandleControlsVisibility
 * then sets the title, the gray-scale mode of the tolerance controls and which checkboxes show.
 * Both run again whenever the window is visible after a layout pass or a visibility change, so a
 * switch of texture inspection is picked up the next time the window shows. Closing only hides the
 * window.
 */
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.EnhancedZoneInspection.Resources;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Infrastructure;
using TubeWpfControls;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.EnhancedZoneInspection.UI
{
    public partial class EnhancedZoneInspectionSettingsWindow : Window
    {
        #region Constructors and Destructors
        public EnhancedZoneInspectionSettingsWindow()
        {
            InitializeComponent();
            AssignDataContexts();
        }
        #endregion

        #region Private Properties

        static TextInspectionSettings TextInspectionSettings
        {
            get
            {
                return Settings[SettingsType.TextInspection] as TextInspectionSettings;
            }
        }

        static TextureInspectionSettings TextureInspectionSettings
        {
            get
            {
                return Settings[SettingsType.TextureInspection] as TextureInspectionSettings;
            }
        }

        /// <summary>
        /// Evaluated on every access, so the choice follows the texture IsEnabled flag at that
        /// moment.
        /// </summary>
        static IZoneInspectionSettingsGeneration0 CurrentSettings
        {
            get
            {
                return TextureInspectionSettings.IsEnabled ? (IZoneInspectionSettingsGeneration0)TextureInspectionSettings : TextInspectionSettings;
            }
        }
        public static IEnhancedZoneInspectionService EnhancedZoneInspectionService
        {
            get
            {
                return Services[TubeContracts.Infrastructure.ServiceType.EnhancedZoneInspection] as JalbeNix.ServiceRegistry.IEnhancedZoneInspectionService;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Shared with AdvancedSettingsWindow. The title is one of four texts; for example, an
        /// advanced window with texture settings current gets ADVANCED_TEXTURE_INSPECTION_SETTINGS.
        /// </summary>
        internal static void HandleControlsVisibility(Window w)
        {
            var visualChildren = ImageUI.WpfControls.WpfUtils.FindVisualChildren<FrameworkElement>(w);
            // The lookup uses GetType, so only controls whose exact type is CheckBox match, not
            // derived types.
            Dictionary<Type, DependencyProperty> map = new Dictionary<Type, DependencyProperty>
            {
                { typeof(System.Windows.Controls.CheckBox), ToggleButton.IsCheckedProperty }
            };
            var currentSettings = CurrentSettings;
            bool isAdvancedWindow = w is AdvancedSettingsWindow;
            bool isTextSettings = currentSettings is TextInspectionSettings;
            w.Title = isAdvancedWindow
                ? isTextSettings ? Translations.ADVANCED_TEXT_INSPECTION_SETTINGS : Translations.ADVANCED_TEXTURE_INSPECTION_SETTINGS
                : isTextSettings ? Translations.TEXT_INSPECTION_SETTINGS : Translations.TEXTURE_INSPECTION_SETTINGS;

            foreach (var child in visualChildren)
            {
                System.Type t = child.GetType();
                {
                    // The enhanced-zone inspection service must be registered, because its
                    // IsGrayScaleCamera value is read for every tolerance control found.
                    var inspTolSetter = child as InspectionToleranceSetterControl;
                    if (inspTolSetter != null)
                        inspTolSetter.ShowGrayScale = EnhancedZoneInspectionService.IsGrayScaleCamera;
                }

                if (map.ContainsKey(t))
                {
                    // Every CheckBox here must have a binding on IsChecked, because b is used
                    // below without a null check. The box stays collapsed unless the current
                    // settings type has a public property named exactly like the binding path. For
                    // example, a box bound to a property that only TextInspectionSettings has
                    // disappears while texture settings are current. A dotted path never matches a
                    // single name.
                    Binding b = BindingOperations.GetBinding(child, map[t]);
                    child.Visibility = Visibility.Collapsed;

                    foreach (var settingPropInfo in currentSettings.GetType().GetProperties())
                    {
                        if (settingPropInfo.Name == b.Path.Path)
                        {
                            child.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the data contexts, so each tolerance setter control moves its subscription to
        /// the newly assigned tolerance object.
        /// </summary>
        private void AssignDataContexts()
        {
            var settings = CurrentSettings;
            DataContext = settings;

            controlLightTolerance.DataContext = settings.LightTolerances;
            controlColorTolerance.DataContext = settings.ColorTolerances;
            controlGridSize.DataContext = settings.GridSize;
            controlRegistrationRectangleSize.DataContext = settings.RegistrationBoxSize;
            controlRegistrationSearchRadius.DataContext = settings.RegistrationSearchRadius;
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
        private void OnButtonAcceptClick(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Minimum and Maximum push these limits into each setter control's numeric text boxes.
            // At Loaded the named parts exist, so the base class callbacks can find them.
            controlLightTolerance.Minimum = controlColorTolerance.Minimum = 0;
            controlLightTolerance.Maximum = controlColorTolerance.Maximum = 100;
            controlGridSize.Minimum = 10;
            controlGridSize.Maximum = 10000;
            controlRegistrationRectangleSize.Minimum = 4;
            controlRegistrationRectangleSize.Maximum = 64;

            controlLightTolerance.IsChained = true;
            controlColorTolerance.IsChained = true;
            // Setting IsChained also sets each control's chain button; the grid size control is
            // the only one left unchained.
            controlGridSize.IsChained = false;
            controlRegistrationRectangleSize.IsChained = true;
            controlRegistrationSearchRadius.IsChained = true;
        }
        #endregion

        /// <summary>
        /// Created on the first click and kept afterwards, because its Closing handler hides it
        /// instead of closing it.
        /// </summary>
        private void OnButtonAdvancedClick(object sender, RoutedEventArgs e)
        {
            if (m_advancedWindow == null)
            {
                m_advancedWindow = new AdvancedSettingsWindow { Owner = this };
            }
            m_advancedWindow.Show();
        }

        private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes are ignored until the first layout pass has run.
            if (m_shown)
            {
                UpdateContent();
            }
        }
        /// <summary>
        /// LayoutUpdated fires after every layout pass, so while the window is visible the content
        /// is refreshed again and again, not just once.
        /// </summary>
        private void OnWindowLayoutUpdated(object sender, EventArgs e)
        {
            UpdateContent();
            m_shown = true;
        }

        private void UpdateContent()
        {
            if (IsVisible)
            {
                AssignDataContexts();
                HandleControlsVisibility(this);
            }
        }

        #region Fields
        #region PrivateFields
        private AdvancedSettingsWindow m_advancedWindow;
        private bool m_shown;
        #endregion
        #endregion
    }
}
