/*
 * Mutable pairing of a numeric hardware constant with a display name.
 */
namespace JalbeNix.Vision.Data
{
    public class HardwareDefinitionEntry
    {
        public int HardwareConstant { get; set; }
        public string DisplayName { get; set; }
    }
}
