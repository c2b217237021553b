/*
 * Checks the calibration tab's round trip between its text fields and the registered settings
 * objects: saving writes the fields into the per-scan-mode sets and the hardware settings, and
 * reloading fills the fields from the settings files. SaveToConfig is the shared step that opens a
 * main form, types into named controls and presses the save button. The settings are read through
 * the two static properties, which look them up in the service registry Ui.Run sets up for the
 * test's thread.
 */
using System.IO;
using System.Windows.Forms;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Calibration tab: saving the fields into the TubeScan settings and reading them back.
    /// </summary>
    public class CalibrationTests
    {
        /// <summary>
        /// Looked up again on every access; the as cast yields null if another type is registered
        /// under the key.
        /// </summary>
        static ScanModeInspectionSettings ScanModes => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as ScanModeInspectionSettings;
        static HardwareSettings Hardware => ServiceExtensions.Settings[SettingsType.Hardware] as HardwareSettings;

        /// <summary>
        /// Find&lt;Control&gt; lets any control type take text; the save prompt is answered Yes,
        /// and the form is returned so a test can press further buttons on it.
        /// </summary>
        static frmMainForm SaveToConfig(params (string Name, string Text)[] fields)
        {
            var form = Ui.ShowMainForm();
            foreach (var f in fields)
                Ui.Find<Control>(form, f.Name).Text = f.Text;
            Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnSaveToRENLATIXConfig"));
            return form;
        }

        [Fact]
        public void SaveToConfigWritesEachScanModeIntoItsOwnSet()
        {
            Ui.Run(dir =>
            {
                // One field per scan mode and one hardware field, to see that each value lands
                // only in its own set.
                SaveToConfig(("tbCompFactorReflective", "1.5"), ("tbGlobalOffsetNormal", "12"), ("tbEncoderOffsetReflectiveBright", "4"), ("TB_RelaisCount", "10"));

                Assert.Equal(1.5, ScanModes["REFLECTIVE"].HeightCompensationFactor);
                // NORMAL's factor stays 0: the reflective field must not reach the other set.
                Assert.Equal(0, ScanModes["NORMAL"].HeightCompensationFactor);
                Assert.Equal(12, ScanModes["NORMAL"].GlobalStripeOffset);
                Assert.Equal(4, ScanModes["REFLECTIVE_BRIGHTFIELD"].StripeCamera_EncoderStripeOffset_pulses);
                // After saving, NORMAL is the selected set.
                Assert.Equal("NORMAL", ScanModes.SelectedSettingsKey);
                Assert.Equal(10, Hardware.RelaysCount);
            });
        }

        [Fact]
        public void SavedSettingsAreReadBackFromTheConfigFolder()
        {
            Ui.Run(dir =>
            {
                var form = SaveToConfig(("TB_RelaisCount", "10"), ("tbCompFactorReflective", "1.5"), ("tbAOINormalX", "8"));
                // The save must leave XML files in the config folder.
                Assert.NotEmpty(Directory.GetFiles(AuxiliaryFunctions.IO.Directories.PathConfig, "*.xml"));
                // The settings in memory are changed after saving, so the values the reload shows
                // can only come from the files.
                Hardware.RelaysCount = 3;
                ScanModes["REFLECTIVE"].HeightCompensationFactor = 0;
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btn_ReloadEncoderSettings"));

                Assert.Equal("10", Ui.Find<TextBox>(form, "TB_RelaisCount").Text);
                Assert.Equal("1.5", Ui.Find<TextBox>(form, "tbCompFactorReflective").Text);
                Assert.Equal("8", Ui.Find<TextBox>(form, "tbAOINormalX").Text);
            });
        }

        [Fact]
        public void SaveToConfigStoresTheCameraSerialNumbers()
        {
            Ui.Run(dir =>
            {
                // Two cameras are expected, so both serial fields are saved.
                Hardware.ExpectedCameraCount = 2;
                SaveToConfig(("tbCamera1SN", "F0012345"), ("tbCamera2SN", ""));

                Assert.Equal("F0012345", Hardware.CameraSerialNumbers[0]);
                // An empty serial field is saved as ten zeros.
                Assert.Equal("0000000000", Hardware.CameraSerialNumbers[1]);
            });
        }

        [Fact]
        public void ReloadDataFillsTheFieldsFromTheSettings()
        {
            Ui.Run(dir =>
            {
                // Each pass selects a mode before setting the unindexed HeightCompensationFactor,
                // and gives that mode one-camera arrays.
                foreach (var mode in new[] { "REFLECTIVE", "REFLECTIVE_BRIGHTFIELD", "NORMAL" })
                {
                    ScanModes.SelectedSettingsKey = mode;
                    ScanModes.HeightCompensationFactor = 1.25;
                    ScanModes[mode].StripeOffsets = new[] { 3 };
                    ScanModes[mode].LeftPaddings = new[] { 50 };
                    ScanModes[mode].StripeWidthNumberOfUsedPixels = new[] { 1800 };
                }
                // NORMAL's padding then differs from the other modes, so tbPaddingLeftCam1 showing
                // 100 ties that field to the NORMAL set.
                ScanModes["NORMAL"].LeftPaddings = new[] { 100 };
                Hardware.RelaysCount = 10;
                // Index 0 is written into the array already held by the registered hardware
                // settings.
                Hardware.CameraSerialNumbers[0] = "F0012345";
                var form = Ui.ShowMainForm();
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btn_ReloadEncoderSettings"));

                Assert.Equal("1.25", Ui.Find<TextBox>(form, "tbCompFactorNormal").Text);
                Assert.Equal("100", Ui.Find<TextBox>(form, "tbPaddingLeftCam1").Text);
                Assert.Equal("10", Ui.Find<TextBox>(form, "TB_RelaisCount").Text);
                Assert.Equal("F0012345", Ui.Find<TextBox>(form, "tbCamera1SN").Text);
            });
        }
    }
}
