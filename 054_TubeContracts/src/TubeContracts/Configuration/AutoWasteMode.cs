/*
 * Lists the auto-waste modes. Each Description is the text EnumDescriptionTypeConverter returns
 * when a value is converted to string, so editing a label changes what is displayed while renaming
 * a member does not.
 */
using System.ComponentModel;
using TubeContracts.Converter;

namespace TubeContracts.Configuration
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum AutoWasteMode
    {
        [Description("No Auto Waste")]
        Off,
        [Description("Normal (Lane)")]
        Normal,
        [Description("Reduced viewing (Web)")]
        ShortcutWebWaste,
        [Description("Skip, if all lanes bad (Lane)")]
        SkippingAllLanesWaste,
        [Description("Skip, if any lane bad (Web)")]
        SkippingWebWaste
    }
}
