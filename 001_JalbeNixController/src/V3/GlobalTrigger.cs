/*
 * Clearing bit 10 enables the trigger; setting it disables it.
 */
namespace JalbeNix.Controller.V3
{
    public enum GlobalTrigger
    {
		Enabled = 0x00,
		Disabled = 1 << 10
    }
}
