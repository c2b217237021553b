/*
 * Copies a roll's directory to destDir\<safe order id>\<folder name> and leaves the source in
 * place. Before copying, it writes a clone of the ticket, marked Archived and with
 * RelativeDirectory ".", into the source folder, so the copy carries a ticket that points at its
 * own folder.
 */
using AuxiliaryFunctions.IO;
using System.IO;
using TubeContracts.QLink;

namespace TubeSystem.Workflow.Archiving
{
	class Exporter : BaseArchiverStrategy
	{
		public Exporter(IDirectoryManager directoryManager) : base(directoryManager)
		{
		}

		public override bool Archive(IRollTicket roll, string destDir)
		{
			// Working on a clone leaves the caller's ticket state and directory unchanged.
			IRollTicket rollTicket = roll.Clone();
			string absoluteDirectory = rollTicket.AbsoluteDirectory;
			string destDirectory = Path.Combine(destDir, Files.MakeSafeFileName(rollTicket.OrderID), Path.GetFileName(absoluteDirectory));
			rollTicket.RelativeDirectory = ".";
			rollTicket.ChangeState(RollState.Archived);
			ArchivingSettingExtensions.StoreTicket(rollTicket, Path.Combine(absoluteDirectory, Path.GetFileName(absoluteDirectory) + ".item"));
			return Copy(absoluteDirectory, destDirectory);
		}

		public override bool CanArchive(IRollTicket roll, string destDir)
		{
			string path = Files.MakeSafeFileName(roll.OrderID);
			string text = Path.Combine(destDir, path, roll.FileNameWithoutExt);
			string absoluteDirectory = roll.AbsoluteDirectory;
			if (absoluteDirectory == text)
			{
				return false;
			}
			if (!m_directoryManager.Exists(absoluteDirectory))
			{
				ConvertToErrorTicket(roll);
				return false;
			}
			return true;
		}
	}
}
