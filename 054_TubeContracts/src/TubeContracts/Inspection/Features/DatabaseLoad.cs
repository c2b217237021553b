/*
 * Choices for when a zone database is loaded, used by LoadOn. Each value names a Translations
 * resource in LocalizedDescription, and the enum's TypeConverter is EnumDescriptionTypeConverter.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Inspection.Features
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum DatabaseLoad
    {
        [LocalizedDescription(nameof(Translations.DATABASELOAD_PRODUCTIONSTART), typeof(Translations))]
        ProductionStart,
        [LocalizedDescription(nameof(Translations.DATABASELOAD_ROLLCHANGE), typeof(Translations))]
        RollChange,
        [LocalizedDescription(nameof(Translations.DATABASELOAD_ZONECREATION), typeof(Translations))]
        ZoneCreation
    }
}
