/*
 * Holds the settings snapshot for one repeat so that registration and inspection read consistent
 * values. The indexer fetches each settings type once from the shared settings logger and caches
 * it, so later reads in this instance return the same object. The other properties are filled by
 * the code that creates the snapshot.
 */
using System;
using System.Collections.Generic;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.Structs;
using CrashDiagnostic = JalbeNix.ServiceRegistry.CrashDiagnostic;
using ISettings = TubeContracts.Configuration.ISettings;

namespace TubeScan
{
	internal class RepeatSettings : IRepeatSettings
	{
		/// <summary>
		/// Store the snapshot of the settings in a dictionary
		/// </summary>
		private Dictionary<SettingsType, ISettings> m_Snapshots = new Dictionary<SettingsType, ISettings>();

		/// <summary>
		/// Shared by all instances and resolved by the first constructor that finds it unset.
		/// </summary>
		private static SettingsLogger s_SettingsLoggerService;

		public RepeatSettings()
		{
			if (s_SettingsLoggerService == null)
			{
				s_SettingsLoggerService = ServiceExtensions.Services[ServiceType.SettingsLogger] as
					SettingsLogger;
			}
		}

		/// <summary>
		/// Access to the snapshot settings
		/// </summary>
		/// <param name="t">type of the setting</param>
		public ISettings this[SettingsType t]
		{
			get
			{
				if (m_Snapshots.TryGetValue(t, out ISettings setting))
				{
					return setting;
				}
				else
				{
					var res = s_SettingsLoggerService.GetSnapshot(t);
					// Only non-null snapshots are cached; a type the logger cannot snapshot throws
					// on every request.
					if (res != null)
					{
						m_Snapshots[t] = res;
					}
					else
					{
						throw new InvalidOperationException($"Requested not cloneable setting {t}");
					}

					return res;
				}
			}
		}

		/// <summary>
		/// Flag if inspection is enabled at the time of snapshot
		/// </summary>
		public bool InspectionEnabled { get; set; }

		public ILane[] Lanes { get; set; }

		public IWebLane[] WebLanes { get; set; }

		public uint DisabledLanesMask { get; set; }

		public IReferenceRepeatInfo ReferenceImageInfo { get; set; }

		public IRollTicket RollTicket { get; set; }
	}
}
