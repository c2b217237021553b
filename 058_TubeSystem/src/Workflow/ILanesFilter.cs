using System.Collections.Generic;
using TubeContracts.QLink;

namespace TubeSystem.Workflow
{
    /// <summary>
    /// Interface to provide a roll and laned which are loaded ready state and returns only intersted information.
    /// Furthermore the implementation needs to implement the direction of parsing the lanes as well!
    /// </summary>
    public interface ILanesFilter
    {
        /// <summary>
        /// The roll whose lanes are offered for loading.
        /// </summary>
        IRollTicket Roll { get; }
        /// <summary>
        /// When true, lanes are read in reverse order.
        /// </summary>
        bool LoadInverted { get;  }
        /// <summary>
        /// Each item pairs a lane index with its processing state, so lanes can be skipped without
        /// shifting the indices of the remaining lanes.
        /// </summary>
        IEnumerable<(int, LaneProcessingState)> LanesToLoad { get; }
    }
}
