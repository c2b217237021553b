/*
 * Both methods return false whatever the ticket or destination, so no roll is ever archived.
 */
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.Archiving
{
	class NoArchiverStrategy : IArchiverStrategy
	{
		public bool Archive(IRollTicket roll, string destDirectory)
		{
			return false;
		}

		public bool CanArchive(IRollTicket roll, string destDirectory)
		{
			return false;
		}
	}
}
