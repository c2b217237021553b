/*
 * Base for the archiving strategies. Subclasses decide whether and how a roll ticket's directory
 * is archived. This class wraps the injected directory manager in copy and delete helpers that log
 * failures and return false instead of throwing. It also renames a ticket to an error file when
 * its data is gone.
 */
using AuxiliaryFunctions.IO;
using NLog;
using System;
using System.IO;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.Archiving
{
	internal abstract class BaseArchiverStrategy : IArchiverStrategy
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		protected IDirectoryManager m_directoryManager;

		public abstract bool Archive(IRollTicket roll, string destDir);

		public abstract bool CanArchive(IRollTicket roll, string destDir);

		public BaseArchiverStrategy(IDirectoryManager directoryManager)
		{
			m_directoryManager = directoryManager;
		}

		/// <summary>
		/// If the copy fails, the partly written destination is removed so a later attempt starts
		/// from nothing; a failure of that cleanup is only logged.
		/// </summary>
		protected bool Copy(string sourceDirectory, string destDirectory)
		{
			try
			{
				m_directoryManager.Copy(sourceDirectory, destDirectory);
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Can't copy {0} to directory {1}. Reverting...", sourceDirectory, destDirectory);
				try
				{
					m_directoryManager.Delete(destDirectory);
				}
				catch (Exception ex2)
				{
					log.Warn(ex2, "Couldn't clean dest directory after copy failed.", destDirectory);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// A missing directory counts as success; only a delete that throws returns false.
		/// </summary>
		protected bool DeleteDirectory(string destDirectory)
		{
			if (m_directoryManager.Exists(destDirectory))
			{
				try
				{
					m_directoryManager.Delete(destDirectory);
				}
				catch (Exception ex)
				{
					log.Warn(ex, "Couldn't clean dest directory before copy.", destDirectory);
					return false;
				}
			}
			return true;
		}

		protected void ConvertToErrorTicket(IRollTicket roll)
		{
			string path = Path.Combine(roll.DeserializedFrom, roll.FileNameWithoutExt);
			File.Move(path + ".item", path + ".error");
		}
	}
}
