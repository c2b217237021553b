/*
 * Four quarter-turn rotations; ordinal times 90 gives degrees, e.g. Rotation180 is 2.
 */
namespace TubeContracts.Enums
{
    public enum Rotation4
    {
        RotationNone,
        Rotation90,
        Rotation180,
        Rotation270
    }
}
