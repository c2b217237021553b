/*
 * Holds a fixed copy of a lane's positions, taken once in the constructor, so later changes to the
 * source lane do not show through. Only left edges and widths are stored, and right edges are
 * derived as left plus width. A RotatingLane source therefore yields consistent values, because
 * its width equals its mirrored right minus left. Either constructor can build the copy. The one
 * taking ILane does not assign the millimetre values, so LeftMM, WidthMM and RightMM stay 0.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection;

namespace JalbeNix.Lanes
{
    /// <summary>
    ///     Unchangeable copy of a lane, taken when a snapshot of the lanes is made.
    /// </summary>
    class SnapshotLane : IWebLane, ILane
    {
        /// <summary>
        ///     Whether the lane was enabled
        /// </summary>
        readonly bool m_Enabled;

        /// <summary>
        /// Shows only camera values, the index and the enabled state, which are the fields both
        /// constructors fill.
        /// </summary>
        public override string ToString() => $"LeftCam: {LeftCam}, WidthCam: {WidthCam}, Index: {Index}, Enabled: {Enabled}";

        /// <inheritdoc />
        public double LeftMM { get; private set; }

        /// <inheritdoc />
        public double RightMM => LeftMM + WidthMM;

        /// <inheritdoc />
        public double WidthMM { get; private set; }

        /// <inheritdoc />
        public bool EquallyOriented { get; private set; }

        /// <inheritdoc />
        public int Index { get; private set; }

        /// <inheritdoc />
        public int LeftCam { get; private set; }

        /// <inheritdoc />
        public int RightCam => LeftCam + WidthCam;

        /// <inheritdoc />
        public int WidthCam { get; private set; }

        /// <inheritdoc />
        public int UndistortedLeftCam { get; private set; }

        /// <inheritdoc />
        public int UndistortedRightCam => UndistortedLeftCam + UndistortedWidthCam;

        /// <inheritdoc />
        public int UndistortedWidthCam { get; private set; }

        /// <inheritdoc />
        public int LeftScreen { get; private set; }

        /// <inheritdoc />
        public int RightScreen => LeftScreen + WidthScreen;

        /// <inheritdoc />
        public int WidthScreen { get; private set; }

        /// <inheritdoc />
        public bool Enabled
        {
            get => m_Enabled;
            // A snapshot cannot be enabled or disabled; any write throws.
            set => throw new System.NotSupportedException();
        }

        /// <summary>
        /// Copies the millimetre, camera, screen and undistorted values together with the
        /// orientation, index and enabled flag.
        /// </summary>
        public SnapshotLane(IWebLane other)
        {
            LeftMM = other.LeftMM;
            WidthMM = other.WidthMM;
            LeftCam = other.LeftCam;
            WidthCam  = other.WidthCam;
            LeftScreen = other.LeftScreen;
            WidthScreen = other.WidthScreen;
            UndistortedLeftCam = other.UndistortedLeftCam;
            UndistortedWidthCam = other.UndistortedWidthCam;
            EquallyOriented = other.EquallyOriented;

            Index = other.Index;
            m_Enabled = other.Enabled;
        }

        /// <summary>
        /// Copies the same fields as the IWebLane constructor except LeftMM and WidthMM, which keep
        /// their default of 0.
        /// </summary>
        public SnapshotLane(ILane other)
        {
            LeftCam = other.LeftCam;
            WidthCam  = other.WidthCam;
            UndistortedLeftCam = other.UndistortedLeftCam;
            UndistortedWidthCam = other.UndistortedWidthCam;
            EquallyOriented = other.EquallyOriented;
            LeftScreen = other.LeftScreen;
            WidthScreen = other.WidthScreen;
            Index = other.Index;
            m_Enabled = other.Enabled;
        }
    }
}
