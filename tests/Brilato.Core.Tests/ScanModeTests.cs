/*
 * Checks that StorageService keeps the selected scan mode and the global stripe offset across a
 * save and a load. It points the config path at the test folder, registers the settings and
 * initializes the services, then saves, changes the selection and loads, expecting the saved
 * values back. The original config path is restored at the end.
 */
using AuxiliaryFunctions.IO;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using JalbeNix.ServiceRegistry;
using Xunit;

namespace Brilato.Core.Tests
{
    public partial class CoreTests
    {
        [Fact]
        public void TheSelectedScanModeIsKeptOverSaveAndLoad()
        {
            OnOwnRegistry(() =>
            {
                string config = Directories.PathConfig;
                Directories.SetConfigPath(m_Dir);
                try
                {
                    var storage = new StorageService();
                    var modes = new ScanModeInspectionSettings();
                    modes.Register();
                    SettingsService.Register();
                    Assert.True(ServiceExtensions.Services.Initialize());

                    modes.SelectedSettingsKey = "REFLECTIVE";
                    modes.GlobalStripeOffset = 3;
                    storage.Save();
                    // Only the key changes after saving, so the load has to put "REFLECTIVE" back
                    // for the first assertion to pass.
                    modes.SelectedSettingsKey = "NORMAL";
                    storage.Load();

                    Assert.Equal("REFLECTIVE", modes.SelectedSettingsKey);
                    Assert.Equal(3, modes.GlobalStripeOffset);
                }
                finally
                {
                    Directories.SetConfigPath(config);
                }
            });
        }
    }
}
