using System;

namespace TubeSystem.Objects
{
    /// <summary>
    /// Contains filter values for a defect query. 
    /// The Value gives the values of the bits in the max|Height array element.
    /// </summary>
    [Flags]
    public enum DefectSearchTypes
    {
        NotAccepted = 1, //Teached out defect
        Accepted = 2, //Defects which was accepted by configuration
        Waste = 4, //Defect not teached out, only for optical debug
        /// <summary>
        /// 1 + 2 + 4 = 7, which covers every search flag.
        /// </summary>
        All = NotAccepted + Accepted + Waste, //Union of the values: NotAccepted, Accepted, Waste
    }

    [Flags]
    public enum LaneState
    {
        /// <summary>
        /// Zero means no flag is set, so test it with equality rather than HasFlag.
        /// </summary>
        Normal = 0,
        UserDisabled = 1 << 0,
        UserSelected = 1 << 1,
    }

    public enum LocationKind { Local, Remote, Unknown }
}
