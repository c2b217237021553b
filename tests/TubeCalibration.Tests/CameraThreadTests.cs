/*
 * Checks how the calibration camera thread treats one grab cycle. When every camera delivered a
 * stripe, CameraFrameEvent fires once with the stripes' data pointers in camera order, and every
 * stripe is unlocked once whether or not the cycle was shown. The nested Stripe counts its
 * unlocks, and the nested Thread feeds a cycle straight into the protected frame handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brilato.Core;
using JalbeNix.Vision.Contracts;
using TubeContracts.Hardware;
using Xunit;

namespace TubeCalibration.Tests
{
    /// <summary>
    /// The camera thread hands each grab cycle to the window and frees the camera buffers.
    /// </summary>
    public class CameraThreadTests
    {
        private class Stripe : ISimpleCameraStripe
        {
            /// <summary>
            /// Data is just the given number cast to a pointer, so the test can tell the stripes
            /// apart in the event.
            /// </summary>
            public Stripe(int data) { Data = (IntPtr)data; }
            public IntPtr Data { get; }
            public int Unlocks { get; private set; }
            public void Unlock(string reason) => Unlocks++;
        }

        private class Thread : uEyeCalibrationThreadClass
        {
            public Thread() : base(2, false, true, false, null, ThreadPriority.Normal) { }

            /// <summary>The thread takes the camera control, which needs the camera service.</summary>
            static Thread() => new JalbeNix.Vision.Services.CameraService();
            /// <summary>
            /// Wraps the given stripes in a CamLineCounters and passes it to doEventCameraFrame on
            /// the calling thread as one grab cycle.
            /// </summary>
            public void Frame(params ISimpleCameraStripe[] stripes) =>
                doEventCameraFrame(new CamLineCounters(new CamLineCounters(2), new int[2], stripes, new List<StripeInfo>(), 16, 0));
        }

        [Fact]
        public void EveryCameraStripeOfACycleReachesTheWindowAndIsUnlocked()
        {
            var thread = new Thread();
            var shown = new List<IntPtr[]>();
            thread.CameraFrameEvent += images => shown.Add(images);
            Stripe first = new Stripe(100), second = new Stripe(200);

            thread.Frame(first, second);

            // Assert.Single fails unless exactly one cycle was shown, and the pointers must arrive
            // in the order the stripes were passed.
            Assert.Equal(new[] { (IntPtr)100, (IntPtr)200 }, Assert.Single(shown));
            Assert.Equal(new[] { 1, 1 }, new[] { first.Unlocks, second.Unlocks });
        }

        [Fact]
        public void CycleWithAMissingStripeIsNotShownButItsStripesAreFreed()
        {
            var thread = new Thread();
            var shown = 0;
            thread.CameraFrameEvent += images => shown++;
            var only = new Stripe(100);

            // The null entry is a camera that delivered nothing in this cycle.
            thread.Frame(only, null);

            Assert.Equal(0, shown);
            Assert.Equal(1, only.Unlocks);
        }
    }
}
