/*
 * Migration to 5.5.0. It makes sure ScanModeInspectionSettings.xml contains a
 * REFLECTIVE_BRIGHTFIELD scan mode whose backing bar is flagged as angled. A missing entry is
 * created with geometry and encoder offsets taken from REFLECTIVE and with localized display
 * names; an existing entry only has its flag set. The result is written both to the job directory
 * and to its backup subfolder. No preparation is needed.
 */
using System;
using System.IO;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;

namespace TubeUpdate
{
    internal class Update5_5_0 : Update
    {
        public Update5_5_0()
            : base(new Version(5, 5, 0))
        {
        }

        internal override void Prepare(CompatibilityInfo info)
        {

        }

        internal override void Apply(CompatibilityInfo info)
        {
            var scanModeInspectionSettings = nqSafeSerializationWrapper.DeserializeFromFile<ScanModeInspectionSettings>(info.DirectoryPath, "ScanModeInspectionSettings.xml", 1);

            // Both branches set this to true, so the file is always rewritten.
            bool settingsCreated = false;

            // A new entry is seeded from the REFLECTIVE entry, so that entry is expected to be
            // present.
            if (!scanModeInspectionSettings.ContainsKey("REFLECTIVE_BRIGHTFIELD"))
            {
                var newSetting = new nqScanModeInspectionSetting();

                var reflectiveSettings = scanModeInspectionSettings["REFLECTIVE"];

                newSetting.PhysicalStripeHeight_mm = reflectiveSettings.PhysicalStripeHeight_mm;
                newSetting.HeightCompensationFactor = reflectiveSettings.HeightCompensationFactor;
                newSetting.GlobalStripeOffset = reflectiveSettings.GlobalStripeOffset;
                newSetting.StripeCamera_EncoderStripeOffset_pulses = reflectiveSettings.StripeCamera_EncoderStripeOffset_pulses;                

                // Matches the else branch, so the flag ends up true whether the entry was created
                // or already existed.
                newSetting.BackingBarIsAngled = true;

                // Display names are keyed by two-letter language codes.
                newSetting.Localizable = true;
                newSetting.Localization = new nqLocalization();
                newSetting.Localization.Add("nl", "glans (helder)");
                newSetting.Localization.Add("es", "BRILLANTE (CLARO)");
                newSetting.Localization.Add("it", "METALLIZZATO (LUMINOSO)");
                newSetting.Localization.Add("fr", "BRILLANT(CLAIR)");
                newSetting.Localization.Add("ja", "反射(明るい)");
                newSetting.Localization.Add("en", "REFLECTIVE (BRIGHT)");
                newSetting.Localization.Add("de", "GLANZ (HELL)");
                newSetting.Localization.Add("zh", "反光 (较亮)");

                scanModeInspectionSettings.Add("REFLECTIVE_BRIGHTFIELD", newSetting);

                settingsCreated = true;
            }
            else
            {
                // An existing entry keeps all its other values, so running this again changes
                // nothing further.
                scanModeInspectionSettings["REFLECTIVE_BRIGHTFIELD"].BackingBarIsAngled = true;

                settingsCreated = true;
            }


            if (settingsCreated)
            {
                CustomXmlSerializer.SerializeToFile(scanModeInspectionSettings, Path.Combine(info.DirectoryPath, "ScanModeInspectionSettings.xml"), 1, "ScanModeInspectionSettings", FileOptions.WriteThrough, MemberSerializationOptions.DontCare);

                // Creates the backup folder if needed before the copy is written there. Keeping
                // the backup in step with the main file matters because CompatibilityInfo falls
                // back to the backup when reading versions.
                Directory.CreateDirectory(info.DirectoryBackupPath);

                CustomXmlSerializer.SerializeToFile(scanModeInspectionSettings, Path.Combine(info.DirectoryBackupPath, "ScanModeInspectionSettings.xml"), 1, "ScanModeInspectionSettings", FileOptions.WriteThrough, MemberSerializationOptions.DontCare);
            }

        }
    }
}
