/*
 * Archiving settings that map every roll state to deletion. The indexer returns one of two fixed
 * settings: rolls in SimulatedMachined are deleted after one day (86400 seconds), and all other
 * states after seven days (604800 seconds).
 */
using System;
using TubeContracts.QLink;
using TubeSystem.Workflow.Archiving;

namespace TubeSystem.Workflow.Archiving
{
	class RewinderArchivingSettings : ArchivingSettings
	{
		private ArchivingSetting rewinderArchiving = new ArchivingSetting()
		{
			ArchiveAfterSeconds = (uint)TimeSpan.FromDays(1).TotalSeconds,
			Mode = ArchivingMode.Delete
		};

		private ArchivingSetting rewinderErrorSetting = new ArchivingSetting()
		{
			ArchiveAfterSeconds = (uint)TimeSpan.FromDays(7).TotalSeconds,
			Mode = ArchivingMode.Delete
		};

		public RewinderArchivingSettings() : base()
		{
		}

		public override ArchivingSetting this[RollState index]
		{
			get
			{
				switch (index)
				{
					case RollState.SimulatedMachined:
					{
						return this.rewinderArchiving;
					}
					default:
					{
						return rewinderErrorSetting;
					}
				}
			}
		}
	}
}
