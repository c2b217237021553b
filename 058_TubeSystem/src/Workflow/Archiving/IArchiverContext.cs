using System;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.Archiving
{
    /// <summary>
    /// Applies the archive configuration, including ages and mode, to one roll at a time.
    /// </summary>
    public interface IArchiverContext
    {
        /// <summary>
        /// Returns false if the roll was not archived. Call CanArchive first to avoid partial work.
        /// </summary>
        bool Archive(RollTicket roll);

        /// <summary>
        /// Examines the given roll and checks whether it can be archived - 
        /// This e.g. checks the existance of any destination pathes as well as whether the
        /// roll number is satisfying the archiving thresholds
        /// </summary>
        /// <param name="roll"></param>
        /// <param name="checkDate"></param>
        /// <returns></returns>
        bool CanArchive(RollTicket roll, bool checkDate = true);

        /// <summary>
        /// Provides complete retrieval of the current archiving status and configuration,
        /// including minimum and maximum age of archiving as well as the mode
        /// returned in the order:
        /// Minimum Age, Maximum Age, Mode
        /// </summary>
        /// <param name="roll"></param>
        /// <returns></returns>
        (TimeSpan? min_age, TimeSpan? max_age, ArchivingMode mode) 
                GetArchivingInfo(RollTicket roll);
    }
}
