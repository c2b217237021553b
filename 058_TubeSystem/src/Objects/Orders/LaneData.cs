/*
 * Describes one lane of a web in three coordinate spaces: millimetres, camera pixels and screen
 * pixels. Each space stores a left edge and a width, and the right edge is always computed as left
 * plus width. Camera edges can also be read and written in undistorted form by round-tripping
 * through the distortion service. Lanes are built from LaneSize entries, either with a fixed
 * millimetre-per-pixel resolution or through the distortion service and the lane divider scale,
 * and Scale derives a copy with smaller camera values.
 */
using System;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Structs;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Objects.Orders
{
    [Serializable]
    public class LaneData : IWebLane, ILane
    {
        public double LeftMM { get; private set; }
        public double RightMM => LeftMM + WidthMM;
        public double WidthMM { get; private set; }
        public int Index { get; private set; }
        public bool EquallyOriented { get; private set; }
        public int LeftCam { get; private set; }
        public int RightCam => LeftCam + WidthCam;
        public int WidthCam { get; private set; }

        public int UndistortedLeftCam
        {
            // Stored camera values are in distorted form; the getter maps LeftCam through the
            // service and rounds to a whole pixel.
            get => (int) Math.Round(DistortionService.Undistort(LeftCam));
            set
            {
                // Comparing with the current undistorted value skips a needless distort/undistort
                // round trip, so rounding cannot shift LeftCam. WidthCam is kept, so moving the
                // left edge moves the right edge too; when both edges change, set left before
                // right.
                if (value != UndistortedLeftCam)
                {
                    var dist = (int) Math.Round(DistortionService.Distort(value));
                    LeftCam = dist;
                }
            }
        }

        public int UndistortedRightCam
        {
            get => (int) Math.Round(DistortionService.Undistort(RightCam));
            set
            {
                if (value != UndistortedRightCam)
                {
                    var dist = (int) Math.Round(DistortionService.Distort(value));
                    // The width is taken against the current LeftCam, e.g. LeftCam 100 and a
                    // distorted right of 250 give WidthCam 150.
                    WidthCam = dist - LeftCam;
                }
            }
        }

        public int UndistortedWidthCam => UndistortedRightCam - UndistortedLeftCam;

        public int LeftScreen { get; private set; }
        public int RightScreen => LeftScreen + WidthScreen;
        public int WidthScreen { get; private set; }

        private bool m_Enabled = true;

        public bool Enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public LaneData() { }

        /// <summary>
        /// Only the camera values are divided, e.g. LeftCam 300 with divisor 2 becomes 150;
        /// millimetre and screen values are copied unchanged.
        /// </summary>
        public static IWebLane Scale(IWebLane lane, double divisor)
        {
            return new LaneData
            {
                LeftMM = lane.LeftMM,
                WidthMM = lane.WidthMM,
                LeftCam = (int) Math.Round(lane.LeftCam / divisor),
                WidthCam = (int) Math.Round(lane.WidthCam / divisor),
                LeftScreen = lane.LeftScreen,
                WidthScreen = lane.WidthScreen,
                Index = lane.Index,
                Enabled = lane.Enabled,
                EquallyOriented = lane.EquallyOriented
            };
        }

        public LaneData(int idx, LaneSize lane, double resolution)
        {
            Index = idx;
            LeftMM = lane.Left;
            WidthMM = lane.Width;
            // Resolution is millimetres per pixel: Left 50 with resolution 0.1 gives LeftCam 500.
            // Screen values stay 0 here.
            LeftCam = (int) (Math.Round(lane.Left / resolution));
            WidthCam = (int) (Math.Round(lane.Width / resolution));
        }

        public LaneData(int idx, LaneSize[] laneSize)
        {
            // When the first lane starts below MinLeftMM, every lane is shifted by the gap. For
            // example, a first Left of -2 with MinLeftMM 0 gives a shift of 2, so a lane at 10
            // lands at 12.
            var aRoundingError = laneSize[0].Left;
            var expectedRepeatLeft = 0d;

            if (aRoundingError < LaneService.MinLeftMM)
                expectedRepeatLeft = LaneService.MinLeftMM - aRoundingError;

            this.LeftMM = expectedRepeatLeft + laneSize[idx].Left;
            this.WidthMM = laneSize[idx].Width;
            var left = (int)Math.Round(DistortionService.GetAbsolutePositionOutsidePX(this.LeftMM));
            var right = (int)Math.Round(DistortionService.GetAbsolutePositionOutsidePX(this.LeftMM + this.WidthMM));
            // The pixel mapping may run opposite to the millimetre axis, so the smaller pixel
            // becomes the left edge and the width stays non-negative.
            this.LeftCam = Math.Min(left, right);
            this.WidthCam = Math.Abs(right - left);
            this.Index = idx;

            var laneDividerScale = LaneDividerSettings.UserControlScale;

            LeftScreen = (int)Math.Round(LeftCam * laneDividerScale);
            WidthScreen = (int)Math.Round(WidthCam * laneDividerScale);
        }


        /// <summary>
        /// The services and settings are looked up in the registry on every access, not cached.
        /// </summary>
        private IDistortionService DistortionService => Services[ServiceType.Distortion] as IDistortionService;
        private ILaneService LaneService => Services[ServiceType.Lane] as ILaneService;
        private ILaneDividerSettings LaneDividerSettings => Settings[SettingsType.LaneDivider] as ILaneDividerSettings;
  }
}
