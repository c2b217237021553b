/*
 * Records raw stripe-camera frames into one file per camera while recording is on. Start opens the
 * files through nqFileStreamWithPtr and raises the recording flags. Record filters each frame by
 * the sync LED options, can stamp the line number and LED state into the first stripe's pixels,
 * and then writes each stripe in aStripes to its own file. Stop disposes the files. One lock
 * object guards the stream array and the write flag, so Stop cannot dispose a file while Record is
 * writing to it. Calls to Record before Start or after Stop write nothing.
 */
using System;
using System.IO;
using AuxiliaryFunctions.IO;
using TubeInterop;

namespace TubeSystem.CameraLiveStream
{
    public class CameraStreamWriter
    {
        /// <summary>
        /// Shared instance; the class keeps its recording state in instance fields, so callers that
        /// use this instance share one set of output files.
        /// </summary>
        public static readonly CameraStreamWriter Instance = new CameraStreamWriter();

        private bool writeSimulationStream;
        /// <summary>
        /// One stream per expected stripe camera, indexed by camera number; created in Start and
        /// disposed in Stop.
        /// </summary>
        private nqFileStreamWithPtr[] simulationOutputStreamsWithPtr;     // Output simulation stream  

        private int numberOfStripeCamerasExpected;
        private int stripeWidthPerCamera;

        /// <summary>
        /// Set only after the streams exist; Start and Stop test it first, so calling either one
        /// twice in a row does nothing the second time.
        /// </summary>
        private bool isRecordingOn = false;
        public bool IsRecordingOn { get { return isRecordingOn; } }

        /// <summary>
        /// Held by Start, Stop and Record around every use of the stream array and
        /// writeSimulationStream.
        /// </summary>
        object simulationStreamLockObject = new object();

        /// <summary>
        /// The default value records every frame whatever its LED state; any other option records
        /// only frames with a non-zero sync LED state.
        /// </summary>
        public nqCameraWriterEaVOptions options = nqCameraWriterEaVOptions.cwoEaVRecordNotEavOrUndefinedOrAll;

        /// <summary>
        /// Both overlays start disabled; Start replaces them with the caller's settings.
        /// </summary>
        public nqLineNumberDraw lineNumberDraw = nqLineNumberDraw.CreateDefault(false);
        public nqSyncLedStateDraw syncLedStateDraw = nqSyncLedStateDraw.CreateDefault(false);

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Start synthetic test video stream
        //
        // Parameters:
        //  aStripeWidthPerCamera               - stripe width of stripe camera
        //  aNumberOfStripeCamerasExpected      - total number of stripe cameras
        //  fullPath                            -  
        //
        // Return:
        //  true - if ok
        //  false - if not
        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public bool Start(int aStripeWidthPerCamera, int aNumberOfStripeCamerasExpected, String fullPath,
                                  nqLineNumberDraw aLineNumberDraw, nqSyncLedStateDraw aSyncLedStateDraw)
        {
            // Returns true without reopening files if already recording.
            if (isRecordingOn)
                return isRecordingOn;

            this.numberOfStripeCamerasExpected = aNumberOfStripeCamerasExpected;
            this.stripeWidthPerCamera = aStripeWidthPerCamera;

            this.lineNumberDraw = aLineNumberDraw;
            this.syncLedStateDraw = aSyncLedStateDraw;

            // The array and the flag are replaced together under the lock, so Record sees either
            // no streams or a complete set.
            lock (simulationStreamLockObject)
            {
                // Process all output simulation streams
                simulationOutputStreamsWithPtr = new nqFileStreamWithPtr[aNumberOfStripeCamerasExpected];

                // File names come from Files.OutputSimulationStreamFileNamePattern formatted with
                // the camera index, so each camera gets its own file in fullPath.
                for (int n = 0; n < aNumberOfStripeCamerasExpected; n++)
                {
                    // Form output simulation stream name
                    var outputStreamFileFullName = System.IO.Path.Combine(fullPath,
                        String.Format(Files.OutputSimulationStreamFileNamePattern, n));

                    // Creates or overwrites the file; an empty or whitespace name, or an invalid
                    // handle, throws here and leaves isRecordingOn false.
                    simulationOutputStreamsWithPtr[n] = new nqFileStreamWithPtr(outputStreamFileFullName);
                }
                // Raised only after all streams exist, because Record checks this flag before it
                // indexes the array.
                writeSimulationStream = true;
            }
            isRecordingOn = true;
            return isRecordingOn;
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Stop synthetic test video stream
        //
        // Parameters:
        //  none 
        //
        // Return:
        //  true - if ok
        //  false - if not
        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public bool Stop()
        {
            // Stop returns true on both paths, so its result cannot tell whether recording was
            // active.
            if (isRecordingOn == false)
                return !isRecordingOn;

            lock (simulationStreamLockObject)
            {
                // Cleared before disposal and under the same lock, so a Record call that runs
                // after this point skips writing instead of using a disposed stream.
                writeSimulationStream = false;

                // Each stream releases its extra handle reference and closes its file.
                for (int n = 0; n < simulationOutputStreamsWithPtr.Length; n++)
                {
                    // Release unused ptr
                    simulationOutputStreamsWithPtr[n].Dispose();
                }
            }
            isRecordingOn = false;
            return !isRecordingOn;
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Synthetic test video stream recording
        //
        // Parameters:
        //  aStripes                             
        //  aCameraStripeHeight_lines   
        //  aNumberOfLinesToSkipFromTopDuringCopyStripe 
        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void Record(IntPtr[] aStripes, int aCameraStripeHeight_lines, int aNumberOfLinesToSkipFromTopDuringCopyStripe,
                           long aCurrentLineNumber, int aCurrentSyncLedState, bool syncLedsStateError)
        {
            // && binds tighter than ||, so the test is: record all, or (LED state non-zero and
            // option matches). Example: with cwoEaVRecordWithBadLedCodeOnly, LED state 3 and
            // syncLedsStateError true, the frame is written; LED state 0 skips it under any option
            // except the default.
            if (options == nqCameraWriterEaVOptions.cwoEaVRecordNotEavOrUndefinedOrAll
                || aCurrentSyncLedState != 0
                && (options == nqCameraWriterEaVOptions.cwoEaVRecordWithAnyLedCode
                    || options == nqCameraWriterEaVOptions.cwoEaVRecordWithBadLedCodeOnly && syncLedsStateError
                    || options == nqCameraWriterEaVOptions.cwoEaVRecordWithGoodLedCodeOnly && !syncLedsStateError))
            {
                lock (simulationStreamLockObject)
                {
                    // Checked inside the lock, because Stop clears it and disposes the streams
                    // under the same lock.
                    if (writeSimulationStream)
                    {
                        // aStripes must have no more entries than the camera count given to Start,
                        // since each index selects a stream. Each line is stripeWidthPerCamera * 4
                        // bytes, so skipping lines moves the pointer; for example, width 1024 and
                        // 2 skipped lines start the copy 8192 bytes in.
                        for (int n = 0; n < aStripes.Length; n++)
                        {
                            // Apply offset for the stripe data for each stripe camera
                            var ptr = aStripes[n] + aNumberOfLinesToSkipFromTopDuringCopyStripe * stripeWidthPerCamera * 4;

                            // Draw line number
                            if (n == 0)
                            {
                                //// draw encoder counts
                                if (this.lineNumberDraw != null && this.lineNumberDraw.isEnabled)
                                {
                                    // Drawn only on stripe 0 and directly into the caller's buffer
                                    // before it is written, so the stamp is part of the recorded
                                    // bytes.
                                    nqFastMemoryDraw.DrawSegmentCode(
                                        ptr,
                                        stripeWidthPerCamera,
                                        this.lineNumberDraw.xPosition, this.lineNumberDraw.yPosition,
                                        aCurrentLineNumber,
                                        this.lineNumberDraw.digits, this.lineNumberDraw.space,
                                        0);
                                }

                                //// draw LED state
                                if (this.syncLedStateDraw != null && this.syncLedStateDraw.isEnabled)
                                {
                                    // Passes 2 instead of 0 as the last argument when
                                    // syncLedsStateError is set.
                                    nqFastMemoryDraw.DrawSegmentCode(
                                        ptr,
                                        stripeWidthPerCamera,
                                        this.syncLedStateDraw.xPosition, this.syncLedStateDraw.yPosition,

                                        aCurrentSyncLedState,
                                        this.syncLedStateDraw.digits, this.syncLedStateDraw.space,
                                        syncLedsStateError ? 2 : 0);
                                }
                            }

                            // The write length is lines * width * 4; for example, 100 lines at
                            // width 1024 give 409600 bytes per stripe.
                            var lpNumberOfBytesWritten = 0u;
                            // Only on Windows does nqFileStreamWithPtr hold a raw handle for
                            // Kernel32.WriteFile; other platforms copy through the FileStream.
                            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                                Kernel32.WriteFile(simulationOutputStreamsWithPtr[n].fileHandle, ptr, (uint) (aCameraStripeHeight_lines * stripeWidthPerCamera * 4),
                                    ref lpNumberOfBytesWritten, IntPtr.Zero);
                            else
                                simulationOutputStreamsWithPtr[n].Write(ptr, aCameraStripeHeight_lines * stripeWidthPerCamera * 4);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selects which frames Record writes, based on the sync LED state and its error flag.
    /// </summary>
    public enum nqCameraWriterEaVOptions
    {
        cwoEaVRecordNotEavOrUndefinedOrAll = 0,
        cwoEaVRecordWithAnyLedCode = 1,
        cwoEaVRecordWithGoodLedCodeOnly = 2,
        cwoEaVRecordWithBadLedCodeOnly = 3,
    }
}
