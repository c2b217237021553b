/*
 * Holds what is known about one registered repeat: its line positions, registration flags, image
 * buffers and settings. The derived properties compute validity and extent from these. TopLine,
 * LastLine and Length read from Snapshot, so it must be set before they are used.
 */
using Brilato.Core;
using TubeContracts.Hardware;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Structs;

namespace TubeScan
{
    public class RegisteredRepeat : IRegisteredRepeat
    {
        public int RepeatIndex { get; set; }
        public long Line { get; set; }
        public long SignalLine { get; set; }
        /// <summary>
        /// long.MaxValue means no flash-off line was set; FlashOff tests for it.
        /// </summary>
        public long FlashOffLine { get; set; } = long.MaxValue;
        public long CameraSignalLineBeforeInspection { get; set; }
        public bool IsProcessible { get; set; }
        public bool IsViewable { get; set; }

        public sRegistration RegistrationInfo { get; set; }

        public bool XRegistered { get; set; }
        public bool YRegistered { get; set; }
        public bool FineRegistered { get; set; }
        public bool FineRegistrationBad { get; set; }

        /// <summary>
        /// Good only if X and Y are both registered, fine registration is not bad and
        /// RegistrationInfo does not flag MayBeWrong.
        /// </summary>
        public bool GoodRegistration
        {
            get
            {
                return !(FineRegistrationBad || RegistrationInfo.MayBeWrong || !XRegistered || !YRegistered);
            }
        }

        public double Precision { get; set; }

        public bool FlashOff
        {
            get
            {
                return (FlashOffLine != long.MaxValue);
            }
        }


        public IExclusiveNativeSnapshotBuffer Snapshot { get; set; }
        public IExclusiveNativeBuffer ReferenceImage { get; set; }
        public IExclusiveNativeBuffer FeatureMap { get; set; }

        public long PreviousTopLine { get; set; }
        public sRegistration PreviousRegistration { get; set; }

        public StripeInfo[] StripeInfos { get; set; }

        public long TopLine
        {
            get
            {
                return Snapshot.TopLine;
            }
        }

        public long LastLine
        {
            get
            {
                return Line + Snapshot.RowsInUse;
            }
        }

        public int Length
        {
            get
            {
                return Snapshot.RowsInUse;
            }
        }

        /// <summary>
        /// Repeat Settings
        /// </summary>
        public IRepeatSettings RepeatSettings { get; set; }

        public override string ToString()
        {
            return string.Format("Repeat: {0}, Line: {1}, Length: {2}, FlashOff: {3}", RepeatIndex, Line, Length, FlashOff);
        }
    }
}
