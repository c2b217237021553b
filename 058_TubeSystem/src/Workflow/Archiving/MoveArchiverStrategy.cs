/*
 * Archives by exporting the roll to the destination and then deleting the source, reusing Exporter
 * for the copy. CanArchive checks that the destination exists, that source and target differ and
 * that the source exists, and renames the ticket to .error when the source is missing. It then
 * clears any previous copy at the target.
 */
using NLog;
using System;
using System.IO;
using TubeContracts.QLink;

namespace TubeSystem.Workflow.Archiving
{
	internal class MoveArchiverStrategy : BaseArchiverStrategy
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		private Exporter m_Exporter;

		public MoveArchiverStrategy(IDirectoryManager directoryManager) : base(directoryManager)
		{
			m_Exporter = new Exporter(directoryManager);
		}

		public override bool Archive(IRollTicket roll, string destDir)
		{
			string absoluteDirectory = roll.AbsoluteDirectory;
			if (m_Exporter.Archive(roll, destDir))
			{
				try
				{
					// This runs only after a successful export; a failed delete is logged but
					// still reports success because the data is already copied.
					m_directoryManager.Delete(absoluteDirectory);
				}
				catch (Exception ex)
				{
					log.Error(ex, "Unable to delete {0} after archiving it. Please manually delete rest of folder!", absoluteDirectory);
				}
				return true;
			}
			return false;
		}

		public override bool CanArchive(IRollTicket roll, string destDir)
		{
			if (!Directory.Exists(destDir))
			{
				log.Info("Dest directory must exist: {0}", destDir);
				return false;
			}
			string path = AuxiliaryFunctions.IO.Files.MakeSafeFileName(roll.OrderID);
			string text = Path.Combine(destDir, path, roll.FileNameWithoutExt);
			string absoluteDirectory = roll.AbsoluteDirectory;
			if (absoluteDirectory == text)
			{
				log.Info("Source and dest directory must not be the identical");
				return false;
			}
			if (!m_directoryManager.Exists(absoluteDirectory))
			{
				ConvertToErrorTicket(roll);
				log.Info("Source directory {0} doesn't exist.", absoluteDirectory);
				return false;
			}
			return DeleteDirectory(text);
		}
	}
}
