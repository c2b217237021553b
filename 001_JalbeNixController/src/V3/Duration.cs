/*
 * Duration values occupy the low 8 bits, 0–255.
 */
namespace JalbeNix.Controller.V3
{
    enum Duration
    {
        MASK = (1 << 8) - 1
    }
}
