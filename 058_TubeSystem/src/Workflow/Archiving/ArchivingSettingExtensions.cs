/*
 * Extension helpers that turn an archiving setting into behavior: they pick a shared strategy
 * object for its mode, decide from a ticket's state time whether the delay has elapsed, and
 * compute the time left. StoreTicket writes a ticket back to disk as XML.
 */
using TubeSystem.Workflow.Archiving;
using System;
using System.IO;
using TubeSystem.Objects.Orders;
using JalbeNix.Serialization.Xml;
using JalbeNix.Serialization;

namespace TubeSystem.Workflow.Archiving
{
    public static class ArchivingSettingExtensions
    {
        /// <summary>
        /// One strategy per mode is created once, when the class is first used, and is shared by
        /// every setting that maps to that mode.
        /// </summary>
        static IArchiverStrategy s_move = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Move);
        static IArchiverStrategy s_enqueue = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Enqueue);
        static IArchiverStrategy s_delete = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Delete);
        static IArchiverStrategy s_Export = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Export);
        static IArchiverStrategy s_none = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.None);

        /// <summary>
        /// Creates an archiver instance based on <see cref="ArchivingMode" />
        /// </summary>
        /// <returns>null if mode is not supported</returns>
        internal static IArchiverStrategy GetArchiver(this ArchivingSetting me)
        {
            switch (me.Mode)
            {
                case ArchivingMode.Delete:
                    return s_delete;

                case ArchivingMode.Move:
                    return s_move;

                case ArchivingMode.Enqueue:
                    return s_enqueue;

                case ArchivingMode.Export:
                    return s_Export;

                // Any mode not listed above also falls through to the None strategy, so a strategy
                // object is returned in every case.
                case ArchivingMode.None:
                default:
                    return s_none;
            }
        }

        public static bool CanArchive(this ArchivingSetting me, RollTicket ticket, bool checkDate)
        {
            var span = DateTime.Now.Subtract(ticket.StateTime);
            // With checkDate false the result is true regardless of age; otherwise, with 3600
            // seconds configured and a state change 90 minutes ago, the span is 5400 s and 5400 >
            // 3600 gives true, while NEVER always gives false.
            return !checkDate || ((me.ArchiveAfterSeconds != ArchivingSetting.NEVER) && (span.TotalSeconds > me.ArchiveAfterSeconds));
        }

        public static TimeSpan? ArchiveIn(this ArchivingSetting me, RollTicket ticket)
        {
            if (me.ArchiveAfterSeconds == ArchivingSetting.NEVER)
                return null;

            var span = DateTime.Now.Subtract(ticket.StateTime);
            // Negative when overdue: 3600 s configured minus 5400 s elapsed gives minus 30
            // minutes; null stands for no timed archiving.
            return TimeSpan.FromSeconds(me.ArchiveAfterSeconds).Subtract(span);
        }

        /// <summary>
        /// Serializes and stores the ticket object.
        /// </summary>
        public static void StoreTicket(this TubeContracts.QLink.IRollTicket ticket, string fileName)
        {
            var ser = CustomXmlSerializer.Serialize(ticket, 1, "RollTicket", MemberSerializationOptions.DontCare);
            // WriteThrough asks the operating system to pass the writes through its cache to the
            // disk.
            ser.WriteToFile(fileName, FileOptions.WriteThrough);
        }
    }
}
