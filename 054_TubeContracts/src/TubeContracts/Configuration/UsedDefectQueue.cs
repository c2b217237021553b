/*
 * Chooses between a list and a graphical defect queue. Each member passes a string and the
 * Translations type to LocalizedDescription, and EnumDescriptionTypeConverter is set as the
 * converter.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Configuration
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum UsedDefectQueue
    {
        [LocalizedDescription("LIST", typeof(Translations))]
        List,

        [LocalizedDescription("GRAPHICAL", typeof(Translations))]
        Graphical
    }
}
