/*
 * Lists the states of a pharma inspection workflow. The EnumDescriptionTypeConverter attribute
 * shows the enum through descriptions. Only the first seven members, 0 to 6, carry
 * LocalizedDescription keys into Translations.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Pharma
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PharmaState
    {
        [LocalizedDescription("PHARMASTATE_WAITINGFORDEFECT", typeof(Translations))]
        WaitingForDefect = 0,

        [LocalizedDescription("PHARMASTATE_WAITINGFORREINSPECTION", typeof(Translations))]
        WaitingForReinspection = 1,

        [LocalizedDescription("PHARMASTATE_DEFECTFOUNDWAITINGFORSTOP", typeof(Translations))]
        DefectFoundWaitingForStop = 2,

        [LocalizedDescription("PHARMASTATE_NODEFECTREWINDING", typeof(Translations))]
        NoDefectRewinding = 3,

        [LocalizedDescription("PHARMASTATE_DEFECTFOUNDREWINDING", typeof(Translations))]
        DefectFoundRewinding = 4,

        [LocalizedDescription("PHARMASTATE_DEFECTFOUNDFORWARDUNINSPECTED", typeof(Translations))]
        DefectFoundForwardUninspected = 5,

        [LocalizedDescription("PHARMASTATE_WAITINGFORFORWARD", typeof(Translations))]
        WaitingForForward = 6,
        /// <summary>
        /// Values from here on are implicit and continue from 7, so Done is 7, NotYetStarted 8 and
        /// Missing 16. Inserting a member shifts every later value.
        /// </summary>
        Done,
        NotYetStarted,
        Scanning,
        Synchronizing,
        InRewindMode,
        RewindingAfterSync,
        RewindingBeforeShadowScan,
        Shadowing,
        Labelers_Stopped,
        Missing,
    }
}
