/*
 * Tests nqTraversingCameraCode on small hand-built inputs. It reads a sync LED code from a stripe
 * of packed pixels, picks trigger lines that fall in a window or a repeat, registers a live line
 * profile against a reference, and averages image lines from a native buffer under a reader-writer
 * lock. ReadLeds pins a 4x4 stripe for each LED read. Triggers builds a queue whose TopLine
 * numbers count from 1, so an assertion can tell which trigger was chosen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Native;
using TubeSpeedBaseAlgorithms;
using Xunit;
using Native.Tests;

namespace TubeTraverse.Tests
{
    /// <summary>
    /// Unsafe, because the tests pin managed arrays and pass their addresses as IntPtr.
    /// </summary>
    public unsafe class TraversingCameraCodeTests
    {
        /// <summary>A fresh instance, so the once-only message flag of Instance is not shared between tests.</summary>
        private sealed class FreshCode : nqTraversingCameraCode { }

        // A 4x4 stripe: LED n sits at column n, row n (Y is relative to the stripe centre, row 2).
        private static readonly int[] LedX = { 0, 1, 2, 3 };
        /// <summary>
        /// Relative to centre row 2, the values -2 to 1 are rows 0 to 3.
        /// </summary>
        private static readonly int[] LedY = { -2, -1, 0, 1 };
        private static readonly byte[] Thresholds = { 100, 100, 100, 100 };

        /// <summary>
        /// The fixed block keeps the stripe from moving while the method reads through the pointer.
        /// </summary>
        private static int ReadLeds(nqTraversingCameraCode code, uint[] stripe, bool mirrorLR, bool mirrorUD, int[] ledX, int[] ledY)
        {
            fixed (uint* p = stripe)
                return code.ReadTraversingCameraSyncLedsState(4, mirrorLR, mirrorUD, (IntPtr)p, ledX, ledY, Thresholds, 4);
        }

        private static ConcurrentQueue<AbsLine_TopLine> Triggers(params long[] lines)
        {
            var queue = new ConcurrentQueue<AbsLine_TopLine>();
            for (int i = 0; i < lines.Length; i++)
                queue.Enqueue(new AbsLine_TopLine { AbsLine = lines[i], TopLine = i + 1 });
            return queue;
        }

        [Fact]
        public void SyncLedCodeIsBuiltFromTheGreenBytesAtTheLedPixels()
        {
            var stripe = new uint[16];
            stripe[0] = 0x0000FF00;     // LED 0 lit
            stripe[5] = 0x00FF00FF;     // LED 1: red and blue bright, green dark
            stripe[10] = 0x00006300;    // LED 2: green 99, below threshold
            stripe[15] = 0x00006400;    // LED 3: green 100, at threshold

            // LED n sets bit n, and a pixel counts as lit when its green byte reaches the
            // threshold. LEDs 0 and 3 are lit, LED 1 is dark despite its bright red and blue, and
            // LED 2 falls short by one, giving 1 + 8 = 9.
            Assert.Equal(9, ReadLeds(nqTraversingCameraCode.Instance, stripe, false, false, LedX, LedY));
        }

        [Fact]
        public void MirroredSyncLedsAreReadAtTheReflectedPixel()
        {
            var stripe = new uint[16];
            stripe[15] = 0x0000FF00;    // bottom right: column 0 / row 0 mirrored both ways
            int[] topLeftX = { 0, 0, 0, 0 }, topLeftY = { -2, -2, -2, -2 };

            // All four LEDs are placed at column 0, row 0. Mirrored both ways they are read at
            // pixel 15, which is lit, giving 15; unmirrored they are read at dark pixel 0, giving
            // 0.
            Assert.Equal(15, ReadLeds(nqTraversingCameraCode.Instance, stripe, true, true, topLeftX, topLeftY));
            Assert.Equal(0, ReadLeds(nqTraversingCameraCode.Instance, stripe, false, false, topLeftX, topLeftY));
        }

        [Fact]
        public void SyncLedOutOfViewIsReportedOnceUntilAllLedsAreBackInView()
        {
            var code = new FreshCode();
            var messages = new List<string>();
            code.ShowMessageEvent += messages.Add;
            var stripe = new uint[16];
            int[] outOfViewY = { -2, -1, 0, 2 };    // LED 3 on row 4 of a 4-row stripe

            // With an LED outside the stripe the result is 0, and the second call adds no second
            // message.
            Assert.Equal(0, ReadLeds(code, stripe, false, false, LedX, outOfViewY));
            ReadLeds(code, stripe, false, false, LedX, outOfViewY);
            Assert.Single(messages);
            // The reported absolute row is centre 2 plus the offset 2, which is 4.
            Assert.Contains("syncLed3YAbsolute = 4", messages[0]);

            // A read with every LED in view resets the flag, so the next out-of-view read reports
            // again.
            ReadLeds(code, stripe, false, false, LedX, LedY);
            ReadLeds(code, stripe, false, false, LedX, outOfViewY);
            Assert.Equal(2, messages.Count);
        }

        [Fact]
        public void LedCodeWithinLinesGivesTheTopLineOfTheFirstTriggerInTheWindow()
        {
            // Window for reference 1000, 500 lines, stripe 200: [800, 1500).
            var found = nqTraversingCameraCode.Instance.IsLedCodeWithinLines(Triggers(700, 800, 1400), 1000, 500, 200, out int topLine);

            // Trigger 700 lies before the window, and 800 is the first inside it, so TopLine 2 is
            // returned.
            Assert.True(found);
            Assert.Equal(2, topLine);
        }

        [Fact]
        public void LedCodeAtTheEndOfTheWindowIsNotWithinLines()
        {
            // 799 lies just below the window start and 1500 equals its end, which is excluded;
            // with no hit, topLine is int.MinValue.
            var found = nqTraversingCameraCode.Instance.IsLedCodeWithinLines(Triggers(799, 1500), 1000, 500, 200, out int topLine);

            Assert.False(found);
            Assert.Equal(int.MinValue, topLine);
        }

        [Fact]
        public void SequenceLocatesTheTriggerInTheRepeatAndDropsTriggersAboveIt()
        {
            // Repeat of 600 lines from 3990 + 10 = 4000.
            var queue = Triggers(3000, 3500, 4320, 5000);

            int inRepeat = nqTraversingCameraCode.Instance.LocateTraversingCameraSequence_lines(600, queue, 3990, 10, out long absolute);

            // The repeat covers [4000, 4600). 3000 and 3500 lie above it and are dropped, while
            // 4320 is 320 lines into it; that trigger and the later 5000 stay queued.
            Assert.Equal(320, inRepeat);
            Assert.Equal(4320, absolute);
            Assert.Equal(new long[] { 4320, 5000 }, Array.ConvertAll(queue.ToArray(), k => k.AbsLine));
        }

        [Fact]
        public void SequenceWithoutTriggerInTheRepeatKeepsTheLaterTriggerQueued()
        {
            var queue = Triggers(3000, 4700);

            int inRepeat = nqTraversingCameraCode.Instance.LocateTraversingCameraSequence_lines(600, queue, 4000, 0, out long absolute);

            // In the repeat [4000, 4600), 3000 is dropped and 4700 lies beyond it, so both results
            // are MaxValue and 4700 stays for a later repeat.
            Assert.Equal(int.MaxValue, inRepeat);
            Assert.Equal(long.MaxValue, absolute);
            Assert.Equal(4700, Assert.Single(queue).AbsLine);
        }

        [Fact]
        public void RegistrationGivesTheShiftOfTheLiveProfileFromTheCentre()
        {
            int[] reference = { 20, 30, 90 };
            int[] live = { 0, 10, 5, 20, 30, 90, 60 };    // reference starts on line 3, one below the centre (2)

            double quality;
            int regY;
            fixed (int* r = reference)
            fixed (int* l = live)
                quality = nqTraversingCameraCode.Instance.ComputeTraversingCameraRegistration((IntPtr)r, (IntPtr)l, 3, 7, out regY);

            Assert.Equal(1, regY);
            Assert.Equal(1.0, quality, 9);
        }

        [BufferFact]
        public void TraversingImagesGiveReferenceAndLiveLineAverages()
        {
            using (var image = new ExclusiveNativeBuffer("traverse", 4, 6))
            {
                // Each 32-bit pixel in row r gets 10 * r in all three colour bytes, so the row
                // averages are 0, 10, 20, 30, 40 and 50.
                for (int row = 0; row < 6; row++)
                    for (int x = 0; x < 4; x++)
                        Marshal.WriteInt32(image.MemoryPtr, (row * 4 + x) * 4, 0x010101 * 10 * row);
                IntPtr reference = IntPtr.Zero, live = IntPtr.Zero;
                int referenceLength = 0, liveLength = 0;

                bool done = nqTraversingCameraCode.Instance.ComputeTraversingCameraImages(new ReaderWriterLockSlim(), image, 4, 6, 2,
                    ref referenceLength, 0, 4, 0, ref live, true, true, ref reference, ref liveLength, out int firstLine);

                // The reference is expected to hold the averages of rows 2 and 3 and the live
                // profile all six rows; firstLine 2 is the row the reference averages start at.
                Assert.True(done);
                Assert.Equal(2, firstLine);
                var averages = new int[8];
                Marshal.Copy(reference, averages, 0, 2);
                Marshal.Copy(live, averages, 2, 6);
                Assert.Equal(new[] { 20, 30, 0, 10, 20, 30, 40, 50 }, averages);
                // The call allocates both arrays as unmanaged memory, so the test frees them
                // itself.
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref reference);
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref live);
            }
        }

        [Fact]
        public void TraversingImagesAreSkippedWhileTheImageIsBeingWritten()
        {
            var imageLock = new ReaderWriterLockSlim();
            // The thread ends without releasing the write lock, so the lock stays held for the
            // call below.
            var writer = new Thread(() => imageLock.EnterWriteLock());
            writer.Start();
            writer.Join();
            IntPtr reference = IntPtr.Zero, live = IntPtr.Zero;
            int referenceLength = 0, liveLength = 0;

            bool done = nqTraversingCameraCode.Instance.ComputeTraversingCameraImages(imageLock, null, 4, 6, 2,
                ref referenceLength, 0, 4, 0, ref live, true, true, ref reference, ref liveLength, out int firstLine);

            // While the write lock is held, the call returns false without reading the image,
            // which is why null can be passed, and live stays unallocated.
            Assert.False(done);
            Assert.Equal(2, firstLine);
            Assert.Equal(IntPtr.Zero, live);
        }
    }
}
