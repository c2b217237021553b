/*
 * Lists the lifecycle states of a roll ticket, shown through descriptions by the
 * EnumDescriptionTypeConverter attribute. None through Archived carry LocalizedDescription keys
 * into Translations, while BackedUp and the later states have none.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.QLink
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum RollState
    {
        [LocalizedDescription("ROLL_STATE_NONE", typeof(Translations))]
        None = 0,

        [LocalizedDescription("ROLL_STATE_PRODUCTION", typeof(Translations))]
        InProduction = 1,

        [LocalizedDescription("ROLL_STATE_PENDING", typeof(Translations))]
        Pending = 2,

        [LocalizedDescription("ROLL_STATE_SEALED", typeof(Translations))]
        Sealed = 3,

        [LocalizedDescription("ROLL_STATE_SKIPPED", typeof(Translations))]
        Skipped = 4,

        [LocalizedDescription("ROLL_STATE_DELETED", typeof(Translations))]
        Deleted = 5,

        [LocalizedDescription("ROLL_STATE_FINISHED", typeof(Translations))]
        Finished = 6,

        [LocalizedDescription("ROLL_STATE_ARCHIVED", typeof(Translations))]
        Archived = 7,

        /// <summary>
        /// BackedUp is the last explicit value at 8. Error follows as 9 and Archiving as 10, up to
        /// Delivered at 19, so inserting a member after BackedUp shifts every later value.
        /// </summary>
        BackedUp = 8,

        /// <summary>
        /// States of the ticket archiver and the rewinder (TubeSystem); they have no queue folder.
        /// </summary>
        Error,
        Archiving,
        ErrorArchiving,
        ReadyForArchiving,
        MarkedForArchiving,
        Overwritten,
        SimulatedMachined,
        Paused,
        Repaired,
        Recovery,
        Delivered
    }
}
