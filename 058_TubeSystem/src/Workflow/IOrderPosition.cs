using System.Collections.ObjectModel;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;
using IRollTicket = TubeContracts.QLink.IRollTicket;
// ReSharper disable All

namespace TubeSystem.Workflow
{
    /// <summary>
    /// Provide all information of an orderposition to the machine.
    /// The information have to be queried when known to the userinterface and have to be changed in the system
    /// for the next roll.
    /// </summary>
    public interface IOrderPosition
    {
        /// <summary>
        /// Article and Template name for the current roll
        /// </summary>
        string ArticleDescription { get; set; }

        /// <summary>
        /// Together with TemplateName, this identifies what is printed for the position.
        /// </summary>
        string ArticleID { get; set; }

        string TemplateName { get; set; }

        /// <summary>
        /// How many rolls have been added already
        /// </summary>
        int CurrentRollCount { get; }

        /// <summary>
        /// The directory to store all artifacts in - pictures and such whcih are of interest for 
        /// the specified position
        /// </summary>
        string Directory { get; set; }

        /// <summary>
        /// False until AddRoll has been called at least once. CurrentRollCounter should not be
        /// relied on before then.
        /// </summary>
        bool HasRoll { get; }

        /// <summary>
        /// Positions in the line currently
        /// </summary>
        int Index { get; }


        /// <summary>
        /// Provide a valid pdf reference for the specified position
        /// </summary>
        string[] PdfReference { get; set; }


        /// <summary>
        /// With/Without diecut
        /// </summary>
        string DieCut { get; set; }

        /// <summary>
        /// All counters for individual rolls
        /// Limit to 32 rolls currently - defined in the Artwork.XML for x-ray scan front counts
        /// </summary>
        ObservableCollection<RollNetCounter> RollCounters { get; }

        /// <summary>
        /// The current rollnetcounter based on the index - through the indirection,
        /// we provide some security on implementation detaisl
        /// </summary>
        IRollNetCounter CurrentRollCounter { get; }

        /// <summary>
        /// The flag decides whether labels in stretches where inspection was off count as bad or
        /// are left out of the bad count. Passing a different value changes the totals for the
        /// roll.
        /// </summary>
        void AddRoll(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff);
    }
}
