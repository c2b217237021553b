/*
 * Settings window for a single number recognition zone. SetZoneData binds it to a zone's data
 * through a weak decorator, and its buttons either edit that data (rotation, custom configuration
 * file) or open child windows for evaluation logic and advanced OCR options. Closing the window
 * only hides it, and the evaluation logic child window is closed whenever this window hides. The
 * font combo box is filled from the system settings' UserVisibleFonts and rebuilt when that list
 * changes. SetZoneData has to run before the buttons that use the stored zone data are clicked.
 */
namespace JalbeNix.NumberRecognition.UI {
   using System;
   using System.ComponentModel;
   using System.Diagnostics.CodeAnalysis;
   using AuxiliaryFunctions;
   using AuxiliaryFunctions.IO;
   using JalbeNix.InspectionFeatureLogic.UI;
   using JalbeNix.NumberRecognition.Configuration;
   using JalbeNix.NumberRecognition.Logic;
   using Brilato.Licensing;
   using JalbeNix.ServiceRegistry;
   using static JalbeNix.ServiceRegistry.ServiceExtensions;
   using TubeContracts.Configuration;
   using TubeContracts.Enums;
   using TubeContracts.Infrastructure;
   using TubeContracts.Inspection.Features;
   using TubeContracts.Inspection.Features.OCR;
   using System.Windows.Controls;
   using System.Windows;

   /// <summary>
   /// Interaction logic for NumberRecognitionZoneSettingsWindow.xaml
   /// </summary>
   [SuppressMessage("ReSharper", "CommentTypo")]
   public partial class NumberRecognitionZoneSettingsWindow : InspectionZoneSettingsWindow, INotifyPropertyChanged {

      /// <summary>
      /// Backing field for FontSizeScore; this window only stores and announces it.
      /// </summary>
      private string m_fontSizeScore;

      private NumberRecognitionZoneSettings ZoneSettings {
         [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
         get => Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
      }

      private ILicenseService LicenseService => Services[ServiceType.License] as ILicenseService;

      /// <summary>
      /// Passes straight through to the shared system settings and raises PropertyChanged only when
      /// the value actually changes.
      /// </summary>
      public bool CanUseCustomSetup {
         get => m_settings.CanUseCustomSetup;

         set {
            if (m_settings.CanUseCustomSetup != value) {
               m_settings.CanUseCustomSetup = value;
               NotifyPropertyChanged(nameof(CanUseCustomSetup));
            }
         }
      }

      /// <summary>
      /// The open evaluation logic settings window, at most one at a time; it is closed and cleared
      /// whenever this window hides or closes.
      /// </summary>
      private Window m_evaluationLogicSettingsWindow;

      /// <summary>
      /// Zone data from the last SetZoneData call with a zone object; a null zone object leaves
      /// this field unchanged.
      /// </summary>
      private INumberRecognitionZoneData m_ZoneData;

      /// <summary>
      /// Advanced OCR window, replaced each time the advanced button is clicked.
      /// </summary>
      private OcrZoneDataWindow m_ocrZoneDataWindow;
      private readonly NumberRecognitionSystemSettings m_settings = Settings[SettingsType.NumberRecognition]
                                                                           as NumberRecognitionSystemSettings;

      public NumberRecognitionZoneSettingsWindow() {
         // A default zone set to database evaluation without a connection is adjusted before the
         // controls are built. If zones exist, the first zone is marked as equal to the default;
         // if there are none, the default falls back to static evaluation.
         if (ZoneSettings.DefaultZone.EvaluationLogic == VariableDataEvaluationLogic.Database &&
             ZoneSettings.DefaultZone.DatabaseConnection == null) {
            if (ZoneSettings.Zones.Count > 0) {
               ((NumberRecognitionZoneData)ZoneSettings.Zones[0]).EqualsDefault = true;
            } else {
               ZoneSettings.DefaultZone.EvaluationLogic = VariableDataEvaluationLogic.Static;
            }
         }

         InitializeComponent();
         // The customizable variable data item is shown only when the database check license
         // feature is enabled; otherwise it keeps the visibility set in the XAML.
         if (LicenseService.IsLicenseFeatureEnabled(Licenses.DatabaseCheck)) {
                        cbiCustomizableVariableData.Visibility = Visibility.Visible;
                    }

         RefreshFontList();
         // Keeps the font list in step with later changes to the user-visible fonts.
         m_settings.PropertyChanged += OnSettingsPropertyChanged;
      }

      public string FontSizeScore {
         get => m_fontSizeScore;
         set {
            if (m_fontSizeScore != value) {
               m_fontSizeScore = value;
               NotifyPropertyChanged(nameof(FontSizeScore));
            }
         }
      }

      /// <summary>
      /// Forces an auto calculation of the font size.
      /// </summary>
      public event Action ForceAutoFontSizeDetection = () => { };

      /// <summary>
      /// Binds the window to a zone. The zone object is attached to its view model, and if that
      /// model also implements ICanChange it becomes the DataContext through a DynamicWeakDecorator
      /// and its alphabet is refreshed. Zone data that is not a NumberRecognitionZoneDataViewModel
      /// is stored but leaves the DataContext as it was; a null zone object clears only the
      /// DataContext.
      /// </summary>
      internal void SetZoneData(ZoneObject zoneObject) {
         if (zoneObject != null) {
            m_ZoneData = zoneObject.ZoneData;

            if (m_ZoneData is NumberRecognitionZoneDataViewModel vm) {
               vm.ZoneObject = zoneObject;
               if (m_ZoneData is ICanChange cc) {
                  DataContext = new DynamicWeakDecorator(cc);
                  vm.UpdateAlphabet();
               }
            }
         } else {
            DataContext = null;
         }
      }

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// CallerMemberName fills in the calling property's name when none is passed.
      /// </summary>
      protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      #endregion

      #region Event methods

      private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
         if (e.PropertyName == nameof(NumberRecognitionSystemSettings.UserVisibleFonts)) {
            RefreshFontList();
         }
      }

      /// <summary>
      /// Rebuilds the combo box from scratch, one ListBoxItem per font, so repeated calls never
      /// duplicate entries.
      /// </summary>
      private void RefreshFontList() {
         comboBoxFont.Items.Clear();
         m_settings.UserVisibleFonts.ForEach(b => { comboBoxFont.Items.Add(new ListBoxItem() { Content = b }); });
      }

      /// <summary>
      /// The close is cancelled and the window is hidden instead, so the same instance can be shown
      /// again; the evaluation logic window is closed first.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e) {
         e.Cancel = true;
         m_evaluationLogicSettingsWindow?.Close();

         m_evaluationLogicSettingsWindow = null;
         Hide();
      }

      /// <summary>
      /// Any previous child window is closed before a new one is created from the current zone
      /// data.
      /// </summary>
      private void ButtonEvaluationLogicSettings_Click(object sender, RoutedEventArgs e) {
         m_evaluationLogicSettingsWindow?.Close();

         m_evaluationLogicSettingsWindow = EvaluationLogicSettingsWindowFactory.Create(m_ZoneData);
         ShowAdditionalWindowFromButton(buttonEvaluationLogicSettings, m_evaluationLogicSettingsWindow);
      }

      /// <summary>
      /// Only the change to hidden matters; at that point the evaluation logic window is closed and
      /// released.
      /// </summary>
      private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
         if (IsVisible) {
            return;
         }

         m_evaluationLogicSettingsWindow?.Close();
         m_evaluationLogicSettingsWindow = null;
      }

      private void ButtonRotate_Click(object sender, RoutedEventArgs e) {
         // Adds a quarter turn and wraps at 360, so 270 becomes (270 + 90) % 360 = 0.
         m_ZoneData.RotationDegrees = (m_ZoneData.RotationDegrees + 90) % 360;
      }

      private void ComboBoxEvaluationLogic_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         // SelectionChanged can fire while InitializeComponent is still setting up the combo box,
         // before the button field is assigned.
         if (buttonEvaluationLogicSettings != null) {
            SetEvaluationLogicSettingsButtonEnabledState();
         }
      }

      /// <summary>
      /// Sets the initial button state once content is rendered, because no selection change may
      /// have happened yet.
      /// </summary>
      private void Window_ContentRendered(object sender, EventArgs e) {
         SetEvaluationLogicSettingsButtonEnabledState();
      }

      private void SetEvaluationLogicSettingsButtonEnabledState() {
         // Only selections at index 2 or higher enable the button; indexes 0 and 1, and no
         // selection (-1), disable it.
         buttonEvaluationLogicSettings.IsEnabled = comboBoxEvaluationLogic.SelectedIndex > 1;
      }

      private void ButtonLoadConfigFileOnClick(object sender, RoutedEventArgs e) {
         var openFileDialog = new Microsoft.Win32.OpenFileDialog {
                                                                    InitialDirectory =
                                                                       Directories.PathConfig,
                                                                    Filter = "ocr config files (*.mfo;*.msr)|*.mfo;*.msr",
                                                                    FilterIndex = 1,
                                                                    RestoreDirectory = true,
                                                                    CheckFileExists = true
                                                                 };

         // ShowDialog returns a nullable bool, so cancelling or closing the dialog leaves the
         // configured file unchanged.
         if (openFileDialog.ShowDialog() == true) {
            m_ZoneData.CustomConfigurationFile = openFileDialog.FileName;
         }
      }

      private void ButtonForceAutoFontSizeDetectionOnClick(object sender, RoutedEventArgs e) {
         // The event starts with an empty handler, so invoking it does nothing harmful when there
         // are no other subscribers.
         ForceAutoFontSizeDetection?.Invoke();
      }

      private void buttonAdvanced_Click(object sender, RoutedEventArgs e) {
         m_ocrZoneDataWindow?.Close();

         // The advanced window shares this window's DataContext, the decorated zone model, so both
         // windows edit the same zone.
         m_ocrZoneDataWindow = new OcrZoneDataWindow(DataContext);
         ShowAdditionalWindowFromButton(buttonAdvanced, m_ocrZoneDataWindow);
      }

      #endregion Event methods
   }
}
