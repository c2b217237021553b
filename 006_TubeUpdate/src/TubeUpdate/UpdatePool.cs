/*
 * Ordered registry of migrations. IsUpdateRequired queries every update. ApplyUpdates runs the
 * Prepare step of each required update against a fresh type map, then each Apply, then
 * reinitialises the core and clears the map. Finally it re-evaluates the settings state.
 */
using System;
using System.Collections.Generic;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using TubeContracts.Structs;
using TubeSystem;

namespace TubeUpdate
{
    public static class UpdatePool
	{
		internal static bool IsUpdateRequired(Version version)
		{
			bool required = false;

			foreach (var u in updates)
			{
				// Using |= calls CheckRequired on every update rather than stopping at the first
				// true.
				required |= u.CheckRequired(version);
			}

			return required;
		}

		internal static void ApplyUpdates(CompatibilityInfo info)
		{
			PrepareAllSettings(info);

			ApplyAllSettings(info);
            
            // Refreshes State and VersionCurrent so the dialog shown afterwards reflects the
            // migrated files.
            info.CheckSettingsState();
        }

        /// <summary>
        /// List order is the order of execution, in ascending version.
        /// </summary>
        static List<Update> updates = new List<Update>()
        {
            new Update4_20_0(),
            new Update5_5_0(),
            new Update6_0_0(),
            new Update6_3_0(),
            new Update7_2_0()
        };

		private static void PrepareAllSettings(CompatibilityInfo info)
        {
			// A fresh map each run keeps the Add calls in Prepare from failing on keys left by an
			// earlier run.
			CustomXmlDeserializer.typeMap = new Dictionary<string, Type>();
            foreach (var u in updates)
			{
				if (u.IsRequired)
				{
					u.Prepare(info);
				}
			}
        }

        private static void ApplyAllSettings(CompatibilityInfo info)
		{
			foreach (var u in updates)
			{
				if (u.IsRequired)
				{
					u.Apply(info);
				}
			}

			// Runs while the legacy type mappings are still registered, and passes true only when
			// the default job is being processed; the map is cleared only afterwards.
			Core.ReInitFromDirectory(!info.LoadingArticle, false);

            CustomXmlDeserializer.typeMap = null;
        }        
    }    
}
