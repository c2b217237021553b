using System;
using System.Collections.Generic;

namespace TubeSystem.Objects
{
    /// <summary>
    /// A combination of lane errors with same defect position
    /// </summary>
    public class RepeatError
    {
        public readonly double DefectPosition;
        /// <summary>
        /// The comparer orders by position and then by lane, so adding a second error with the same
        /// position and lane is ignored as a duplicate.
        /// </summary>
        private SortedSet<LaneError> laneErrors = new SortedSet<LaneError>(new LaneErrorComparer());

        /// <summary>
        /// Constructs RepeatError
        /// </summary>
        /// <param name="defectPosition">The position of all defects related to this error</param>
        /// <param name="err">The first lane error to be added</param>
        public RepeatError(double defectPosition, LaneError err)
        {
            this.DefectPosition = defectPosition;
            laneErrors.Add(err);
        }

        /// <summary>
        /// Adds a lane error with same position
        /// </summary>
        /// <param name="error">The lane error to add</param>
        public void Add(LaneError error)
        {
            laneErrors.Add(error);
        }

        /// <summary>
        /// Indicates wether this error is accepted or not
        /// </summary>
        public bool Accepted
        {
            get
            {
                // This returns true when no lane error is held; it is false as soon as any one
                // error is not accepted.
                foreach (LaneError error in laneErrors)
                {
                    if (!error.Accepted)
                        return false;
                }
                return true;
            }
        }

        class LaneErrorComparer : Comparer<LaneError>
        {
            public override int Compare(LaneError x, LaneError y)
            {
                int comparePosition = x.DefectPosition.CompareTo(y.DefectPosition);
                if (comparePosition == 0)
                {
                    // The lanes are compared only when the positions are equal.
                    return x.Lane.CompareTo(y.Lane);                    
                }
                return comparePosition;
            }
        }
    }
}
