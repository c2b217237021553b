/*
 * Makes a temporary working copy of a roll ticket. It clones the ticket, copies its directory
 * under a destination directory, and stores the clone as an .item file below Directories.PathTemp.
 * Finish marks that copy finished and stores it again, so CopyStore must run first.
 */
using AuxiliaryFunctions.IO;
using NLog;
using System;
using System.IO;
using TubeContracts.QLink;
using TubeSystem.Workflow.Archiving;

namespace TubeSystem.Workflow
{
  public class RollTicketTempCopy
  {
    private static Logger log = LogManager.GetCurrentClassLogger();

    private IRollTicket? m_Copy = null;
    private string m_DestDirectory = string.Empty;

    public RollTicketTempCopy(string destDirectory)
    {
      m_DestDirectory = destDirectory;
    }

    public IRollTicket CopyStore(IRollTicket roll)
    {
      this.m_Copy = roll.Clone();

      // The ticket folder is DeserializedFrom joined with RelativeDirectory. The copy keeps the
      // folder's last name under m_DestDirectory, points DeserializedFrom at it and sets
      // RelativeDirectory to ".".
      string ticketDirectory = Path.GetFullPath(Path.Combine(roll.DeserializedFrom, roll.RelativeDirectory));
      string ticketFileName = Path.Combine(m_DestDirectory, Path.GetFileName(ticketDirectory));

      this.m_Copy.DeserializedFrom = ticketFileName;
      this.m_Copy.RelativeDirectory = ".";

      CopyDir.Copy(ticketDirectory, ticketFileName, true, false);


      string wfPath = Path.Combine(Directories.PathTemp, this.m_Copy.AbsoluteDirectory, this.m_Copy.FileNameWithoutExt + ".item");
      this.m_Copy.StoreTicket(wfPath);

      return this.m_Copy;
    }

    public void Finish()
    {
      try
      {
        // Same path as in CopyStore, so the stored copy is overwritten.
        string wfPath = Path.Combine(Directories.PathTemp, this.m_Copy.AbsoluteDirectory, this.m_Copy.FileNameWithoutExt + ".item");

        this.m_Copy.ChangeState(RollState.Finished);
        this.m_Copy.StoreTicket(wfPath);
      }
      catch (Exception e)
      {
        log.Warn(e, $"Could not remove roll file for {m_Copy.AbsoluteDirectory}");
      }
    }
  }
}
