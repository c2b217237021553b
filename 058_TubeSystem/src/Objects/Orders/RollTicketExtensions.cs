/*
 * Stores roll tickets as XML ".item" files under a "RollTicket" root. A roll state maps to its
 * queue folder. Tickets are written under a file lock, and an archived copy can be kept in the
 * ticket's own directory.
 */
using System;
using System.IO;
using AuxiliaryFunctions.IO;
using NLog;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using TubeContracts.QLink;

namespace TubeSystem.Objects.Orders
{
    public static class RollTicketExtensions
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// States without a queue folder, such as Archived, fall to the default and return null.
        /// </summary>
        public static string GetTicketSubfolder(this RollState state)
        {
            switch (state)
            {
                case RollState.InProduction:
                    return Directories.PathTicketQueueProduction;

                case RollState.Pending:
                    return Directories.PathTicketQueuePending;

                case RollState.Sealed:
                    return Directories.PathTicketQueueSealed;

                case RollState.Skipped:
                    return Directories.PathTicketQueueSkipped;

                case RollState.Deleted:
                    return Directories.PathTicketQueueDeleted;

                case RollState.Finished:
                    return Directories.PathTicketQueueFinished;

                default:
                    return null;
            }
        }

        public static void BackUpToDataDirectory(this IRollTicket roll)
        {
            // The clone is archived so the caller's ticket keeps its state. Its file name and
            // directory come from the archived copy.
            var archived = roll.Clone();
            archived.ChangeState(RollState.Archived);
            var file = archived.GetCorrectedItemFile(((IRollTicketInfo) archived).AbsoluteDirectory);
            try
            {
                // An existing file is deleted first so the write replaces it. Any failure is only
                // logged, and the caller gets no signal.
                if (file.Exists)
                    file.Delete();
                CustomXmlSerializer.WriteToFile(CustomXmlSerializer.Serialize(archived, 1, "RollTicket", MemberSerializationOptions.DontCare), file.FullName, FileOptions.WriteThrough);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Could not archive roll ticket to data directory");
            }
        }


        public static bool WriteToDirectory(this IRollTicket roll, FileInfo targetFile, bool ignoreLock)
        {
            using (var fl = new FileLock(targetFile))
            {
                // ignoreLock allows writing without holding the lock.
                if (fl.IsLocked || ignoreLock)
                {
                    CustomXmlSerializer.WriteToFile(CustomXmlSerializer.Serialize(roll, 1, "RollTicket", MemberSerializationOptions.DontCare), targetFile.FullName, FileOptions.WriteThrough);
                    return true;
                }

                // Without the lock, the content is saved beside the target with an ".error"
                // extension and an exception follows, so the method either returns true or throws.
                CustomXmlSerializer.WriteToFile(CustomXmlSerializer.Serialize(roll, 1, "RollTicket", MemberSerializationOptions.DontCare), Path.ChangeExtension(targetFile.FullName, ".error"), FileOptions.WriteThrough);
                throw new IOException($"Could not lock for roll with name: {roll}");
            }
        }

        public static FileInfo GetCorrectedItemFile(this IRollTicket roll, string root)
        {
            // The ".item" extension is appended to the corrected name without its extension, under
            // root.
            return new FileInfo(Path.Combine(root, ((IRollTicketInfo) roll).CorrectedFileNameWithoutExt) + ".item");
        }
    }
}
