namespace TubeContracts.Rollmap
{
    /// <summary>
    /// Bookmarks of where inspection was switched on and off along a roll.
    /// </summary>
    public interface IDefectBookmarksData
    {
        /// <summary>
        /// Sets whether bookmark positions count in the reverse direction.
        /// </summary>
        bool ReverseDirection { get; set; }

        void AddNewInspectionOnEntry(double onBookmarkPosition);

        void AddNewInspectionOffEntry(double offBookmarkPosition);

        /// <summary>
        /// Deletes all existing defect information
        /// Proves NotInspected by default, may be overwritten by parameter
        /// </summary>
        void Clear(bool leavetNotInspected = true);
    }
}
