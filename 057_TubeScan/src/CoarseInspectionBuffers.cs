/*
 * Gives coarse inspection its RGB image buffers and zone layout. The four buffer getters read the
 * shared tsMemory singleton on every access rather than storing anything. ZoneInfo is forwarded
 * live from the owning RepeatInspection.
 */
using CoarseInspection;
using JalbeNix.AuxiliaryInspection;

namespace TubeScan
{
    internal class CoarseInspectionBuffers : ICoarseInspectionBuffers
    {
        private RepeatInspection m_Owner;

        /// <summary>
        /// The owner is stored without a null check, so a null owner only fails when ZoneInfo is
        /// read.
        /// </summary>
        public CoarseInspectionBuffers(RepeatInspection owner)
        {
            m_Owner = owner;
        }

        public Native.ExclusiveNativeBufferRGBTuple MinLiveGrRGB
        {
            get { return Brilato.Core.tsMemory.Instance.mMinLiveGrRGB; }
        }

        public Native.ExclusiveNativeBufferRGBTuple AvgLiveGrRGB
        {
            get { return Brilato.Core.tsMemory.Instance.mAvgLiveGrRGB; }
        }

        public Native.ExclusiveNativeBufferRGBTuple MinRefGrRGB
        {
            get { return Brilato.Core.tsMemory.Instance.MinRefGrRGB; }
        }

        public Native.ExclusiveNativeBufferRGBTuple MaxRefGrRGB
        {
            get { return Brilato.Core.tsMemory.Instance.MaxRefGrRGB; }
        }

        public InspectionZonesInfo ZoneInfo
        {
            get { return m_Owner.ZoneInfo; }
        }

    }
}
