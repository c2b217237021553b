using System;
using System.Collections.Generic;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// This class is used to create send a collection of 8 bit masks in a database query
    /// this way we can achive 4 or more times speed gain on a query
    /// </summary>
    public abstract class FlagedMasksBase
    {
        /// <summary>
        /// Base for a collection of defect masks that can be enumerated and tested as a whole.
        /// </summary>
        public abstract Type UnderlyingType { get; }

        public abstract bool IsEmpty { get; }


        public abstract IEnumerable<DefectMask> AllMasks { get; }

        public abstract LaneType LaneMask { get; }

        /// <summary>
        /// Callers should rely on Count and IsEmpty rather than enumerating AllMasks, since those
        /// may be computed differently.
        /// </summary>
        public abstract int Count { get; }

        public abstract bool IsSet();

        public abstract bool IsSet(LaneType enabledLanesMask);
    }
}
