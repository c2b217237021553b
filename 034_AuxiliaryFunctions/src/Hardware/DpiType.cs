/*
 * Enumerates DPI kinds with fixed numeric values 0, 1 and 2.
 */
namespace AuxiliaryFunctions.Hardware
{
    public enum DpiType { EFFECTIVE = 0, ANGULAR = 1, RAW = 2 };
}
