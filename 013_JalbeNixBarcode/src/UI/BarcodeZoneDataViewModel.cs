/*
 * Extends the barcode zone data with values shaped for binding. It splits the detected grading
 * string into nine single-character slots, formats sizes as display strings, and maps the grade
 * checkbox properties onto the shared barcode settings. A handler registered in the constructor
 * refreshes the nine slots whenever DetectedGrading changes. CanChangeMember guards edits: a
 * property marked AuthenticationRequired needs an earlier grant, an empty settings code or a
 * matching typed code. While that check runs, CanHide stays false so the hosting window keeps
 * itself open.
 */
using AuxiliaryFunctions;
using ImageUI.WpfControls.Shapes;
using JalbeNix.Barcode.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using TubeControls;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeResources;
using TubeWpfControls.Utilities;

namespace JalbeNix.Barcode.UI
{
    // Only for use with enhanded changing behavior
    class BarcodeZoneDataViewModel : BarcodeZoneData, ICanChange, ICanHide
    {
        /// <summary>
        /// The hosting window reads this before hiding; it is false only while CanChangeMember is
        /// running.
        /// </summary>
        public bool CanHide { get; private set; } = true;

        /// <summary>
        /// The grade flags and the tilt and angle options read and write straight through this
        /// settings object and keep no copy of their own.
        /// </summary>
        readonly IBarcodeSystemSettings m_BarcodeSettings = ServiceRegistry.ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Barcode] as IBarcodeSystemSettings;
        /// <summary>
        /// Backing store for GradingValue0 to GradingValue8, one slot for each grading character
        /// after the first.
        /// </summary>
        string[] m_GradingValue = new string[9];

        public BarcodeZoneDataViewModel()
        {
            // Subscribing here keeps the slots in step with any PropertyChanged raised for
            // DetectedGrading.
            PropertyChanged += OnZoneDataPropertyChanged;
        }

        void OnZoneDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
            case nameof(DetectedGrading):
                string b = DetectedGrading;
                // A null grading clears all nine slots to empty strings, so no values from an
                // earlier grading stay on screen.
                if (b == null)
                {
                    GradingValue0 = "";
                    GradingValue1 = "";
                    GradingValue2 = "";
                    GradingValue3 = "";
                    GradingValue4 = "";
                    GradingValue5 = "";
                    GradingValue6 = "";
                    GradingValue7 = "";
                    GradingValue8 = "";
                     
                    return;
                }
                // Character 0 is skipped, and slot n takes character n+1 or stays empty when the
                // string is too short. For example, "XABCD" gives slots 0 to 3 the values "A",
                // "B", "C", "D" and leaves slots 4 to 8 empty. Each assignment raises its own
                // notification.
                GradingValue0 = b.Length <  2 ? "" : b.Substring(1, 1);
                GradingValue1 = b.Length <  3 ? "" : b.Substring(2, 1);
                GradingValue2 = b.Length <  4 ? "" : b.Substring(3, 1);
                GradingValue3 = b.Length <  5 ? "" : b.Substring(4, 1);
                GradingValue4 = b.Length <  6 ? "" : b.Substring(5, 1);
                GradingValue5 = b.Length <  7 ? "" : b.Substring(6, 1);
                GradingValue6 = b.Length <  8 ? "" : b.Substring(7, 1);
                GradingValue7 = b.Length <  9 ? "" : b.Substring(8, 1);
                GradingValue8 = b.Length < 10 ? "" : b.Substring(9, 1);
                break;
            }
        }

        /// <summary>
        /// A property without AuthenticationRequired returns true at once. Is1DGrade0Enabled, with
        /// no earlier grant and a non-empty code, opens the text keyboard and returns true only if
        /// the typed code matches.
        /// </summary>
        public bool CanChangeMember([CallerMemberName] string propertyName = "")
        {
            bool result = false;
            bool hasRestriction = false;
            // This stays false for the whole check, so the window does not hide itself when the
            // keyboard prompt takes focus; it is set back to true before returning.
            CanHide = false;

            // propertyName must name a public property of the runtime type; otherwise GetProperty
            // returns null and this line throws.
            foreach (var attribute in GetType().GetProperty(propertyName).GetCustomAttributes(true))
            {
                if (attribute is AuthenticationRequiredAttribute)
                {
                    hasRestriction = true;
                    break;
                }
            }

            if (hasRestriction)
            {
                bool accessPreviouslyGranted = m_BarcodeSettings.CanChangeDetailSettings;
                bool settingsDlgIsEmtpy = string.IsNullOrWhiteSpace(UISettings.SettingsDlgCode);
                // The grant is stored in the shared settings, so later checks skip the prompt for
                // as long as CanChangeDetailSettings stays true.
                if (accessPreviouslyGranted || settingsDlgIsEmtpy)
                {
                    m_BarcodeSettings.CanChangeDetailSettings = true;
                    result = true;
                }
                else
                {
                    string code = nqTextKeyboard.GetStringFromTextKeyboard(null, "Code");
                    // A cancelled prompt returns null and is denied, and both sides are
                    // upper-cased so the match ignores case.
                    if (code != null && code.ToUpper() == UISettings.SettingsDlgCode.ToUpper())
                    {
                        m_BarcodeSettings.CanChangeDetailSettings = true;
                        result = true;
                    }
                }
            }
            else
            {
                result = true;
            }

            // The denial message is not shown while a debugger is attached.
            if (!result && !Debugger.IsAttached)
            {
                new InteractionWindow(UserMessages.INCORRECT_CODE_ACCESS_DENIED).Show();
            }

            CanHide = true;
            return result;
        }

        public string BarcodeSizeUIString
        {
            // N0 and N1 use the current culture's separators; for example, a width of 1234.4 shows
            // as 1,234 under en-US.
            get { return $"{BarcodeSize.Width:N0} x {BarcodeSize.Height:N0} px | {BarcodeSizeMM.Width:N1} x {BarcodeSizeMM.Height:N1} mm"; }
        }

        public string CellSizeUIString
        {
            get { return $"{CellSize:N1} px | {CellSizeMM:N2} mm"; }
        }

        public string GridSizeUIString
        {
            // The casts truncate, so a grid of 12.9 by 7.2 shows as "12 x 7 px".
            get { return $"{(int)GridSize.Width} x {(int)GridSize.Height} px";}
        }

        public bool IsCellSizeCritical
        {
            // True only strictly between 0 and 3: a cell size of 2.5 is critical, while 3.0 and 0
            // are not.
            get { return CellSize > 0 && CellSize < 3; }
        }

        #region These properties exist because XAML binding of CheckBox enhanced to behave better if bound to Properties, not fields
        [AuthenticationRequired]
        public bool Is1DGrade0Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(0); } set { Set1DGradeEnabled(0, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade1Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(1); } set { Set1DGradeEnabled(1, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade2Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(2); } set { Set1DGradeEnabled(2, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade3Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(3); } set { Set1DGradeEnabled(3, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade4Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(4); } set { Set1DGradeEnabled(4, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade5Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(5); } set { Set1DGradeEnabled(5, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade6Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(6); } set { Set1DGradeEnabled(6, value); } }
        [AuthenticationRequired]
        public bool Is1DGrade7Enabled { get { return m_BarcodeSettings.Get1DGradeIsEnabled(7); } set { Set1DGradeEnabled(7, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade0Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(0); } set { Set2DGradeEnabled(0, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade1Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(1); } set { Set2DGradeEnabled(1, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade2Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(2); } set { Set2DGradeEnabled(2, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade3Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(3); } set { Set2DGradeEnabled(3, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade4Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(4); } set { Set2DGradeEnabled(4, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade5Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(5); } set { Set2DGradeEnabled(5, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade6Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(6); } set { Set2DGradeEnabled(6, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade7Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(7); } set { Set2DGradeEnabled(7, value); } }
        [AuthenticationRequired]
        public bool Is2DGrade8Enabled { get { return m_BarcodeSettings.Get2DGradeIsEnabled(8); } set { Set2DGradeEnabled(8, value); } }

        /// <summary>
        /// Writes and notifies only when the new value differs from the stored flag, so setting the
        /// same value raises nothing. CallerMemberName captures the calling IsNDGradeKEnabled name
        /// so that checkbox binding refreshes. This method passes false as the last
        /// SetGradeIsEnabled argument, and the 2D variant passes true.
        /// </summary>
        void Set1DGradeEnabled(int index, bool value, [CallerMemberName] string propertyName = "")
        {
            bool b = m_BarcodeSettings.Get1DGradeIsEnabled(index);
            if ((value && !b) || (!value & b))
            {
                m_BarcodeSettings.SetGradeIsEnabled(index, value, false);
                NotifyPropertyChanged(propertyName);
            }
        }

        void Set2DGradeEnabled(int index, bool value, [CallerMemberName] string propertyName = "")
        {
            bool b = m_BarcodeSettings.Get2DGradeIsEnabled(index);
            if ((value && !b) || (!value & b))
            {
                m_BarcodeSettings.SetGradeIsEnabled(index, value, true);
                NotifyPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Each setter stores its value through SetGradingValue, which raises PropertyChanged under
        /// that property's own name.
        /// </summary>
        public string GradingValue0 { get { return m_GradingValue[0]; } set { SetGradingValue(0, value); } }
        public string GradingValue1 { get { return m_GradingValue[1]; } set { SetGradingValue(1, value); } }
        public string GradingValue2 { get { return m_GradingValue[2]; } set { SetGradingValue(2, value); } }
        public string GradingValue3 { get { return m_GradingValue[3]; } set { SetGradingValue(3, value); } }
        public string GradingValue4 { get { return m_GradingValue[4]; } set { SetGradingValue(4, value); } }
        public string GradingValue5 { get { return m_GradingValue[5]; } set { SetGradingValue(5, value); } }
        public string GradingValue6 { get { return m_GradingValue[6]; } set { SetGradingValue(6, value); } }
        public string GradingValue7 { get { return m_GradingValue[7]; } set { SetGradingValue(7, value); } }
        public string GradingValue8 { get { return m_GradingValue[8]; } set { SetGradingValue(8, value); } }

        /// <summary>
        /// These pass straight through to the settings and raise no notification here.
        /// </summary>
        public bool AutoDetectedTiltedCodes { get { return m_BarcodeSettings.AutoDetectTiltedCodes; } set { m_BarcodeSettings.AutoDetectTiltedCodes = value; } }
        public bool ShowAngle { get { return m_BarcodeSettings.ShowAngle; } set { m_BarcodeSettings.ShowAngle = value; } }
        #endregion

        /// <summary>
        /// Get grading value by given index
        /// </summary>
        /// <param name="index">index in grading string</param>
        /// <returns></returns>
        public string GetGradingValue(int index)
        {
            // Uses the same offset as the change handler, so index 0 reads character 1.
            // DetectedGrading must be non-null and hold at least index+2 characters, or Substring
            // throws.
            return DetectedGrading.Substring(index + 1, 1);
        }

        /// <summary>
        /// Set grladin value by given index
        /// </summary>
        /// <param name="index">index in grading string</param>
        /// <param name="value">grand value</param>
        /// <param name="propertyName"></param>
        public void SetGradingValue(int index, string value, [CallerMemberName] string propertyName = "")
        {
            // index must be between 0 and 8, the array bounds. A direct call from other code
            // notifies under that caller's member name unless propertyName is passed.
            m_GradingValue[index] = value;
            NotifyPropertyChanged(propertyName);
        }

        static IUISettings UISettings
        {
            // Looked up on each access, so CanChangeMember compares against the current settings
            // code.
            get { return ServiceRegistry.ServiceExtensions.Settings[SettingsType.UI] as IUISettings; }
        }
    }
}
