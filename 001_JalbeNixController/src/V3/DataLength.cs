/*
 * Defines an integer enum holding one bit mask covering the low ten bits.
 */
namespace JalbeNix.Controller.V3
{
    public enum DataLength : int
    {
        /// <summary>
        /// ANDing a value with this mask keeps bits 0–9, giving 0 to 1023.
        /// </summary>
        DataLengthMask = 0b_0000_0011_1111_1111
    }
}
