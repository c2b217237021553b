/*
 * Lists the actions that can be bound to a function, each with a Description label.
 * EnumDescriptionTypeConverter shows these labels, not the member names, when a value becomes a
 * string. Member order sets the numbers, so ResetDefectQueue is 0 and is the default, and
 * inserting a member renumbers every member after it.
 */
using System.ComponentModel;
using TubeContracts.Converter;

namespace TubeContracts.Configuration
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Functions
    {
        [Description("Reset defect queue")]
        ResetDefectQueue,
        [Description("Skip next defect")]
        SkipNextDefect,
        [Description("Start new roll")]
        StartNewRoll,
        [Description("Insert red flag")]
        InsertRedFlag,
        [Description("Insert green flag")]
        InsertGreenFlag,
        [Description("Insert yellow flag")]
        InsertYellowFlag,
        [Description("Shutdown TubeScan PC")]
        ShutDown,
        [Description("Inspection Off")]
        InspectionOff,
        [Description("Inspection On")]
        InspectionOn
    }
}
