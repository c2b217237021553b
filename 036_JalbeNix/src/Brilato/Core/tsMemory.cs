namespace Brilato.Core
{
    using System;
    using System.Threading;
    using JalbeNix.ServiceRegistry;
    using Native;
    using TubeContracts.Configuration;

    /// <summary>
    /// The image memory shared by the camera, inspection and display threads. Created once the
    /// camera sizes are known.
    /// </summary>
    public class tsMemory : IDisposable
    {
        public static tsMemory Instance;

        /// <summary>
        /// Ring of the stripes of all cameras side by side, addressed by camera line.
        /// </summary>
        public ExclusiveNativeBuffer StripedBitmapRingBuffer;

        /// <summary>
        /// Per-pixel white balance gains of each stripe camera, and the buffers filled while the
        /// others are in use (see <see cref="tsProductionData.UseWhiteBalanceShadowBuffer"/>).
        /// </summary>
        public ExclusiveNativeBuffer[] WhiteBalanceBuffer;

        public ExclusiveNativeBuffer[] WhiteBalanceShadowBuffer;

        /// <summary>
        /// Memory whose buffers the caller sets.
        /// </summary>
        public tsMemory()
        {
        }

        /// <summary>
        /// Allocates the buffers for a repeat of requiredWidth x requiredHeight pixels (stripe
        /// cameras side by side) and for the images of the traversing camera. Inspection buffers
        /// are subsampled as the inspection settings say; the ring buffer holds the number of
        /// lines the inspection settings give.
        /// </summary>
        public tsMemory(int requiredWidth, int requiredHeight, int numberOfStripeCameras, int stripeWidthPerCamera, int cameraSensorHeightOfStripeCameras,
            int maxDistanceBetweenTraversingCameraImages_StripeCameraLines, int traversingCameraImagesLength, int traversingCameraImageWidth, int traversingCameraImageHeight)
        {
            CurrentWidth = requiredWidth;
            CurrentHeight = requiredHeight;
            CurrentNumberOfCameras = numberOfStripeCameras;
            CurrentStripeWidthPerCamera = stripeWidthPerCamera;
            CurrentCameraSensorHeightOfStripeCameras = cameraSensorHeightOfStripeCameras;
            CurrentMaxDistanceBetweenTraversingCameraImages_StripeCameraLines = maxDistanceBetweenTraversingCameraImages_StripeCameraLines;
            CurrentTraversingCameraImagesLength = traversingCameraImagesLength;
            CurrentTraversingCameraImageWidth = traversingCameraImageWidth;
            CurrentTraversingCameraImageHeight = traversingCameraImageHeight;

            var inspection = (IInspectionSettings)ServiceExtensions.Settings[SettingsType.Inspection];
            var width = requiredWidth;
            var height = requiredHeight;
            var subWidth = width / Math.Max(1, inspection.SubsamplingHorizontal);
            var subHeight = height / Math.Max(1, inspection.SubsamplingVertical);

            StripedBitmapRingBuffer = new ExclusiveNativeBuffer("StripedBitmapRingBuffer", width, (int)inspection.StripedBitmapRingBufferLines, isCircular: true);
            WhiteBalanceBuffer = new ExclusiveNativeBuffer[numberOfStripeCameras];
            WhiteBalanceShadowBuffer = new ExclusiveNativeBuffer[numberOfStripeCameras];
            for (var i = 0; i < numberOfStripeCameras; i++)
            {
                WhiteBalanceBuffer[i] = new ExclusiveNativeBuffer("WhiteBalanceBuffer" + i, stripeWidthPerCamera, cameraSensorHeightOfStripeCameras);
                WhiteBalanceShadowBuffer[i] = new ExclusiveNativeBuffer("WhiteBalanceShadowBuffer" + i, stripeWidthPerCamera, cameraSensorHeightOfStripeCameras);
            }

            mSnapshot = new ExclusiveNativeBuffer("Snapshot", width, height);
            mReferenceClone = new ExclusiveNativeBuffer("ReferenceClone", subWidth, subHeight);
            mReferenceCloneCopy = new ExclusiveNativeBuffer("ReferenceCloneCopy", subWidth, subHeight);
            mReferenceAveragingCloneDownsampled = new ExclusiveNativeBuffer("ReferenceAveragingCloneDownsampled", subWidth, subHeight);
            mCurrentLiveImageDownsampled = new ExclusiveNativeBuffer("CurrentLiveImageDownsampled", subWidth, subHeight);
            mRollMapDefectImageBuffer = new ExclusiveNativeBuffer("RollMapDefectImage", width, height);
            mRollMapDefectMaskBuffer = new ExclusiveNativeBuffer("RollMapDefectMask", width, height);
            mRollMapDefectReferenceBuffer = new ExclusiveNativeBuffer("RollMapDefectReference", width, height);

            mMinRefGrRGBTmp = new ExclusiveNativeBufferGrRGBTuple("MinRefTmp", subWidth, subHeight);
            mMaxRefGrRGBTmp = new ExclusiveNativeBufferGrRGBTuple("MaxRefTmp", subWidth, subHeight);
            mMinLiveGrRGB = new ExclusiveNativeBufferGrRGBTuple("MinLive", subWidth, subHeight);
            mMaxLiveGrRGB = new ExclusiveNativeBufferGrRGBTuple("MaxLive", subWidth, subHeight);
            mAvgLiveGrRGB = new ExclusiveNativeBufferGrRGBTuple("AvgLive", subWidth, subHeight);

            m_MinRef = new[] { new ExclusiveNativeBufferGrRGBTuple("MinRef0", subWidth, subHeight), new ExclusiveNativeBufferGrRGBTuple("MinRef1", subWidth, subHeight) };
            m_MaxRef = new[] { new ExclusiveNativeBufferGrRGBTuple("MaxRef0", subWidth, subHeight), new ExclusiveNativeBufferGrRGBTuple("MaxRef1", subWidth, subHeight) };
            m_AvgRef = new[] { new ExclusiveNativeBufferGrRGBTuple("AvgRef0", subWidth, subHeight), new ExclusiveNativeBufferGrRGBTuple("AvgRef1", subWidth, subHeight) };
            m_InspectionZones = new[] { new ExclusiveNativeBuffer("InspectionZones0", subWidth, subHeight), new ExclusiveNativeBuffer("InspectionZones1", subWidth, subHeight) };
            m_PrimaryInspectionZonesByte = new[] { new ExclusiveNativeBuffer("PrimaryInspectionZones0", subWidth, subHeight, 1), new ExclusiveNativeBuffer("PrimaryInspectionZones1", subWidth, subHeight, 1) };
            m_FeatureMapByte = new[] { new ExclusiveNativeBuffer("FeatureMapByte0", width, height, 1), new ExclusiveNativeBuffer("FeatureMapByte1", width, height, 1) };
            m_FeatureMapByteDownsampled = new[] { new ExclusiveNativeBuffer("FeatureMapByteDownsampled0", subWidth, subHeight, 1), new ExclusiveNativeBuffer("FeatureMapByteDownsampled1", subWidth, subHeight, 1) };
            m_FeatureMapDWord = new[] { new ExclusiveNativeBuffer("FeatureMapDWord0", subWidth, subHeight), new ExclusiveNativeBuffer("FeatureMapDWord1", subWidth, subHeight) };

            TraversingCameraImages = new ExclusiveNativeBuffer[traversingCameraImagesLength];
            TraversingCameraImageReaderWriterLockSlims = new ReaderWriterLockSlim[traversingCameraImagesLength];
            for (var i = 0; i < traversingCameraImagesLength; i++)
            {
                TraversingCameraImages[i] = new ExclusiveNativeBuffer("TraversingCameraImage" + i, traversingCameraImageWidth, traversingCameraImageHeight);
                TraversingCameraImageReaderWriterLockSlims[i] = new ReaderWriterLockSlim();
            }
            TraversingCameraReferenceImage = new ExclusiveNativeBuffer("TraversingCameraReferenceImage", traversingCameraImageWidth, traversingCameraImageHeight);
            mReferenceImageSequence = new ExclusiveNativeBuffer("ReferenceImageSequence", width, Math.Max(1, maxDistanceBetweenTraversingCameraImages_StripeCameraLines));
        }

        public int CurrentWidth { get; }
        public int CurrentHeight { get; }
        public int CurrentNumberOfCameras { get; }
        public int CurrentStripeWidthPerCamera { get; }
        public int CurrentCameraSensorHeightOfStripeCameras { get; }
        public int CurrentMaxDistanceBetweenTraversingCameraImages_StripeCameraLines { get; }
        public int CurrentTraversingCameraImagesLength { get; }
        public int CurrentTraversingCameraImageWidth { get; }
        public int CurrentTraversingCameraImageHeight { get; }

        /// <summary>
        /// Work buffers of the repeat processing.
        /// </summary>
        public ExclusiveNativeBuffer mSnapshot;
        public ExclusiveNativeBuffer mReferenceClone;
        public ExclusiveNativeBuffer mReferenceCloneCopy;
        public ExclusiveNativeBuffer mReferenceAveragingCloneDownsampled;
        public ExclusiveNativeBuffer mCurrentLiveImageDownsampled;
        public ExclusiveNativeBuffer mRollMapDefectImageBuffer;
        public ExclusiveNativeBuffer mRollMapDefectMaskBuffer;
        public ExclusiveNativeBuffer mRollMapDefectReferenceBuffer;
        public ExclusiveNativeBuffer mReferenceImageSequence;
        public ExclusiveNativeBufferGrRGBTuple mMinRefGrRGBTmp;
        public ExclusiveNativeBufferGrRGBTuple mMaxRefGrRGBTmp;
        public ExclusiveNativeBufferGrRGBTuple mMinLiveGrRGB;
        public ExclusiveNativeBufferGrRGBTuple mMaxLiveGrRGB;
        public ExclusiveNativeBufferGrRGBTuple mAvgLiveGrRGB;

        /// <summary>
        /// Images of the traversing camera, each guarded by its own lock, and its reference image.
        /// </summary>
        public ExclusiveNativeBuffer[] TraversingCameraImages;
        public ReaderWriterLockSlim[] TraversingCameraImageReaderWriterLockSlims;
        public ExclusiveNativeBuffer TraversingCameraReferenceImage;
        public readonly object TraversingCameraReferenceImageLock = new object();

        // The reference buffers are double buffered: a new reference is built in the shadow
        // buffers while inspection reads the others; toggling swaps them.
        private readonly ExclusiveNativeBufferGrRGBTuple[] m_MinRef;
        private readonly ExclusiveNativeBufferGrRGBTuple[] m_MaxRef;
        private readonly ExclusiveNativeBufferGrRGBTuple[] m_AvgRef;
        private readonly ExclusiveNativeBuffer[] m_InspectionZones;
        private readonly ExclusiveNativeBuffer[] m_PrimaryInspectionZonesByte;
        private readonly ExclusiveNativeBuffer[] m_FeatureMapByte;
        private readonly ExclusiveNativeBuffer[] m_FeatureMapByteDownsampled;
        private readonly ExclusiveNativeBuffer[] m_FeatureMapDWord;
        private int m_MinMax;
        private int m_Zones;

        /// <summary>
        /// True while the second of the two min/max buffers is the one in use.
        /// </summary>
        public bool UseShadowBufferMinMax => m_MinMax == 1;

        public bool MinMaxBufferReady { get; private set; }

        public bool InspectionZonesBufferReady { get; private set; }

        public ExclusiveNativeBufferGrRGBTuple MinRefGrRGB => m_MinRef[m_MinMax];
        public ExclusiveNativeBufferGrRGBTuple MaxRefGrRGB => m_MaxRef[m_MinMax];
        public ExclusiveNativeBufferGrRGBTuple AvgRefGrRGB => m_AvgRef[m_MinMax];
        public ExclusiveNativeBufferGrRGBTuple MinRefGrRGBShadow => m_MinRef[1 - m_MinMax];
        public ExclusiveNativeBufferGrRGBTuple MaxRefGrRGBShadow => m_MaxRef[1 - m_MinMax];
        public ExclusiveNativeBufferGrRGBTuple AvgRefGrRGBShadow => m_AvgRef[1 - m_MinMax];

        public ExclusiveNativeBuffer InspectionZones => m_InspectionZones[m_Zones];
        public ExclusiveNativeBuffer InspectionZonesShadow => m_InspectionZones[1 - m_Zones];
        public ExclusiveNativeBuffer PrimaryInspectionZonesByte => m_PrimaryInspectionZonesByte[m_Zones];
        public ExclusiveNativeBuffer PrimaryInspectionZonesShadowByte => m_PrimaryInspectionZonesByte[1 - m_Zones];
        public ExclusiveNativeBuffer FeatureMapByte => m_FeatureMapByte[m_Zones];
        public ExclusiveNativeBuffer FeatureMapByteShadow => m_FeatureMapByte[1 - m_Zones];
        public ExclusiveNativeBuffer FeatureMapByteDownsampled => m_FeatureMapByteDownsampled[m_Zones];
        public ExclusiveNativeBuffer FeatureMapByteShadowDownsampled => m_FeatureMapByteDownsampled[1 - m_Zones];
        public ExclusiveNativeBuffer FeatureMapDWord => m_FeatureMapDWord[m_Zones];
        public ExclusiveNativeBuffer FeatureMapDWordShadow => m_FeatureMapDWord[1 - m_Zones];

        /// <summary>
        /// The min/max reference built in the shadow buffers becomes the one in use.
        /// </summary>
        public void ToggleMinMaxBuffer()
        {
            m_MinMax = 1 - m_MinMax;
            MinMaxBufferReady = true;
        }

        /// <summary>
        /// The inspection zones and feature maps built in the shadow buffers become the ones in use.
        /// </summary>
        public void ToggleInspectionZonesBuffer()
        {
            m_Zones = 1 - m_Zones;
            InspectionZonesBufferReady = true;
        }

        /// <summary>
        /// No reference is in use any more (a new one must be built before inspecting).
        /// </summary>
        public void ResetShadowBuffers()
        {
            MinMaxBufferReady = false;
            InspectionZonesBufferReady = false;
        }

        public void Dispose()
        {
            void Free(IDisposable d) => d?.Dispose();
            Free(StripedBitmapRingBuffer);
            foreach (var b in WhiteBalanceBuffer ?? new ExclusiveNativeBuffer[0]) Free(b);
            foreach (var b in WhiteBalanceShadowBuffer ?? new ExclusiveNativeBuffer[0]) Free(b);
            foreach (var b in new IDisposable[] { mSnapshot, mReferenceClone, mReferenceCloneCopy, mReferenceAveragingCloneDownsampled, mCurrentLiveImageDownsampled,
                mRollMapDefectImageBuffer, mRollMapDefectMaskBuffer, mRollMapDefectReferenceBuffer, mReferenceImageSequence, mMinRefGrRGBTmp, mMaxRefGrRGBTmp,
                mMinLiveGrRGB, mMaxLiveGrRGB, mAvgLiveGrRGB, TraversingCameraReferenceImage }) Free(b);
            foreach (var set in new IDisposable[][] { m_MinRef, m_MaxRef, m_AvgRef, m_InspectionZones, m_PrimaryInspectionZonesByte, m_FeatureMapByte, m_FeatureMapByteDownsampled, m_FeatureMapDWord, TraversingCameraImages, TraversingCameraImageReaderWriterLockSlims })
            {
                foreach (var b in set ?? new IDisposable[0]) Free(b);
            }
        }
    }
}
