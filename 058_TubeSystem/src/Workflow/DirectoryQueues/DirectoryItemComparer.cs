/*
 * Orders roll tickets by RollUniqueID. A null ticket sorts before any non-null one, and two nulls
 * compare as equal.
 */
using System.Collections.Generic;
using TubeContracts.QLink;

namespace TubeSystem.Workflow.DirectoryQueues
{
    class DirectoryItemComparer : IComparer<IRollTicket>
    {
        public int Compare(IRollTicket x, IRollTicket y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null)
                return -1;
            else if (y == null)
                return 1;
            else
                return x.RollUniqueID.CompareTo(y.RollUniqueID);
        }
    }
}
