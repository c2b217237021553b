using TubeContracts.QLink;

namespace TubeSystem.Workflow.Archiving
{
    /// <summary>
    /// One strategy exists per way of archiving. The context supplies the destination directory.
    /// </summary>
    public interface IArchiverStrategy
    {
        /// <summary>
        /// Check whether the current archiving strategy can successfully copy the files
        /// </summary>
        /// <param name="roll"></param>
        /// <param name="destDirectory"></param>
        /// <returns></returns>
        bool CanArchive(IRollTicket roll, string destDirectory);

        /// <summary>
        /// Returns true if the roll has been successfully archived
        /// </summary>
        /// <param name="roll"></param>
        /// <returns></returns>
        bool Archive(IRollTicket roll, string destDirectory);
    }
}
