/*
 * Tests how camera settings files are saved and reloaded, and how FileValidator repairs, backs up
 * and restores settings files. xUnit creates a new instance for each test, so each test gets its
 * own GUID-named temp folder, and Dispose deletes it recursively. FileCameraSettings is a minimal
 * CameraSettingsBase whose file holds only the exposure time as TimeSpan text, and it records the
 * FileSuffix that was in place during Load. The tests cover Save without a loaded file, Save and
 * Reload against the loaded file, stripping invalid bytes while keeping a backup, and restoring a
 * deleted file from the backup folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Exceptions;
using Xunit;

namespace JalbeNix.Vision.Tests
{
    public class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// Evaluated once per test instance, so no two tests share a folder or its backups.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>A driver's camera settings keeping only the exposure in its file.</summary>
        private class FileCameraSettings : CameraSettingsBase
        {
            public string LoadedSuffix;

            public override void Load(string fileName)
            {
                base.Load(fileName);
                // Records the suffix seen during loading; after Reload the test expects null here
                // while FileSuffix reads "_left" again, so the suffix is set aside only while
                // reloading.
                LoadedSuffix = FileSuffix;
                // base.Load runs first; after it the test expects CurrentSettingsFileInUse to name
                // this file, which is where Save and Reload go later.
                ExposureTime = TimeSpan.Parse(File.ReadAllText(fileName));
            }

            public override void Save(string fileName) => File.WriteAllText(fileName, ExposureTime.ToString());

            public override TimeSpan ExposureTime { get; set; }
            public override Size SensorSize => Size.Empty;
            public override Point SensorShift => Point.Empty;
            public override string SettingsFileExtension => ".xml";
            public override AoiCalculator AoiCalculator => null;
            public override IAoiSettings AoiSettings { get; set; }
            public override void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight) => throw new NotSupportedException();
            public override JalbeNix.Vision.Settings.ParameterInfo<double> GetParameterStatus(string parameterName) => null;
            public override Rectangle Aoi { get; set; }
            public override bool MirrorUpDown { get; set; }
            public override bool MirrorLeftRight { get; set; }
            public override IBlackLevelSettings BlackLevelSettings => null;
            public override IGainSettings GainSettings => null;
            public override bool ExternalTriggerIsEnabled { get; set; }
            public override HardwareDefinitionEntry ShutterMode { get; set; }
            public override int ShutterModeIndex => 0;
            public override ColorSaturationUVParameter ColorSaturationUVChannelBased { get; set; }
            public override double ColorSaturationByMatrixCalculation { get; set; }
            public override double FrameRate { get; set; }
            public override HardwareDefinitionEntry BayerDefinition { get; set; }
            public override bool ApplyMirroringOnCamera { get; set; }
            public override double DigitalGain { get; set; }
            public override HardwareDefinitionEntry ColorProcessingMode { get; set; }
        }

        [Fact]
        public void CameraSettingsSaveGoesToTheLoadedFileAndReloadIgnoresTheSuffix()
        {
            var settings = new FileCameraSettings { FileSuffix = "_left" };
            // No file has been loaded yet, so the parameterless Save has no target and must throw
            // CameraSettingsException.
            Assert.Throws<CameraSettingsException>(() => settings.Save());

            var file = Path.Combine(m_dir, "cam.xml");
            // The TimeSpan text for 10 ms, which Load parses back with TimeSpan.Parse.
            File.WriteAllText(file, "00:00:00.0100000");
            settings.Load(file);
            Assert.Equal(file, settings.CurrentSettingsFileInUse);
            settings.ExposureTime = TimeSpan.FromMilliseconds(25);
            settings.Save();
            // The exposure is zeroed so that only a value read back from the saved file can give
            // 25 ms after Reload.
            settings.ExposureTime = TimeSpan.Zero;

            settings.Reload();
            Assert.Equal(TimeSpan.FromMilliseconds(25), settings.ExposureTime);
            Assert.Null(settings.LoadedSuffix);
            Assert.Equal("_left", settings.FileSuffix);
        }

        [Fact]
        public void ValidatorStripsInvalidBytesAndKeepsTheOriginalAsTimestampedBackup()
        {
            var file = Path.Combine(m_dir, "cam.xml");
            // Bytes 0x01 and 0xE4 are the ones the validator must drop, while the tab stays,
            // giving the expected text "<a>\t</a>".
            var original = new byte[] { (byte)'<', (byte)'a', 0x01, (byte)'>', 0xE4, (byte)'\t', (byte)'<', (byte)'/', (byte)'a', (byte)'>' };
            File.WriteAllBytes(file, original);

            // False reports that the file had to be changed.
            Assert.False(FileValidator.Validate(file, true));

            Assert.Equal("<a>\t</a>", File.ReadAllText(file));
            // The untouched original sits next to the file as cam_<timestamp>.xml, and exactly one
            // such file is expected.
            var backup = Directory.GetFiles(m_dir, "cam_*.xml").Single();
            Assert.Equal(original, File.ReadAllBytes(backup));
            // A file that is already valid passes, and no second backup is written.
            Assert.True(FileValidator.Validate(file, true));
            Assert.Single(Directory.GetFiles(m_dir, "cam_*.xml"));
        }

        [Fact]
        public void MissingSettingsFileIsRestoredFromBackupFolder()
        {
            var file = Path.Combine(m_dir, "cam.xml");
            File.WriteAllText(file, "<a/>");
            // Backup copies the file into the backup folder, so CheckFile can bring it back after
            // the delete.
            FileValidator.Backup(file);
            File.Delete(file);

            Assert.True(FileValidator.CheckFile(file));
            Assert.Equal("<a/>", File.ReadAllText(file));
            // A file that has no backup cannot be restored, so CheckFile reports false.
            Assert.False(FileValidator.CheckFile(Path.Combine(m_dir, "other.xml")));
        }
    }
}
