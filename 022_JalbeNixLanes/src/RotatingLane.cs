/*
 * Presents a Lane as seen from a view that may be mirrored: when rotated, camera and screen
 * positions are reflected about the total used stripe pixel count or the control window width, so
 * left and right swap. The width properties pass straight through, because mirroring keeps the
 * distance between the two edges (T - R) - (T - L) = L - R in size. Undistorted positions are
 * computed from the already mirrored camera positions through the shared distortion service.
 * Setters mirror in the same way before writing to the opposite edge of the wrapped lane, and the
 * screen setters clamp first.
 */
using System;
using System.Diagnostics;

using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Lanes
{
    /// <summary>
    ///     Presenter for the canton interface. Wraps a <see cref="Lane"/> to add features.
    ///     Rotating lane is just like a normal lane, but it is rotated. It might be the case that LeftCam is greater than RightCam, to accomodate
    ///     the fact that left and right of the lime light might be switched.
    /// </summary>
    [DebuggerDisplay("Index={Index}, LeftMM={m_Lane.LeftMM}, WidthMM={m_Lane.WidthMM}, LeftCam={LeftCam}, WidthCam={WidthCam}, " +
        "LeftScreen={LeftScreen}, WidthScreen={WidthScreen}, Rotated={m_Rotate}")]
    class RotatingLane : ILane
    {
        /// <summary>
        ///     Underlying lane
        /// </summary>
        internal readonly Lane m_Lane;

        /// <summary>
        ///     Whether to rotate the lane
        /// </summary>
        readonly bool m_Rotate;


        public RotatingLane(Lane lane, bool rotate)
        {
            // The flag is fixed for the wrapper's lifetime; each read and write of the wrapped
            // lane is mapped through it.
            m_Rotate = rotate;
            m_Lane = lane;
        }

        /// <summary>
        ///     Whether the lane is rotated
        /// </summary>
        public bool Rotated => m_Rotate;

        /// <inheritdoc />
        public int  Index => m_Lane.Index;

        /// <inheritdoc />
        public bool Enabled
        {
            get => m_Lane.Enabled;

            set => m_Lane.Enabled = value;
        }

        /// <inheritdoc />
        public int WidthCam => m_Lane.WidthCam;


        /// <inheritdoc />
        public int LeftCam
        {
            // With a used pixel total of 1000 and a wrapped lane spanning 100 to 300, the rotated
            // LeftCam is 1000 - 300 = 700 and RightCam is 1000 - 100 = 900.
            get => m_Rotate ? Settings.StripeWidthTotalNumberOfUsedPixels - m_Lane.RightCam : m_Lane.LeftCam;

            set
            {
                if (m_Rotate)
                {
                    // The rotated left edge is the mirror of the wrapped right edge, so the value
                    // is reflected and written to RightCam; writing LeftCam here would move the
                    // opposite side.
                    value     = Settings.StripeWidthTotalNumberOfUsedPixels - value;
                    m_Lane.RightCam = value;
                }
                else
                {
                    m_Lane.LeftCam = value;
                }
            }
        }

        /// <inheritdoc />
        public int RightCam
        {
            get => m_Rotate ? Settings.StripeWidthTotalNumberOfUsedPixels - m_Lane.LeftCam : m_Lane.RightCam;

            set
            {
                if (m_Rotate)
                {
                    // Reflects back into wrapped coordinates, for example 900 becomes 100, and
                    // stores it as the wrapped LeftCam.
                    value          = Settings.StripeWidthTotalNumberOfUsedPixels - value;
                    m_Lane.LeftCam = value;
                }
                else
                {
                    m_Lane.RightCam = value;
                }
            }
        }

        /// <inheritdoc />
        public int UndistortedLeftCam
        {
            // Undistortion works on the mirrored LeftCam, so it already reflects the rotation; the
            // result is rounded to whole pixels.
            get => (int)Math.Round(DistortionService.Undistort(LeftCam));


            set
            {
                // When the requested value already matches the current undistorted position, the
                // Distort and round round trip is skipped. That way LeftCam is not rewritten with
                // a pixel that could differ after rounding.
                if (value != UndistortedLeftCam)
                {
                    int l = (int)Math.Round(DistortionService.Distort(value));
                    LeftCam = l;
                }
            }
        }

        /// <inheritdoc />
        public int UndistortedRightCam
        {
            get => (int)Math.Round(DistortionService.Undistort(RightCam));

            set
            {
                if (value != UndistortedRightCam)
                {
                    int l = (int)Math.Round(DistortionService.Distort(value));
                    RightCam = l;
                }
            }
        }

        /// <inheritdoc />
        public int UndistortedWidthCam => UndistortedRightCam - UndistortedLeftCam;

        /// <inheritdoc />
        public int LeftScreen
        {
            get => m_Rotate ? Settings.UserControlWindowWidth - m_Lane.RightScreen : m_Lane.LeftScreen;

            set
            {
                // Clamps to 0 through the window width before mirroring, so the reflected value
                // also stays inside the window.
                if (value > Settings.UserControlWindowWidth) value = Settings.UserControlWindowWidth;
                if (value < 0) value                               = 0;

                if (m_Rotate)
                {
                    value = Settings.UserControlWindowWidth - value;
                    m_Lane.RightScreen = value;
                }
                else
                {
                    m_Lane.LeftScreen = value;
                }
            }
        }

        /// <inheritdoc />
        public int RightScreen
        {
            // Same mirroring as LeftScreen, but about the window width instead of the camera pixel
            // total.
            get => m_Rotate ? Settings.UserControlWindowWidth - m_Lane.LeftScreen : m_Lane.RightScreen;

            set
            {
                if (value > Settings.UserControlWindowWidth) value = Settings.UserControlWindowWidth;
                if (value < 0) value                               = 0;

                if (m_Rotate)
                {
                    value = Settings.UserControlWindowWidth - value;
                    m_Lane.LeftScreen = value;
                }
                else
                {
                    m_Lane.RightScreen = value;
                }
            }
        }

        /// <inheritdoc />
        public double LeftMM => m_Rotate ^ !DistortionService.EquallyOriented ? m_Lane.RightMM : m_Lane.LeftMM;

        /// <inheritdoc />
        public double RightMM => m_Rotate ^ !DistortionService.EquallyOriented ? m_Lane.LeftMM : m_Lane.RightMM;

        /// <inheritdoc />
        public bool EquallyOriented
        {
            // Reports true when the rotation and the distortion service's orientation cancel out,
            // which is when both flip or neither does; the MM properties swap edges on exactly the
            // opposite condition.
            get => !(m_Rotate ^ !DistortionService.EquallyOriented);

            // Orientation comes from the rotation flag and the service, so it cannot be assigned.
            set => throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void MoveAllLanesMM(double distance) => m_Lane.MoveAllLanesMM(distance);


        /// <inheritdoc />
        public int WidthScreen => m_Lane.WidthScreen;

        /// <inheritdoc />
        public void Remove(int dividerIndex) => m_Lane.Remove(dividerIndex, m_Rotate);

        /// <summary>
        ///     Access to the lane settings
        /// </summary>
        ILaneDividerSettings Settings => m_Lane.Settings;

        /// <summary>
        ///     Access to the distortion service
        /// </summary>
        static IDistortionService DistortionService => ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;
    }
}
