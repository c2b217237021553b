// Stand-in for the MIL .NET identifier and integer types (Matrox.MatroxImagingLibrary): plain
// 64-bit values with the conversions JalbeNix.MxLib's code writes (MIL_INT sorts, for Array.Sort).
using System;

namespace Matrox.MatroxImagingLibrary
{
    public struct MIL_ID
    {
        private readonly long m_Value;

        private MIL_ID(long value)
        {
            m_Value = value;
        }

        public static implicit operator MIL_ID(long value) => new MIL_ID(value);

        public static implicit operator long(MIL_ID id) => id.m_Value;
    }

    public struct MIL_INT : IComparable<MIL_INT>
    {
        private readonly long m_Value;

        private MIL_INT(long value)
        {
            m_Value = value;
        }

        public static implicit operator MIL_INT(long value) => new MIL_INT(value);

        public static explicit operator MIL_INT(double value) => new MIL_INT((long)value);

        public static implicit operator long(MIL_INT value) => value.m_Value;

        public static explicit operator int(MIL_INT value) => (int)value.m_Value;

        public int CompareTo(MIL_INT other) => m_Value.CompareTo(other.m_Value);
    }
}
