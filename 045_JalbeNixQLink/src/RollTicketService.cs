/*
 * Tracks the roll ticket most recently loaded by storage and the one before it. Initialize
 * resolves the storage service and subscribes to RollLoad; Initialized is true once storage is
 * found, so a call before that retries.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.QLink;


namespace JalbeNix.QLink
{
	public class RollTicketService : IInitializableService, IRollTicketService
	{
		public IRollTicket Current { get; private set; } = TubeSystem.Objects.Orders.RollTicket.Empty;

		public IRollTicket Last { get; private set; } = TubeSystem.Objects.Orders.RollTicket.Empty;

		private IStorageService m_StorageService;

		public RollTicketService()
		{
			this.Register();
 		}

		public bool Initialized => m_StorageService != null;

		public ServiceType ServiceType => ServiceType.RollTicket;

		public void Initialize()
		{
			if (Initialized)
				return;
			m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

			if (Initialized)
			{
				m_StorageService.RollLoad += OnRollChanged;
			}
		}

		private void OnRollChanged(TubeContracts.IO.IStorage rollStorage)
		{
			// The previous ticket is kept before Current is replaced with the one in the event
			// info.
			Last = Current;
			var info = rollStorage.Info as TubeSystem.Objects.Storage.RollStorageEventArgs;
			Current = info.RollTicket;
		}
	}
}
