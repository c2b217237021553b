/*
 * Runs CompatibilityUpdate.Check and ApplyUpdates on job folders whose init files were written by
 * different software versions. WithDialogs runs each call while a Windows Forms timer clicks a
 * chosen button in every dialog that appears and records the dialog texts. Settings from 5.4 are
 * converted on upgrade in both the folder and its backup. Cancelling a 6.1 job rejects it and
 * leaves its files unchanged, while settings with no version, from before 4 or from 7.2 need
 * nothing. A broken main file falls back to the backup's version, and updates can run twice in one
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AuxiliaryFunctions.IO;
using TubeUpdate;
using Xunit;

namespace TubeUpdate.Tests
{
    /// <summary>
    /// Runs CompatibilityUpdate as TubeScan's Program does, on job folders in the temp directory.
    /// The dialogs are shown (no QuietUpdate) and answered by a timer on the test thread.
    /// </summary>
    public class CompatibilityUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "TubeUpdateTests_" + Guid.NewGuid().ToString("N"));

        public CompatibilityUpdateTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so backup and job subfolders go too.
            Directory.Delete(m_Dir, true);
        }

        /// <summary>init.xml as written by the given software version.</summary>
        void WriteInit(string dir, string version, params XElement[] members)
        {
            Directory.CreateDirectory(dir);
            // Writes the same version into TypeAssemblyVersion and SoftwareVersion, under the file
            // name Files.DefinitionUserSettingsFileName.
            new XElement("UserSettings",
                new XAttribute("DocumentVersion", 2), new XAttribute("TypeAssemblyVersion", version),
                new XAttribute("SoftwareVersion", version), new XAttribute("type", "TubeBase.nqUserSettings"),
                members).Save(Path.Combine(dir, Files.DefinitionUserSettingsFileName));
        }

        /// <summary>Scan mode settings with the TubeBase type names of a 5.x installation.</summary>
        void WriteOldScanModes(params XElement[] items)
        {
            // Always written to m_Dir, whatever folder the init file went to.
            new XElement("ScanModeInspectionSettings",
                new XAttribute("DocumentVersion", 1), new XAttribute("TypeAssemblyVersion", "5.4.0.0"),
                new XAttribute("type", "TubeBase.nqScanModeInspectionSettings"), items)
                .Save(Path.Combine(m_Dir, "ScanModeInspectionSettings.xml"));
        }

        /// <summary>
        /// One Key/Value item of a serialized dictionary, keyed by the scan mode name.
        /// </summary>
        static XElement ScanMode(string key, params XElement[] members)
        {
            return new XElement("Item",
                new XElement("Key", new XAttribute("type", "System.String"), key),
                new XElement("Value", new XAttribute("type", "TubeBase.nqScanModeInspectionSetting"), members));
        }

        /// <summary>
        /// Answers every dialog that opens while action runs: answer gets the form and returns the
        /// name of the button to press. Returns, per dialog shown, its name and the texts of the
        /// form ("$this") and its controls, read before the button is pressed.
        /// </summary>
        static List<KeyValuePair<string, Dictionary<string, string>>> WithDialogs(Func<Form, string> answer, Action action)
        {
            var seen = new List<KeyValuePair<string, Dictionary<string, string>>>();
            var handled = new List<Form>();
            // A Windows Forms timer only ticks while the test thread pumps messages, which happens
            // while a dialog is open inside action.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied because clicking closes forms and changes OpenForms. The
                    // handled list keeps a form that is still closing from being answered twice.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !handled.Contains(f)).ToList())
                    {
                        handled.Add(form);
                        // Control texts are read before the click, keyed by control name.
                        var texts = form.Controls.Cast<Control>().ToDictionary(c => c.Name, c => c.Text);
                        texts["$this"] = form.Text;
                        seen.Add(new KeyValuePair<string, Dictionary<string, string>>(form.Name, texts));
                        ((Button)form.Controls[answer(form)]).PerformClick();
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        [Fact]
        public void OldSettingsFolderIsUpdatedThroughTheUpdateChain()
        {
            // A 5.4 job whose REFLECTIVE scan mode carries a stripe height and an encoder offset.
            WriteInit(m_Dir, "5.4.0.0");
            WriteOldScanModes(ScanMode("REFLECTIVE",
                new XElement("PhysicalStripeHeight_mm", "12.5"), new XElement("StripeCamera_EncoderStripeOffset_pulses", "7")));

            UpdateIntention intention = UpdateIntention.NotRequired;
            var dialogs = WithDialogs(f => "buttonUpgrade", () =>
            {
                intention = CompatibilityUpdate.Check(m_Dir, "DEFAULT_JOB");
                if (intention == UpdateIntention.Required)
                {
                    CompatibilityUpdate.ApplyUpdates();
                }
            });

            Assert.Equal(UpdateIntention.Required, intention);
            // Check shows the incompatibility dialog, and ApplyUpdates then shows the update state
            // dialog.
            Assert.Equal(new[] { "IncompatibleForm", "UpdateStateInfoForm" }, dialogs.Select(d => d.Key));
            // The converted file is expected both in the folder and in the backup folder the
            // update leaves.
            foreach (string dir in new[] { m_Dir, Path.Combine(m_Dir, "backup") })
            {
                var modes = XElement.Load(Path.Combine(dir, "ScanModeInspectionSettings.xml")).Elements("Item")
                    .ToDictionary(i => i.Element("Key").Value, i => i.Element("Value"));
                // The update adds a REFLECTIVE_BRIGHTFIELD mode that takes over both old values
                // and adds BackingBarIsAngled and an English name. The REFLECTIVE entry stays.
                var bright = modes["REFLECTIVE_BRIGHTFIELD"];
                // The invariant culture is used because the value was written as "12.5".
                Assert.Equal(12.5, double.Parse(bright.Element("PhysicalStripeHeight_mm").Value, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("7", bright.Element("StripeCamera_EncoderStripeOffset_pulses").Value);
                Assert.Equal("True", bright.Element("BackingBarIsAngled").Value);
                Assert.Contains(bright.Element("Localization").Elements("Item"), i => i.Element("Key").Value == "en" && i.Element("Value").Value == "REFLECTIVE (BRIGHT)");
                Assert.True(modes.ContainsKey("REFLECTIVE"));
            }
        }

        [Fact]
        public void LoadingAnIncompatibleJobCanBeCancelledAndLeavesItsFilesAlone()
        {
            WriteInit(m_Dir, "6.1.0.0");
            // Kept for comparing the file after the cancelled check.
            string before = File.ReadAllText(Path.Combine(m_Dir, Files.DefinitionUserSettingsFileName));

            UpdateIntention intention = UpdateIntention.Required;
            var dialogs = WithDialogs(f => "buttonCancel", () => intention = CompatibilityUpdate.Check(m_Dir, "JOB_A"));

            Assert.Equal(UpdateIntention.Rejected, intention);
            var texts = Assert.Single(dialogs).Value;
            // The dialog title names the found version, and the cancel button and label carry
            // fixed texts.
            Assert.StartsWith("Settings version 6.1.0.0 does not match TubeScan ", texts["$this"]);
            Assert.Equal("CANCEL - RETURN TO TUBESCAN", texts["buttonCancel"]);
            Assert.Equal(TubeResources.UserMessages.SETTINGS_LOADED_INCOMPATIBLE, texts["labelIncompatibility"]);
            Assert.Equal(before, File.ReadAllText(Path.Combine(m_Dir, Files.DefinitionUserSettingsFileName)));
            // A cancelled check creates no backup or any other file.
            Assert.Equal(new[] { Files.DefinitionUserSettingsFileName }, Directory.GetFiles(m_Dir).Select(Path.GetFileName));
        }

        [Fact]
        public void SettingsWithoutVersionOrFromBefore4OrFrom7_2OnNeedNoUpdate()
        {
            string none = Path.Combine(m_Dir, "none"), old = Path.Combine(m_Dir, "old"), current = Path.Combine(m_Dir, "current");
            Directory.CreateDirectory(none);
            // A root element without attributes counts as having no version.
            File.WriteAllText(Path.Combine(none, Files.DefinitionUserSettingsFileName), "<UserSettings />");
            WriteInit(old, "3.9.0.0");
            WriteInit(current, "7.2.0.0");

            var dialogs = WithDialogs(f => "buttonCancel", () =>
            {
                foreach (string dir in new[] { none, old, current })
                {
                    Assert.Equal(UpdateIntention.NotRequired, CompatibilityUpdate.Check(dir, "DEFAULT_JOB"));
                }
            });

            // None of the three folders may bring up a dialog.
            Assert.Empty(dialogs);
        }

        [Fact]
        public void VersionIsReadFromTheBackupWhenTheMainFileIsBroken()
        {
            WriteInit(Path.Combine(m_Dir, "backup"), "7.1.5.0");
            File.WriteAllText(Path.Combine(m_Dir, Files.DefinitionUserSettingsFileName), "<UserSettings");

            UpdateIntention intention = UpdateIntention.NotRequired;
            var dialogs = WithDialogs(f => "buttonCancel", () => intention = CompatibilityUpdate.Check(m_Dir, "DEFAULT_JOB"));

            Assert.Equal(UpdateIntention.Rejected, intention);
            Assert.StartsWith("Settings version 7.1.5.0 ", Assert.Single(dialogs).Value["$this"]);
        }

        [Fact]
        public void UpdatesRunAgainInTheSameProcess()
        {
            var jobs = new[] { Path.Combine(m_Dir, "a"), Path.Combine(m_Dir, "b") };

            var dialogs = WithDialogs(f => "buttonUpgrade", () =>
            {
                foreach (string job in jobs)
                {
                    WriteInit(job, "6.2.0.0");
                    Assert.Equal(UpdateIntention.Required, CompatibilityUpdate.Check(job, "DEFAULT_JOB"));
                    CompatibilityUpdate.ApplyUpdates();
                }
            });

            // Two dialogs for each job show that the second update runs in full, just like the
            // first.
            Assert.Equal(4, dialogs.Count);
        }
    }
}
