/*
 * Reports whether an auto-waste mode works on the whole web: ShortcutWebWaste and SkippingWebWaste
 * give true, and every other value, Off included, gives false.
 */
namespace TubeContracts.Configuration
{
    public static class AutoWasteModeExtension
    {
        public static bool IsWebMode(this AutoWasteMode me)
        {
            if (me == AutoWasteMode.ShortcutWebWaste ||
                me == AutoWasteMode.SkippingWebWaste)
                return true;
            return false;
        }
    }
}
