/*
 * Archives a roll by recursively deleting its directory, with no destination involved; CanArchive
 * accepts every roll.
 */
using NLog;
using System;
using System.IO;
using TubeContracts.QLink;

namespace TubeSystem.Workflow.Archiving
{
	internal class DeleteArchiverStrategy : BaseArchiverStrategy
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		public DeleteArchiverStrategy(IDirectoryManager directoryManger) : base(directoryManger)
		{
		}

		public override bool Archive(IRollTicket roll, string destDirectory)
		{
			string absoluteDirectory = roll.AbsoluteDirectory;
			try
			{
				m_directoryManager.Delete(absoluteDirectory);
				return true;
			}
			catch (DirectoryNotFoundException ex)
			{
				log.Info(ex, "Directory {0} doesn't exist. Assuming it was already removed.!", absoluteDirectory);
				return true;
			}
			catch (Exception ex2)
			{
				log.Error(ex2, "Unable to delete {0}. Will retry on next run!", absoluteDirectory);
				return false;
			}
		}

		public override bool CanArchive(IRollTicket roll, string destDirectory)
		{
			return true;
		}
	}
}
