using System;

namespace TubeContracts.QLink
{
    /// <summary>
    /// Processing state of a lane, a fragment or a surface
    /// </summary>
    [Flags]
    public enum LaneProcessingState
    {

        #region Single states

        /// <summary>
        /// A surface - size is OK (cannot have a defect)
        /// </summary>
        OK = 0x00000004,

        /// <summary>
        /// A waste - cannot have a defect
        /// </summary>
        Waste = 0x00000002,

        /// <summary>
        /// Default not processed state 
        /// </summary>
        NoDefect = 0x00000000,

        /// <summary>
        /// A defective surface ( under-min-OK, over-max-OK, defect area )
        /// It is NOT a legal state for a waste ( use NoDefect instead )
        /// </summary>
        Defective = 0x00000001,

        /// <summary>
        /// The processing mode is overriden by user
        /// </summary>
        Overriden = 0x00000800,

        #endregion

        #region Combined states

        /// <summary>
        /// Considered defective (for Q-LINK device)
        /// </summary>
        HasDefect = Defective,

        /// <summary>
        /// Flag for overriden filters
        /// </summary>
        OverridenOk = Overriden | OK,

        /// <summary>
        /// Flag for overriden filters
        /// </summary>
        OverridenWaste = Overriden | Waste,

        /// <summary>
        /// Flag for overriden filters
        /// </summary>
        OverridenNoDefect = Overriden | NoDefect,

        /// <summary>
        /// State is not processed from last defective fragment
        /// </summary>
        Post = NoDefect,

        /// <summary>
        /// State is not processed from first defect fragment
        /// </summary>
        Pre = NoDefect,

        /// <summary>
        /// State has no defect between pre- and post-fragments
        /// </summary>
        Between = NoDefect,

        #endregion

        #region Multi states

        /// <summary>
        /// Flags array for combined states
        /// </summary>
        LaneStateFlags = Defective | Waste | OK,

        /// <summary>
        /// Flags array for processed states
        /// </summary>
        ProcessedStateFlags = Defective | Waste | OK | Overriden,

        /// <summary>
        /// Flags array for defect states
        /// </summary>
        DefectStateFlags = Defective | Waste | OK | NoDefect,

        #endregion
    }
    /// <summary>
    /// Flag tests on LaneProcessingState; every state shares the NoDefect value of 0, which has no
    /// bits set.
    /// </summary>
    public static class LaneProcessingStateExtensions
    {
        public static bool IsOverriden(this LaneProcessingState me)
        {
            // "> 0" works because every flag is positive, so any set bit gives a nonzero value.
            return (me & LaneProcessingState.Overriden) > 0;
        }

        public static bool IsDevective(this LaneProcessingState me)
        {
            return (me & LaneProcessingState.Defective) > 0;
        }

        public static bool IsWaste(this LaneProcessingState me)
        {
            return (me & LaneProcessingState.Waste) > 0;
        }

        public static bool IsOK(this LaneProcessingState me)
        {
            return (me & LaneProcessingState.OK) > 0;
        }

        /// <summary>
        /// Cycles NoDefect → OK → Defective → Waste → OK, keeping the Overriden bit untouched.
        /// </summary>
        public static LaneProcessingState GetNextState(this LaneProcessingState me)
        {
            // Defective is checked first, so a value carrying several flags moves by its Defective
            // bit.
            if (me.IsDevective())
            {
                me &= ~LaneProcessingState.Defective;
                me |= LaneProcessingState.Waste;
            }
            else if (me.IsWaste())
            {
                me &= ~LaneProcessingState.Waste;
                me |= LaneProcessingState.OK;
            }
            else if (me.IsOK())
            {
                me &= ~LaneProcessingState.OK;
                me |= LaneProcessingState.Defective;
            }
            else
            {
                // This branch is reached only with none of the three bits set, e.g. NoDefect or
                // OverridenNoDefect.
                me |= LaneProcessingState.OK;
            }

            return me;
        }
    }
}
