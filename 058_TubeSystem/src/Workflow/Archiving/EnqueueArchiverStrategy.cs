/*
 * Moves a roll's directory into a destination ticket system under a folder named after the order,
 * rewrites the roll ticket there, then deletes the source. CanArchive prepares the destination by
 * creating the ticket system folders and clearing any stale copy. Archive copies the data, stores
 * the ticket under a file lock and removes the source. Both methods hold an exclusive
 * "ArchiverMove" registration on the roll in the destination's lock folder and release it in
 * finally, so a roll that someone else holds is refused.
 */
using AuxiliaryFunctions.IO;
using NLog;
using System;
using System.IO;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.Archiving
{
	internal class EnqueueArchiverStrategy : BaseArchiverStrategy
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		public EnqueueArchiverStrategy(IDirectoryManager directoryManager) : base(directoryManager)
		{
		}

		public override bool Archive(IRollTicket roll, string destDir)
		{
			string absoluteDirectory = roll.AbsoluteDirectory;
			string path = Files.MakeSafeFileName(roll.OrderID);
			// The destination is destDir\<safe order id>\<source folder name>; for example, source
			// C:\a\R1 with an order id that needs no sanitizing, say 7, gives destDir\7\R1.
			string destDirectory = Path.Combine(destDir, path, Path.GetFileName(absoluteDirectory));
			RollUserList rollUserList = new RollUserList(Path.Combine(destDir, AuxiliaryFunctions.IO.Directories.PathTicketLocks), roll.RollUniqueID);
			if (!rollUserList.RegisterExclusive("ArchiverMove"))
			{
				log.Info("Couldn't lock roll {2} for ticket move from {0} to {1}: {3}", roll.AbsoluteDirectory, destDirectory, roll.RollUniqueID, rollUserList.LockingUser);
				return false;
			}
			try
			{
				if (!Copy(absoluteDirectory, destDirectory))
				{
					return false;
				}
				// The ticket goes into the destination's subfolder for the roll's current state
				// and is named after the source folder with an .item extension.
				string ticketFullPath = Path.Combine(destDir, roll.State.GetTicketSubfolder(), Path.GetFileName(absoluteDirectory) + ".item");
				// Repoints the ticket at the copied folder under the order's folder rather than at
				// the source.
				roll.RelativeDirectory = Path.Combine("..\\..\\", path, Path.GetFileName(absoluteDirectory));
				using (FileLock fileLock = new FileLock(ticketFullPath))
				{
					if (!fileLock.IsLocked)
					{
						log.Info("Couldn't lock roll {0} ({1})", roll.RollUniqueID, ticketFullPath);
						return false;
					}
					ArchivingSettingExtensions.StoreTicket(roll, ticketFullPath);
				}
				// The source is deleted only after the ticket is stored; a failed delete still
				// returns true because the archive copy is complete, and the leftover files need
				// manual cleanup.
				try
				{
					m_directoryManager.Delete(absoluteDirectory);
				}
				catch (Exception ex)
				{
					log.Error(ex, "Unable to delete {0} after archiving it. Please manually delete rest of folder!", absoluteDirectory);
				}
				return true;
			}
			finally
			{
				rollUserList.Unregister("ArchiverMove");
			}
		}

		public override bool CanArchive(IRollTicket roll, string destDir)
		{
			if (!Directory.Exists(destDir))
			{
				log.Info("Dest directory must exist {0}", destDir);
				return false;
			}
			// A state without a ticket subfolder has nowhere to store its ticket in the
			// destination.
			if (roll.State.GetTicketSubfolder() == null)
			{
				log.Info("Tickets in state {0} can't be archived.", roll.State);
				return false;
			}
			string path = Files.MakeSafeFileName(roll.OrderID);
			// This is the expected destination of the roll; if it equals the source, archiving
			// would copy the folder onto itself and then delete it.
			string text = Path.Combine(destDir, path, roll.FileNameWithoutExt);
			string absoluteDirectory = roll.AbsoluteDirectory;
			if (absoluteDirectory == text)
			{
				log.Info("Source and dest directory must not be the identical");
				return false;
			}
			if (!m_directoryManager.Exists(absoluteDirectory))
			{
				// Side effect: the ticket file is renamed to .error, so a check call can change
				// files on disk.
				ConvertToErrorTicket(roll);
				log.Info("Source directory {0} doesn't exist. Renaming Ticket to .error", absoluteDirectory);
				return false;
			}
			if (!CreateTicketSystem(destDir))
			{
				log.Warn("Couldn't create ticket system in destination directory {0}", destDir);
				return false;
			}
			RollUserList rollUserList = new RollUserList(Path.Combine(destDir, AuxiliaryFunctions.IO.Directories.PathTicketLocks), roll.RollUniqueID);
			if (!rollUserList.RegisterExclusive("ArchiverMove"))
			{
				log.Info("Couldn't lock roll {2} for ticket move from {0} to {1}: {3}", roll.AbsoluteDirectory, text, roll.RollUniqueID, rollUserList.LockingUser);
				return false;
			}
			try
			{
				// Clears a leftover destination copy so that Archive's copy starts from an empty
				// folder.
				return DeleteDirectory(text);
			}
			finally
			{
				rollUserList.Unregister("ArchiverMove");
			}
		}

		private static bool CreateTicketSystem(string directory)
		{
			// A failed folder does not stop the loop, so the remaining folders are still created;
			// any failure makes the result false.
			bool result = true;
			string[] ticketSystemDirectories = AuxiliaryFunctions.IO.Directories.TicketSystemDirectories;
			foreach (string path in ticketSystemDirectories)
			{
				string text = Path.Combine(directory, path);
				try
				{
					Directory.CreateDirectory(text);
				}
				catch (Exception ex)
				{
					log.Warn(ex, "Couldn't create directory {0}", text);
					result = false;
				}
			}
			return result;
		}
	}
}
