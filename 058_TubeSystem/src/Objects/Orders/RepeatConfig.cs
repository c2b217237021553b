/*
 * Holds the geometry of a print repeat: height and width in millimetres and pixels, resolution,
 * lanes and middle positions. Legacy XML values arrive through the obsolete RepeatHeight,
 * RepeatWidth and Lanes setters, which only act while IsDeserializing is set and always read back
 * as null. They convert millimetres to pixels as soon as Resolution is known. Because Resolution
 * may be read after them, its setter completes any pending conversion. ScalePixels derives a copy
 * whose pixel values fit a target width.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using JalbeNix.ServiceRegistry;
using JalbeNix.Serialization.Xml;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Structs;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Objects.Orders
{
    [Serializable]
    public class RepeatConfig : IRepeatConfig, ICustomDeserializable
    {
        /// <summary>
        /// This flag gates the legacy setters; outside deserialization they ignore every write. It
        /// is not itself serialized.
        /// </summary>
        [XmlIgnore] public bool IsDeserializing { get; set; }

        [Obsolete, DefaultValue(null)]
        public double? RepeatHeight
        {
            get { return null; }
            set
            {
                // Only positive values are taken. If Resolution is already known the pixels are
                // computed now, e.g. 300 mm at 0.5 gives 600 px; otherwise the Resolution setter
                // computes them later.
                if (IsDeserializing && value.HasValue && value > 0)
                {
                    RepeatHeightMM = value.Value;
                    if (Resolution > 0)
                        RepeatHeightPX = (int)Math.Round(RepeatHeightMM / Resolution);
                }
            }
        }

        private double m_Resolution;

        /// <summary>
        /// Holds legacy lane sizes until a resolution is available to convert them into WebLanes.
        /// </summary>
        private LaneSize[] m_Lanes;

        [Obsolete, DefaultValue(null)]
        public LaneSize[] Lanes
        {
            get { return null; }
            set
            {
                // Legacy lanes are ignored once WebLanes already exists, so they never overwrite
                // lanes that are already set.
                if (IsDeserializing && value != null && WebLanes == null)
                {
                    m_Lanes = value;
                    if (Resolution > 0)
                    {
                        WebLanes = new IWebLane[value.Length];
                        for (int i = 0; i < value.Length; i++)
                        {
                            WebLanes[i] = new LaneData(i, value[i], Resolution);
                        }
                        // Clearing the pending lanes stops the Resolution setter from building
                        // them a second time.
                        m_Lanes = null;
                    }
                }
            }
        }

        [Obsolete, DefaultValue(null)]
        public double? RepeatWidth
        {
            get { return null; }
            set
            {
                if (IsDeserializing && value.HasValue && value > 0)
                {
                    RepeatWidthMM = value.Value;
                    if (Resolution > 0)
                        RepeatWidthPX = (int)Math.Round(RepeatWidthMM / Resolution);
                }
            }
        }

        public double RepeatWidthMM { get; private set; }
        public int RepeatWidthPX { get; private set; }
        public double RepeatHeightMM { get; private set; }
        public int RepeatHeightPX { get; private set; }

        public double Resolution
        {
            get => m_Resolution;
            set
            {
                // The value is always stored, but conversions run only during deserialization and
                // only for a positive resolution.
                m_Resolution = value;
                if (IsDeserializing && m_Resolution > 0)
                {
                    if (RepeatHeightMM > 0)
                        RepeatHeightPX = (int)Math.Round(RepeatHeightMM / m_Resolution);
                    if (RepeatWidthMM > 0)
                        RepeatWidthPX = (int)Math.Round(RepeatWidthMM / m_Resolution);
                    // This completes a Lanes value that arrived before the resolution.
                    if (m_Lanes != null && WebLanes == null)
                    {
                        WebLanes = new IWebLane[m_Lanes.Length];
                        for (int i = 0; i < m_Lanes.Length; i++)
                        {
                            WebLanes[i] = new LaneData(i, m_Lanes[i], Resolution);
                        }
                        m_Lanes = null;
                    }
                }
            }
        }

        public int LaneCount { get; private set; }
        public int ImagesPerLane { get; private set; }
        public bool RotateLiveImage { get; private set; }

        public double WebWidthMM { get; private set; }
        public IWebLane[] WebLanes { get; private set; }

        public double DeviceMiddleMM { get; private set; }
        public double CameraMiddleMM { get; private set; }
        public bool MeasuredFromFront { get; private set; } = true;

        public IRepeatConfig ScalePixels(double width)
        {
            // The divisor is current pixels per target pixel. For example, RepeatWidthPX 2000 and
            // width 500 give a divisor of 4, so 2000 px becomes 500 and resolution 0.1 becomes
            // 0.4. A zero RepeatWidthPX gives divisor 0 and a null result. Resolution is set here
            // outside deserialization, so its setter does no conversion.
            var divisor = (double) RepeatWidthPX / width;
            if (divisor == 0)
                return null;
            return new RepeatConfig
            {
                RepeatHeightMM = RepeatHeightMM,
                RepeatHeightPX = (int)Math.Round(RepeatHeightPX / divisor),
                RepeatWidthMM = RepeatWidthMM,
                RepeatWidthPX = (int)Math.Round(RepeatWidthPX / divisor),
                Resolution = Resolution * divisor,
                RotateLiveImage = RotateLiveImage,
                LaneCount = LaneCount,
                ImagesPerLane = ImagesPerLane,
                MeasuredFromFront = MeasuredFromFront,
                DeviceMiddleMM = DeviceMiddleMM,
                CameraMiddleMM = CameraMiddleMM,
                WebLanes = LaneSizesPx(WebLanes, divisor)
            };
        }

        public RepeatConfig() { }

        /// <summary>
        /// The repeat width also becomes WebWidthMM, and the lane array is stored by reference.
        /// </summary>
        public RepeatConfig(double aRepeatHeightMM, int aRepeatHeightPX, double aRepeatLeft, double aRepeatWidthMM,
            int aRepeatWidthPX, double aResolution, int aLaneCount, int aImagesPerLane, bool aRotateLiveImage, IWebLane[] aLanes, double deviceMiddle,
            double cameraMiddle, bool measuredFromFront)
        {
            RepeatHeightMM = aRepeatHeightMM;
            RepeatHeightPX = aRepeatHeightPX;
            RepeatWidthMM = aRepeatWidthMM;
            RepeatWidthPX = aRepeatWidthPX;
            RepeatLeftMM = aRepeatLeft;
            Resolution = aResolution;
            LaneCount = aLaneCount;
            ImagesPerLane = aImagesPerLane;
            RotateLiveImage = aRotateLiveImage;
            WebWidthMM = aRepeatWidthMM;
            MeasuredFromFront = measuredFromFront;
            DeviceMiddleMM = deviceMiddle;
            CameraMiddleMM = cameraMiddle;
            WebLanes = aLanes;
        }

        public RepeatConfig(IRepeatConfig other)
        {
            RepeatHeightMM = other.RepeatHeightMM;
            RepeatHeightPX = other.RepeatHeightPX;
            RepeatWidthMM = other.RepeatWidthMM;
            RepeatWidthPX = other.RepeatWidthPX;
            Resolution = other.Resolution;
            LaneCount = other.LaneCount;
            ImagesPerLane = other.ImagesPerLane;
            RotateLiveImage = other.RotateLiveImage;
            WebWidthMM = other.WebWidthMM;
            MeasuredFromFront = other.MeasuredFromFront;
            DeviceMiddleMM = other.DeviceMiddleMM;
            CameraMiddleMM = other.CameraMiddleMM;
            // The lane array is shared with the source, not copied.
            WebLanes = other.WebLanes;
            if (other is RepeatConfig otherRc)
            {
                if (otherRc.Lanes != null && WebLanes != null)
                {
                    WebLanes = new IWebLane[otherRc.Lanes.Length];
                    for (int i = 0; i < otherRc.Lanes.Length; i++)
                    {
                        WebLanes[i] = new LaneData(i, otherRc.Lanes);
                    }
                }

                if (otherRc.RepeatHeight.HasValue && RepeatHeightMM == 0)
                {
                    RepeatHeightMM = otherRc.RepeatHeight.Value;
                    RepeatHeightPX = (int) Math.Round(RepeatHeightMM / Resolution);
                }

                if (otherRc.RepeatWidth.HasValue && RepeatWidthMM == 0)
                {
                    RepeatWidthMM = otherRc.RepeatWidth.Value;
                    RepeatWidthPX = (int) Math.Round(RepeatWidthMM / Resolution);
                }
            }
        }

        /// <summary>
        /// A null array passes through. Otherwise each lane becomes a new LaneData scaled by
        /// LaneData.Scale.
        /// </summary>
        private static IWebLane[] LaneSizesPx(IWebLane[] value, double divisor)
        {
            if (value == null)
                return null;
            var result = new IWebLane[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = LaneData.Scale(value[i], divisor);
            }
            return result;
        }

        private IDistortionService DistortionService => Services[ServiceType.Distortion] as IDistortionService;
        private ILaneService LaneService => Services[ServiceType.Lane] as ILaneService;
        public double RepeatLeftMM { get; private set; }
    }
}
