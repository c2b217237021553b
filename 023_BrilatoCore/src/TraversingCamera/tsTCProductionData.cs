using System;
using System.Collections.Concurrent;
using TubeTraverse;

namespace Brilato.Core
{
    /// <summary>
    /// Run-time state of the traversing camera shared between its grab thread, the repeat
    /// processing and its windows: the line profiles used for image stabilisation, the trigger
    /// positions of its sync LED code in the stripe camera lines, and the progress of taking a
    /// reference image sequence (one image per label of the cylinder).
    /// </summary>
    public class tsTCProductionData
    {
        public static tsTCProductionData Instance { get; } = new tsTCProductionData();

        /// <summary>
        /// Line average profiles (Int32 per line) of the reference and of the live image, and the
        /// number of lines each holds; allocated by the traversing camera code.
        /// </summary>
        public IntPtr ReferenceImagePartialLineAverage;
        public IntPtr LiveImagePartialLineAverage;
        public int ReferenceImagePartialLineAverage_Length;
        public int LiveImagePartialLineAverage_Length;

        /// <summary>
        /// Camera lines at which the sync LED code was seen, oldest first.
        /// </summary>
        public ConcurrentQueue<AbsLine_TopLine> TriggerAbsolutePositions_lines = new ConcurrentQueue<AbsLine_TopLine>();

        public long CurrentTriggerAbsolutePosition_lines;
        public int TriggerPosition_lines;

        public volatile bool ImageStabilizationEnabled;
        public volatile bool TakeReferenceImage;
        public volatile bool TakeNewReferenceImageSequence;
        public volatile bool IsContinuousTakeNewReferenceImageSequence;

        public int ImageStabilizationRegistrationY;
        public double ImageStabilizationRegistrationQuality;
        public int CameraSyncLedsState;

        public int NumberOfReferenceImagesTakenSinceLastProgramReset { get; set; }

        public int NumberOfImagesSinceLastReference { get; private set; }

        public int CurrentReferenceImageSequenceLength { get; private set; }

        public void IncrementNumberOfImages()
        {
            NumberOfImagesSinceLastReference++;
        }

        /// <summary>
        /// A new reference image was taken: the images are counted from it.
        /// </summary>
        public void ResetImageStatistic()
        {
            NumberOfImagesSinceLastReference = 0;
        }

        public void IncrementReferenceImageSequenceLength()
        {
            CurrentReferenceImageSequenceLength++;
        }

        public void ResetReferenceImageSequenceLength()
        {
            CurrentReferenceImageSequenceLength = 0;
        }

        public void ResetNumberOfReferenceImagesTakenSinceLastProgramReset()
        {
            NumberOfReferenceImagesTakenSinceLastProgramReset = 0;
        }

        /// <summary>
        /// The repeat counter went back by the given repeats (a new roll): a sequence begun on the
        /// old count is started again.
        /// </summary>
        public void RevertRepeatCounterRelativeOfSequenceStart(int repeatCounterToRevert)
        {
            if (repeatCounterToRevert > 0)
            {
                ResetReferenceImageSequenceLength();
            }
        }
    }
}
