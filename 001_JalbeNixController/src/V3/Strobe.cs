/*
 * Setting bit 15 enables the strobe; clearing it disables the strobe.
 */
namespace JalbeNix.Controller.V3
{
    public enum Strobe
    {
        Disabled = 0x00,
        Enabled = 1 << 15,
    }

}
