using System;
using System.Collections.Generic;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Lane bit mask where bit n stands for lane n (up to 64 lanes). A single ulong, so it keeps its
    /// 8 bytes in the packed binary headers.
    /// </summary>
    public struct LaneType : IEquatable<LaneType>
    {
        private ulong m_Lanes;

        public static readonly LaneType None = 0;
        public static readonly LaneType NONE = 0;
        public static readonly LaneType NO_LANES = 0;

        /// <summary>
        /// Every lane of a 32 bit lane selection.
        /// </summary>
        public static readonly LaneType All = uint.MaxValue;

        /// <summary>
        /// The lowest lane bit.
        /// </summary>
        public static readonly LaneType LANE_INNER = 1;

        public static readonly LaneType MaxValue = ulong.MaxValue;

        /// <summary>
        /// Mask with only the bit of the given lane set.
        /// </summary>
        public static LaneType Get(int lane)
        {
            return 1UL << lane;
        }

        public bool IsEmpty => m_Lanes == 0;

        /// <summary>
        /// Indices of the set lanes, lowest first.
        /// </summary>
        public IEnumerable<int> SetLanes => GetSetLanes(m_Lanes);

        public bool IsSet(int lane)
        {
            return (m_Lanes & (1UL << lane)) != 0;
        }

        public void Set(int lane)
        {
            m_Lanes |= 1UL << lane;
        }

        public void Clear(int lane)
        {
            m_Lanes &= ~(1UL << lane);
        }

        private static IEnumerable<int> GetSetLanes(ulong lanes)
        {
            for (int lane = 0; lanes != 0; ++lane, lanes >>= 1)
            {
                if ((lanes & 1) != 0)
                {
                    yield return lane;
                }
            }
        }

        public static implicit operator LaneType(ulong lanes) => new LaneType { m_Lanes = lanes };
        public static explicit operator ulong(LaneType lanes) => lanes.m_Lanes;

        public static LaneType operator |(LaneType l, LaneType r) => l.m_Lanes | r.m_Lanes;
        public static LaneType operator &(LaneType l, LaneType r) => l.m_Lanes & r.m_Lanes;
        public static LaneType operator ^(LaneType l, LaneType r) => l.m_Lanes ^ r.m_Lanes;
        public static LaneType operator ~(LaneType l) => ~l.m_Lanes;
        public static bool operator ==(LaneType l, LaneType r) => l.m_Lanes == r.m_Lanes;
        public static bool operator !=(LaneType l, LaneType r) => l.m_Lanes != r.m_Lanes;

        public bool Equals(LaneType other) => m_Lanes == other.m_Lanes;
        public override bool Equals(object obj) => obj is LaneType other && Equals(other);
        public override int GetHashCode() => m_Lanes.GetHashCode();

        /// <summary>
        /// Writes the 8 mask bytes to dest and returns the number of bytes written.
        /// </summary>
        public unsafe int Write(byte* dest)
        {
            *(ulong*)dest = m_Lanes;
            return sizeof(ulong);
        }
    }
}
