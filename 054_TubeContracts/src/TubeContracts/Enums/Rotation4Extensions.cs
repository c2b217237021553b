/*
 * Combines quarter-turn rotations and converts a rotation to degrees.
 */
namespace TubeContracts.Enums
{
    public static class Rotation4Extensions
    {
        public static Rotation4 Add(this Rotation4 a, Rotation4 b)
        {
            // Adds the underlying numbers and keeps the low two bits, so sums wrap modulo 4:
            // underlying values 3 and 2 add to 5, and 5 & 3 gives 1.
            return (Rotation4)(((int)a + (int)b) & 0x3);
        }

        public static double ToDegrees(this Rotation4 r)
        {
            switch (r)
            {
                case Rotation4.Rotation90:
                    return 90.0;
                case Rotation4.Rotation180:
                    return 180.0;
                case Rotation4.Rotation270:
                    return 270.0;
                // Any value other than the 90, 180 and 270 members, including a number outside the
                // enum, maps to 0 degrees.
                default:
                    return 0.0;
            }
        }
    }

}
