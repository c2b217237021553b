/*
 * Handles the image side of the traversing camera through one shared instance. It decodes a 4-bit
 * code from four sync LEDs by sampling the green channel of 32-bit pixels at positions set
 * relative to the stripe centre. It matches queued AbsLine_TopLine trigger positions against
 * windows of absolute line numbers. It also builds partial line averages of a centred reference
 * band and of a live search window, which ComputeTraversingCameraRegistration then aligns.
 * LocateTraversingCameraSequence_lines removes triggers from the queue, while IsLedCodeWithinLines
 * only reads it; a latch on out-of-view notifications and the last repeat top persist between
 * calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using NLog;
using Native;
using TubeSpeedBaseAlgorithms;
using AuxiliaryFunctions.Convert;

using int64    = System.Int64;
using IntPtr   = System.IntPtr;
using Math     = System.Math;


namespace TubeTraverse
{
    public class nqTraversingCameraCode
    {
        /// <summary>
        /// Shared instance; the constructor is protected, so the latch and repeat state below are
        /// reached through this object or a subclass.
        /// </summary>
        public static readonly nqTraversingCameraCode Instance = new nqTraversingCameraCode();
 
        private static Logger                   log = LogManager.GetCurrentClassLogger()                                        ;
        /// <summary>
        /// Placeholders 0 to 3 take the absolute rows of LEDs 3, 2, 1 and 0 in that order, and
        /// placeholder 4 takes the stripe height.
        /// </summary>
        private const  String   traversingCameraSyncLedOutOfFieldOfViewMessageFormat  = "uEyeThread.ReadTraversingCameraSyncLedsState: At least one traversing camera sync LED is out of field of view. syncLed3YAbsolute = {0}; syncLed2YAbsolute = {1}; syncLed1YAbsolute = {2}; syncLed0YAbsolute = {3}; cameraStripeHeight = {4}.";
        
        /// <summary>
        /// Set by LocateTraversingCameraSequence_lines to the top line of the repeat in which it
        /// last selected a trigger.
        /// </summary>
        private       int64    prev_absoluteTopLineOfCurrentRepeat; 

        /// <summary>
        /// Latch that is cleared once ShowMessageEvent has fired for an out-of-view LED, and set
        /// again by the next read with all LEDs in view, so subscribers get one message per
        /// episode.
        /// </summary>
        private         bool                           showTraversingCameraSyncLedOutOfFieldOfViewMessage = true;

        /// <summary>
        /// Raised with the out-of-view text, at most once per episode as governed by the latch
        /// above; nothing is raised when there are no subscribers.
        /// </summary>
        public event ShowMessageEventHandler                              ShowMessageEvent                     ;
        public delegate void                                  ShowMessageEventHandler(string message           );

        protected nqTraversingCameraCode() {  } 

        #region Traversing Camera Synchronization LEDs

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe 
        private byte GetGreenByte(uint* ptr, int offset)
        {
            // Reads the pixel as a 32-bit word and keeps bits 8 to 15, so 0x00AB12CD gives 0x12;
            // offset counts pixels, not bytes.
            return (byte) ((ptr[offset] & 0x0000FF00) >> 8);
        }

        /// <summary>
        /// Turns the four LED positions into pixel indexes within one camera stripe stored row by
        /// row. X is a column from the left edge and Y is a row offset from the stripe centre;
        /// every array needs at least four entries. The offsets are written in every case, and the
        /// return is null when all four rows lie inside the stripe, else the formatted message.
        /// </summary>
        private string GetAbsoluteLedOffsetsInStripe(out int syncLed3Offset, out int syncLed2Offset, out int syncLed1Offset, out int syncLed0Offset, 
            int stripeWidthPerCamera, bool leftRightMirror, bool upDownMirror, int[] aSyncLedsX, int[] aSyncLedsY, int aMasterCameraStripeHeight)
        {
            var cameraStripeHeight = aMasterCameraStripeHeight;
            var halfCameraStripeHeight = cameraStripeHeight / 2;

            int syncLed3X, syncLed2X, syncLed1X, syncLed0X;
            // A horizontal mirror reflects the column across the stripe as width - 1 - x, so width
            // 640 and x 20 give 619.
            if (leftRightMirror)
            {
                syncLed3X = stripeWidthPerCamera - 1 - aSyncLedsX[3];
                syncLed2X = stripeWidthPerCamera - 1 - aSyncLedsX[2];
                syncLed1X = stripeWidthPerCamera - 1 - aSyncLedsX[1];
                syncLed0X = stripeWidthPerCamera - 1 - aSyncLedsX[0];
            }
            else
            {
                syncLed3X = aSyncLedsX[3];
                syncLed2X = aSyncLedsX[2];
                syncLed1X = aSyncLedsX[1];
                syncLed0X = aSyncLedsX[0];
            }

            int syncLed3Y,syncLed2Y,syncLed1Y,syncLed0Y;
            // A vertical mirror reflects the offset about the centre as -y - 1; in a 100-row
            // stripe, y 10 (row 60) becomes row 39.
            if (upDownMirror)                           
            {
                syncLed3Y = -aSyncLedsY[3] - 1;
                syncLed2Y = -aSyncLedsY[2] - 1;
                syncLed1Y = -aSyncLedsY[1] - 1;
                syncLed0Y = -aSyncLedsY[0] - 1;
            }
            else
            {
                syncLed3Y = aSyncLedsY[3];
                syncLed2Y = aSyncLedsY[2];
                syncLed1Y = aSyncLedsY[1];
                syncLed0Y = aSyncLedsY[0];
            }

            // Integer halving puts the centre of an odd 101-row stripe at row 50.
            var syncLed3YAbsolute = halfCameraStripeHeight + syncLed3Y;
            var syncLed2YAbsolute = halfCameraStripeHeight + syncLed2Y;
            var syncLed1YAbsolute = halfCameraStripeHeight + syncLed1Y;
            var syncLed0YAbsolute = halfCameraStripeHeight + syncLed0Y;

            // Row-major pixel index: row 60, column 20 and width 640 give 60 * 640 + 20 = 38420.
            syncLed3Offset = syncLed3YAbsolute * stripeWidthPerCamera + syncLed3X;
            syncLed2Offset = syncLed2YAbsolute * stripeWidthPerCamera + syncLed2X;
            syncLed1Offset = syncLed1YAbsolute * stripeWidthPerCamera + syncLed1X;
            syncLed0Offset = syncLed0YAbsolute * stripeWidthPerCamera + syncLed0X;

            // Only the rows are compared with [0, cameraStripeHeight); columns are taken as
            // computed.
            if (syncLed3YAbsolute < 0 || syncLed3YAbsolute >= cameraStripeHeight ||
                syncLed2YAbsolute < 0 || syncLed2YAbsolute >= cameraStripeHeight ||
                syncLed1YAbsolute < 0 || syncLed1YAbsolute >= cameraStripeHeight ||
                syncLed0YAbsolute < 0 || syncLed0YAbsolute >= cameraStripeHeight)
            {
                return String.Format(traversingCameraSyncLedOutOfFieldOfViewMessageFormat,
                    syncLed3YAbsolute,
                    syncLed2YAbsolute,
                    syncLed1YAbsolute,
                    syncLed0YAbsolute,
                    cameraStripeHeight);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a 4-bit code with LED n in bit n, or 0 when any LED row falls outside the
        /// stripe. inputData must point at the stripe's 32-bit pixels with stripeWidthPerCamera
        /// pixels per row, and the threshold array needs four entries.
        /// </summary>
        public unsafe int ReadTraversingCameraSyncLedsState(int stripeWidthPerCamera, bool leftRightMirror, bool upDownMirror, IntPtr inputData, 
            int[] aSyncLedsX, int[] aSyncLedsY, byte[] aSyncLedsBrightnessThreshold, int aMasterCameraStripeHeight)
        {
            int ledState = 0;
            int syncLed3Offset, syncLed2Offset, syncLed1Offset, syncLed0Offset;
            String message = GetAbsoluteLedOffsetsInStripe(out syncLed3Offset, out syncLed2Offset, out syncLed1Offset, out syncLed0Offset,
                stripeWidthPerCamera, leftRightMirror, upDownMirror, aSyncLedsX, aSyncLedsY, aMasterCameraStripeHeight);
            if (message == null)
            {
                showTraversingCameraSyncLedOutOfFieldOfViewMessage = true;  // enable showing this message again if there was a change

                var ptr = (uint*)inputData.ToPointer();
                byte syncLed3GreenByte = this.GetGreenByte(ptr, syncLed3Offset);
                byte syncLed2GreenByte = this.GetGreenByte(ptr, syncLed2Offset);
                byte syncLed1GreenByte = this.GetGreenByte(ptr, syncLed1Offset);
                byte syncLed0GreenByte = this.GetGreenByte(ptr, syncLed0Offset);

                // An LED counts as lit when its green byte is at or above its own threshold, so a
                // threshold of 0 always reads as lit.
                bool syncLed3State = syncLed3GreenByte >= aSyncLedsBrightnessThreshold[3];
                bool syncLed2State = syncLed2GreenByte >= aSyncLedsBrightnessThreshold[2];
                bool syncLed1State = syncLed1GreenByte >= aSyncLedsBrightnessThreshold[1];
                bool syncLed0State = syncLed0GreenByte >= aSyncLedsBrightnessThreshold[0];
                
                // With LEDs 3 and 0 lit and LEDs 2 and 1 dark, the code is 8 + 1 = 9.
                if (syncLed3State) ledState += 8;   // LED 3
                if (syncLed2State) ledState += 4;   // LED 2                        
                if (syncLed1State) ledState += 2;   // LED 1                       
                if (syncLed0State) ledState += 1;   // LED 0                       
            }
            else
            {
                // The error is logged on every out-of-view call and only the event is
                // rate-limited; the method then returns 0, the same value as four dark LEDs.
                log.Error(message);
                if (showTraversingCameraSyncLedOutOfFieldOfViewMessage && ShowMessageEvent != null)
                {
                    ShowMessageEvent.Invoke(message);
                    showTraversingCameraSyncLedOutOfFieldOfViewMessage = false;     // don't show this message again until there is a change, to avoid too many messages
                }
            }
            return ledState;
        }

        #endregion



         // IsLedCodeWithinLines: Check if a LED code lies within the given lines. All coordinates are absolute.
        public Boolean  IsLedCodeWithinLines( ConcurrentQueue<AbsLine_TopLine> TriggerAbsolutePositions_lines , int64 aLineNumberOfReferenceImage , int aLines                                                   , int aMasterCameraStripeHeight    , out int ledCodeTopLine ) {
            // int.MinValue is what the caller receives whenever the result is false.
            ledCodeTopLine = int.MinValue;
            if( TriggerAbsolutePositions_lines.Count > 0 ) {

                int64 prev_AbsoluteTopLineOfLastRepeat             =                            aLineNumberOfReferenceImage                         ;
                // The window runs from one stripe height above the reference line up to, but not
                // including, the reference line plus aLines. For example, reference 2000, aLines
                // 500 and stripe 300 match AbsLine values 1700 to 2499.
                int64 current_AbsoluteTopLineOfLastRepeat          =  prev_AbsoluteTopLineOfLastRepeat           + aLines                                   ;
                int64 current_AbsoluteTopLineOfLastLedCodeOfpeat   =  prev_AbsoluteTopLineOfLastRepeat           - aMasterCameraStripeHeight                ;
                                                 
                Boolean isinRepeat = false;                    
                // Enumerating a ConcurrentQueue walks a snapshot and removes nothing; the first
                // entry in queue order that falls inside the window wins, and its TopLine is
                // reported.
                foreach (AbsLine_TopLine key in TriggerAbsolutePositions_lines) {
                    if ( key.AbsLine >= current_AbsoluteTopLineOfLastLedCodeOfpeat && key.AbsLine < current_AbsoluteTopLineOfLastRepeat ) {  // if the ledcode is within the lines. 
                        isinRepeat = true   ;
                        ledCodeTopLine = key.TopLine    ;
                        break               ;
                    }
                
                }
                return isinRepeat;

            }

            return                      false                               ;
        }

        #region Code for locating/interpolating the triggers when traversing camera sequences



        /// <summary>
        /// Finds the queued trigger belonging to the repeat that starts at processedLines + regY
        /// and spans traversingCameraRepeatHeight_lines lines. It returns the trigger's offset from
        /// the repeat top and passes its absolute line out. Triggers above the repeat are dequeued
        /// and lost, while the selected one stays queued. With an empty queue, or no examined
        /// trigger inside the repeat, the results are int.MaxValue and long.MaxValue.
        /// </summary>
        public int  LocateTraversingCameraSequence_lines( 
                                            int				traversingCameraRepeatHeight_lines, 
                                            ConcurrentQueue<AbsLine_TopLine> TriggerAbsolutePositions_lines, 
                                            long			processedLines, 
                                            
                                            int				regY, 
                                            out long 		triggerAbsolutePosition_lines
                                        )
        {
            int    positionInRepeat_lines		 = int .MaxValue    ;
            long   closestTriggerAbsolutePosition_lines = long.MaxValue;

            if (!TriggerAbsolutePositions_lines.IsEmpty)
            {
                // The repeat window runs from this top line (inclusive) to the end line on the
                // next line (exclusive).
                var currentAbsoluteTopLineOfCurrentRepeat  =                               + processedLines + regY  ;
                var      nextAbsoluteTopLineOfCurrentRepeat  = traversingCameraRepeatHeight_lines + currentAbsoluteTopLineOfCurrentRepeat         ;

                long currentTriggerAbsolutePosition = long.MinValue;                
                long   nextTriggerAbsolutePosition  = long.MinValue;
                // The head is only peeked here; previousTriggerAbsolutePosition holds the queue
                // head as the loop advances.
                TriggerAbsolutePositions_lines.TryPeek(out var key);
                long previousTriggerAbsolutePosition                = key.AbsLine   ;
                // Worked trace with top 1005, height 100 (end 1105) and queue 900, 1040, 1090.
                // Pass 1 takes 900, dequeues it, peeks 1040 and continues. Pass 2 takes 1040,
                // which is not below 1005, so it stays queued; peeking sees 1040 again and the
                // loop stops.
                do
                {
                    // Shifts three values along the queue: nextTriggerAbsolutePosition takes the
                    // value examined in the prior pass and currentTriggerAbsolutePosition takes
                    // the head just peeked.
                    nextTriggerAbsolutePosition  = currentTriggerAbsolutePosition;
                    currentTriggerAbsolutePosition = previousTriggerAbsolutePosition;

                    // Only triggers above the window top are dequeued. When the head is kept, the
                    // following peek returns it again, so previous equals current and the loop
                    // condition ends the search.
                    if (currentTriggerAbsolutePosition < currentAbsoluteTopLineOfCurrentRepeat) {
                        TriggerAbsolutePositions_lines.TryDequeue(out key);
                    }
                    if (!TriggerAbsolutePositions_lines.IsEmpty) {
                        TriggerAbsolutePositions_lines.TryPeek(out key);
                        previousTriggerAbsolutePosition = key.AbsLine;
                    }
                    else {
                        previousTriggerAbsolutePosition = currentTriggerAbsolutePosition;
                    }

                    // Quit the loop when the currentTriggerAbsolutePosition is in the current repeat,
                    // OR when the previousTriggerAbsolutePosition is below the current repeat
                    // since we won't find the currentTriggerAbsolutePosition 
                } while ((currentTriggerAbsolutePosition < currentAbsoluteTopLineOfCurrentRepeat) 
                            && (currentTriggerAbsolutePosition != previousTriggerAbsolutePosition) 
                            && (previousTriggerAbsolutePosition < nextAbsoluteTopLineOfCurrentRepeat));
                

                // Marks a candidate outside the window; at -10^13 its distance to the hub dwarfs
                // that of any in-window candidate for ordinary line numbers.
                long invalidPosition = -10000_000_000_000L;
                // Each of the three values survives as a candidate only if it lies in [top, end);
                // in the trace above, 900 is rejected and both 1040 values remain.
                long candidatePrevious = ((nextTriggerAbsolutePosition >= currentAbsoluteTopLineOfCurrentRepeat)
                                            && (nextTriggerAbsolutePosition < nextAbsoluteTopLineOfCurrentRepeat))
                                        ? nextTriggerAbsolutePosition
                                        : invalidPosition;
                long candidateCurrent = ((currentTriggerAbsolutePosition >= currentAbsoluteTopLineOfCurrentRepeat)
                                            && (currentTriggerAbsolutePosition < nextAbsoluteTopLineOfCurrentRepeat))
                                        ? currentTriggerAbsolutePosition 
                                        : invalidPosition;
                long candidateNext = ((previousTriggerAbsolutePosition >= currentAbsoluteTopLineOfCurrentRepeat)
                                            && (previousTriggerAbsolutePosition < nextAbsoluteTopLineOfCurrentRepeat))
                                        ?  previousTriggerAbsolutePosition : invalidPosition;

                if ((candidatePrevious != invalidPosition) 
                    || (candidateCurrent != invalidPosition) 
                    || (candidateNext != invalidPosition))
                {
                    // The hub is the middle line of the repeat: top 1005 with 100 lines gives
                    // 1055, so 1040 has distance 15.
                    long hubLineOfCurrentRepeat = currentAbsoluteTopLineOfCurrentRepeat + (traversingCameraRepeatHeight_lines / 2);

                    var candidateDistancePrevious = Math.Abs(hubLineOfCurrentRepeat - candidatePrevious);
                    var candidateDistanceCurrent = Math.Abs(hubLineOfCurrentRepeat - candidateCurrent);
                    var candidateDistanceNext = Math.Abs(hubLineOfCurrentRepeat - candidateNext);

                    closestTriggerAbsolutePosition_lines = invalidPosition;

                    // Ties go to nextTriggerAbsolutePosition first, then
                    // currentTriggerAbsolutePosition, then previousTriggerAbsolutePosition; each
                    // branch re-checks the window so a sentinel is never chosen.
                    if ((candidateDistancePrevious <= candidateDistanceCurrent) 
                        && (candidateDistancePrevious <= candidateDistanceNext) 
                        && (candidatePrevious >= currentAbsoluteTopLineOfCurrentRepeat)
                        && (candidatePrevious < nextAbsoluteTopLineOfCurrentRepeat)) {
                        closestTriggerAbsolutePosition_lines = candidatePrevious;
                    }
                    else {
                        if ((candidateDistanceCurrent <= candidateDistancePrevious) 
                            && (candidateDistanceCurrent <= candidateDistanceNext) 
                            && (candidateCurrent >= currentAbsoluteTopLineOfCurrentRepeat)
                            && (candidateCurrent < nextAbsoluteTopLineOfCurrentRepeat)) {
                            closestTriggerAbsolutePosition_lines = candidateCurrent;
                        }
                        else {
                            if ((candidateNext >= currentAbsoluteTopLineOfCurrentRepeat)
                                && (candidateNext < nextAbsoluteTopLineOfCurrentRepeat))
                            {
                                closestTriggerAbsolutePosition_lines = candidateNext;
                            }
                            else {
                                throw new InvalidOperationException("Condition 'one or more of {previousTriggerAbsolutePosition, currentTriggerAbsolutePosition, nextTriggerAbsolutePosition} are within repeat' is failed.");
                            }
                        }
                    }

                    log.Trace("TubeScanMain.LocateTraversingCameraSequence_lines: closestTriggerAbsolutePosition_lines = {0}", closestTriggerAbsolutePosition_lines);

                    // Updated only when a trigger was selected; the offset below lies in [0,
                    // repeat height) because the trigger is inside the window, giving 1040 - 1005
                    // = 35 in the trace.
                    prev_absoluteTopLineOfCurrentRepeat = currentAbsoluteTopLineOfCurrentRepeat;
                    positionInRepeat_lines = (int)(closestTriggerAbsolutePosition_lines - currentAbsoluteTopLineOfCurrentRepeat);

                    log.Trace("TubeScanMain.LocateTraversingCameraSequence_lines: positionInRepeat_lines = {0}", positionInRepeat_lines);
                } // Else: currentTriggerAbsolutePosition is not within repeat
            }

            // Both outputs keep their MaxValue defaults unless the candidate block selected a
            // trigger.
            triggerAbsolutePosition_lines = closestTriggerAbsolutePosition_lines;
            return positionInRepeat_lines;
        }

        #endregion 



        #region Code copied from WinUIThread partial class

        /// <summary>
        /// Fills an unmanaged Int32 array, one entry per line, for numberOfLines lines from
        /// firstLine over the column band starting at stabilizationFirstColumn. The filling is done
        /// by nqBaseAlgorithms.ComputePartialLineAverages with threshold.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void ComputeTraversingCameraReferenceImage(ExclusiveNativeBuffer newTraversingCameraImage, int imageWidth, ref int referenceImagePartialLineAverage_Length, ref IntPtr referenceImagePartialLineAverage,
            int stabilizationFirstColumn, int stabilizationNumberOfColumns, int firstLine, int numberOfLines, byte threshold)
        {
            int imageHeight = numberOfLines;
            var firstColumn = stabilizationFirstColumn;
            var numberOfColumns = stabilizationNumberOfColumns;

            // The buffer and its length travel together by ref and are recreated only when the
            // line count changes, so frames of the same size reuse the buffer; the caller keeps
            // both between calls.
            if (referenceImagePartialLineAverage_Length != imageHeight)
            {
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref referenceImagePartialLineAverage);
                referenceImagePartialLineAverage = nqBaseAlgorithms.CreateUnmanagedInt32Array(imageHeight, 32);
                referenceImagePartialLineAverage_Length = imageHeight;
            }

            IntPtr acquisitionImagePtr = newTraversingCameraImage.MemoryPtr;

            // Compute new reference pattern
            long swStart = Stopwatch.GetTimestamp();
            nqBaseAlgorithms.ComputePartialLineAverages(acquisitionImagePtr, referenceImagePartialLineAverage, imageWidth, firstLine, imageHeight, firstColumn, numberOfColumns, threshold);
            // The timing only feeds the trace log, with Stopwatch ticks converted to microseconds.
            double time = Time.FromTicksToMicroseconds(Stopwatch.GetTimestamp() - swStart);
            log.Trace("TraversingCameraWindowWPF.GD_Vision_NewTraversingCameraImageEvent: Computing tsProductionData.Instance.TraversingCameraReferenceImagePartialLineAverage took {0} µs.", time);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void ComputeTraversingCameraLiveImage(ExclusiveNativeBuffer newTraversingCameraImage, ref IntPtr liveImagePartialLineAverage, ref int liveImagePartialLineAverage_Length, int firstLine, int searchWindowHeight, int firstColumn, int numberOfColumns, int imageWidth, byte threshold)
        {
            if (liveImagePartialLineAverage_Length != searchWindowHeight)
            {
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref liveImagePartialLineAverage);
                liveImagePartialLineAverage = nqBaseAlgorithms.CreateUnmanagedInt32Array(searchWindowHeight, 32);
                liveImagePartialLineAverage_Length = searchWindowHeight;
            }

            IntPtr acquisitionImagePtr = newTraversingCameraImage.MemoryPtr;

            long swStart = Stopwatch.GetTimestamp();
            nqBaseAlgorithms.ComputePartialLineAverages(acquisitionImagePtr, liveImagePartialLineAverage, imageWidth, 0, searchWindowHeight, firstColumn, numberOfColumns, threshold);
            double time = Time.FromTicksToMicroseconds(Stopwatch.GetTimestamp() - swStart);
            log.Trace("TraversingCameraWindowWPF.GD_Vision_NewTraversingCameraImageEvent: Computing tsProductionData.Instance.TraversingCameraLiveImagePartialLineAverage took {0} µs.", time);
        }

        /// <summary>
        /// Passes both average arrays to nqBaseAlgorithms.ComputeRegistration and returns its
        /// ccNormedSqDiff, with newRegistrationY taken from the same call. yOffsetToCenter equals
        /// the firstLine that ComputeTraversingCameraImages reports, so search 200 and reference
        /// 100 give 50.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  double ComputeTraversingCameraRegistration(IntPtr referenceImagePartialLineAverage, IntPtr liveImagePartialLineAverage, int referencePatternHeight, int searchWidthHeight, out int newRegistrationY)
        {
            double ccNormedSqDiff;
            // Integer halving: with an odd difference such as 201 - 100, the offset is 50.
            int yOffsetToCenter = (searchWidthHeight - referencePatternHeight) / 2;

            long swStart = Stopwatch.GetTimestamp();
            nqBaseAlgorithms.ComputeRegistration(referenceImagePartialLineAverage, liveImagePartialLineAverage, searchWidthHeight, yOffsetToCenter, referencePatternHeight, out newRegistrationY, out ccNormedSqDiff);

            double time = Time.FromTicksToMicroseconds(Stopwatch.GetTimestamp() - swStart);
            log.Trace("TraversingCameraWindowWPF.GD_Vision_NewTraversingCameraImageEvent: Computing registrationY took {0} µs.", time);
            return ccNormedSqDiff;
        }

        /// <summary>
        /// Builds the partial line averages from one frame while holding imageLock: the reference
        /// over the centred band of referencePatternHeight lines, and the live averages over the
        /// whole search window. firstLine is set before the lock attempt, so it is valid even when
        /// false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  bool ComputeTraversingCameraImages(ReaderWriterLockSlim imageLock, ExclusiveNativeBuffer image, int imageWidth, int searchWidthHeight, int referencePatternHeight, ref int referenceImagePartialLineAverage_Length, int firstColumn, int numberOfColumns, byte threshold, ref IntPtr liveImagePartialLineAverage, bool takeLiveImage, bool takeReferenceImage, ref IntPtr referenceImagePartialLineAverage, ref int liveImagePartialLineAverage_Length, out int firstLine)
        {
            firstLine = (searchWidthHeight - referencePatternHeight) / 2;

            // A timeout of 0 makes this non-blocking: if the lock cannot be taken at once, the
            // method returns false and leaves both buffers unchanged.
            if (imageLock.TryEnterReadLock(0))
            {
                try
                {
                    // The reference averages are computed before the live ones, and both read the
                    // image within the same lock hold.
                    if (takeReferenceImage)
                    {
                        ComputeTraversingCameraReferenceImage(image, imageWidth, ref referenceImagePartialLineAverage_Length, ref referenceImagePartialLineAverage,
                            firstColumn, numberOfColumns, firstLine, referencePatternHeight, threshold);
                    }

                    if (takeLiveImage)
                    {
                        ComputeTraversingCameraLiveImage(image, ref liveImagePartialLineAverage, ref liveImagePartialLineAverage_Length, firstLine, searchWidthHeight,
                            firstColumn, numberOfColumns, imageWidth, threshold);
                    }
                }
                finally
                {
                    // finally releases the read lock even when either computation throws.
                    imageLock.ExitReadLock();
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion Code copied from WinUIThread partial class
    }
}
