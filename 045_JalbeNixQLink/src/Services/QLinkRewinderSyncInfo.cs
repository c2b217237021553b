/*
 * Holds one synchronisation point: a camera repeat, a repeat index, and a sync position shifted by
 * the configured offset, from which the repeat offset is derived.
 */
namespace JalbeNix.QLink.Services
{
    using JalbeNix.ServiceRegistry;
    using System;
    using TubeContracts;
    using TubeContracts.Configuration;
    using TubeContracts.Enums;
    using TubeContracts.Inspection;

    public class QLinkRewinderSyncInfo : IQLinkRewinderSyncInfo
	{
		public QLinkRewinderSyncInfo(int repeatCounterTotal, double cameraRepeat,
			int syncPositon, bool manual)
		{
			CameraRepeat = cameraRepeat;
			TubeScanRepeatIndex = repeatCounterTotal;
            // A manual sync or a zero offset keeps the given position. Otherwise the offset in
            // repeats is rounded up and added, so position 10 with 2.3 repeats becomes 13.
            if (manual || m_RewinderConfiguration.SynchronizationOffset == 0)
            {
                SyncPosition = syncPositon;
            }
			else
			{
                SyncPosition = syncPositon + (int)Math.Ceiling(m_RewinderConfiguration.SynchronizationOffset_repeats);
			}
		}

		public double RepeatOffset
		{
			// For camera repeat 15.5 and sync position 13, this gives 2.5.
			get { return CameraRepeat - SyncPosition; }
		}

		public int SyncPosition { get; }

		public double CameraRepeat { get; }
		public int TubeScanRepeatIndex { get; }

        private TubeContracts.Configuration.IQLinkRewinderSettings m_RewinderConfiguration
        {
            get
            {
                return ServiceExtensions.Settings[SettingsType.QLinkRewinder] as TubeContracts.Configuration.IQLinkRewinderSettings;
            }
        }
    }
}
