/*
 * Migration to 4.20.0. Prepare creates a runtime subtype of nqUserSettings carrying four legacy
 * bool properties and maps the old type name to it, so that old files containing those elements
 * deserialize. Apply reads the settings, copies those four values into the NORMAL entry of a new
 * web viewing settings object, and writes that object to WebViewingSystemSettings.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using TubeSystem;

namespace TubeUpdate
{
    internal class Update4_20_0 : Update
    {
        /// <summary>
        /// Built in Prepare and used in Apply, so Prepare must run first.
        /// </summary>
        private Type newType;

        public Update4_20_0()
            : base(new Version(4, 20, 0))
        {
        }

        internal override void Prepare(CompatibilityInfo info)
        {
            var typeBuilder = nqClassExtender.CreateTypeBilder("nqUserSettingsUp", typeof(nqUserSettings), "MyDynamicAssembly");
            nqClassExtender.AddProperty(typeBuilder, "bLeftRightMirror", typeof(bool));
            nqClassExtender.AddProperty(typeBuilder, "bUpDownMirror", typeof(bool));
            nqClassExtender.AddProperty(typeBuilder, "bRotateLiveImage", typeof(bool));
            nqClassExtender.AddProperty(typeBuilder, "bInvertEncoderDirection", typeof(bool));

            newType = typeBuilder.CreateType();

            // Keys are type names as written in old XML. Dictionary.Add throws on a duplicate key,
            // so this relies on PrepareAllSettings creating a fresh map before each run.
            CustomXmlDeserializer.typeMap.Add(typeof(nqUserSettings).FullName, newType);
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqShape", typeof(nqShape));
            CustomXmlDeserializer.typeMap.Add("System.Collections.Generic.List`1[[TubeBase.nqShape]]", typeof(List <nqShape>));
        }

        internal override void Apply(CompatibilityInfo info)
        {
            var userSettings = nqSafeSerializationWrapper.DeserializeFromFile<nqUserSettings>(info.DirectoryPath, Files.DefinitionUserSettingsFileName, Files.DefinitionUserSettingsFileFormatCurrentVersion);
            
            var dictTypeMap = new System.Collections.Generic.Dictionary<string, Type>();
            dictTypeMap.Add(newType.Name, newType);

            var dictPropertMap = new System.Collections.Generic.Dictionary<string, string>();
            // Maps each legacy property name to its new name on the NORMAL setting.
            dictPropertMap.Add("bLeftRightMirror", "MirrorLeftRight");
            dictPropertMap.Add("bUpDownMirror", "MirrorUpDown");
            dictPropertMap.Add("bRotateLiveImage", "RotateLiveImage");
            dictPropertMap.Add("bInvertEncoderDirection", "InvertEncoderDirection");

            var systemSettings = new Brilato.Core.WebViewingSystemSettings();

            // Returns a delegate; no values are copied until it is invoked below.
            var copier = nqClassExtender.PropertyCopier(userSettings, systemSettings.Settings["NORMAL"], dictPropertMap, dictTypeMap);

            // An empty or whitespace key name falls back to NORMAL, the same entry that receives
            // the copied values.
            if (string.IsNullOrWhiteSpace(userSettings.WebViewingSettingKeyName))
            {
                userSettings.WebViewingSettingKeyName = "NORMAL";
            }

            copier();

            // The copied values are persisted only through this new file, written with
            // WriteThrough.
            CustomXmlSerializer.SerializeToFile(systemSettings, System.IO.Path.Combine(info.DirectoryPath, "WebViewingSystemSettings.xml"), 1, "WebViewingSettings", FileOptions.WriteThrough, MemberSerializationOptions.DontCare);
        }
    }
}
