/*
 * Lists the archiving modes, each carrying a Description for the attached
 * EnumDescriptionTypeConverter.
 */
using System.ComponentModel;
using TubeContracts.Converter;


namespace TubeSystem.Workflow.Archiving
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ArchivingMode
    {
        [Description("None")] None,
        /// <summary>
        /// The Description text here differs from the member name, as it also does for Enqueue.
        /// </summary>
        [Description("Archive")] Move,
        [Description("Delete")] Delete,
        [Description("Move")] Enqueue,
        [Description("Export")] Export
    }
}
