/*
 * Holds the net label counters of one lane, and serves as the base for the web-wide totals. It
 * derives lost labels and the net difference from six counters that Clear resets. CopyTo and the
 * binary read and write move five of them, leaving notInspectedLabelsInWasteZones out. Binary
 * access goes through explicit interface members that forward to protected virtual methods, so a
 * derived class can extend the stream.
 */
using System;
using System.IO;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public class LaneNetCountersSupport : IBinaryAccess
    {
        /// <summary>
        /// These are label counts inside and outside user waste zones. The web-level calculation
        /// writes them directly on each lane object as well as on the totals.
        /// </summary>
        protected internal long notAcceptedSingleDefectsInsideUwzCount = 0;
        protected internal long notAcceptedOverflowDefectsInsideUwzCount = 0;
        protected internal long acceptedSingleDefectsInsideUwzCount = 0;

        protected internal long zonesSpaceInLabels = 0;
        protected internal long notInspectedLabelsInWasteZones = 0;
        protected internal long acceptedSingleDefectsOutsideUwzCount = 0;

        protected IRollTicketInfo m_RollInfo;
        public IRollTicketInfo RollInfo
        {
            get { return m_RollInfo; }
        }

        public long NotAcceptedTotalDefectsCount
        {
            get { return notAcceptedSingleDefectsInsideUwzCount + notAcceptedOverflowDefectsInsideUwzCount; }
        }
        public long NotAcceptedSingleDefectsCount
        {
            get { return notAcceptedSingleDefectsInsideUwzCount; }
        }
        public long NotAcceptedOverflowDefectsCount
        {
            get { return notAcceptedOverflowDefectsInsideUwzCount; }
        }
        public long AcceptedLabelsCount
        {
            get { return acceptedSingleDefectsInsideUwzCount; }
        }

        public long ZonesSpaceInLabels { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] get { return zonesSpaceInLabels; } }
        /// <summary>
        /// Takes the zone space and subtracts every label already accounted for in it.
        /// Not-inspected labels are subtracted only when there is no roll info or the roll info
        /// counts them as bad. Example: 100 zone labels with 10 not-inspected labels counted, 30 +
        /// 0 not accepted and 20 accepted give 40 lost.
        /// </summary>
        public long LostLabelsInUserWasteZones
        {
            get { return zonesSpaceInLabels - (m_RollInfo == null || m_RollInfo.CountNotInsepctedAsBad ? notInspectedLabelsInWasteZones : 0) - notAcceptedSingleDefectsInsideUwzCount - notAcceptedOverflowDefectsInsideUwzCount - acceptedSingleDefectsInsideUwzCount; }
        }
        public long NotInspectedLabelsInWasteZones
        {
            get { return notInspectedLabelsInWasteZones; }
        }

        public long WonLabelsByAcceptedErrorCount
        {
            get { return acceptedSingleDefectsOutsideUwzCount; }
        }

        /// <summary>
        /// Gives the labels won by accepted defects outside zones minus the lost labels; for
        /// example, 15 won and 40 lost give -25.
        /// </summary>
        public long TotalDifference
        {
            get { return acceptedSingleDefectsOutsideUwzCount - this.LostLabelsInUserWasteZones; }
        }

        public virtual void Clear()
        {
            notAcceptedSingleDefectsInsideUwzCount = 0;
            notAcceptedOverflowDefectsInsideUwzCount = 0;
            acceptedSingleDefectsInsideUwzCount = 0;
            zonesSpaceInLabels = 0;
            acceptedSingleDefectsOutsideUwzCount = 0;
            notInspectedLabelsInWasteZones = 0;
        }

        /// <summary>
        /// Copies the same five counters that the binary format carries; dest keeps its own
        /// notInspectedLabelsInWasteZones.
        /// </summary>
        public virtual void CopyTo(LaneNetCountersSupport dest)
        {
            dest.notAcceptedSingleDefectsInsideUwzCount = notAcceptedSingleDefectsInsideUwzCount;
            dest.notAcceptedOverflowDefectsInsideUwzCount = notAcceptedOverflowDefectsInsideUwzCount;
            dest.acceptedSingleDefectsInsideUwzCount = acceptedSingleDefectsInsideUwzCount;
            dest.zonesSpaceInLabels = zonesSpaceInLabels;
            dest.acceptedSingleDefectsOutsideUwzCount = acceptedSingleDefectsOutsideUwzCount;
        }

        int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            return BinaryWrite(io, writer);
        }

        /// <summary>
        /// Writes five Int64 values in a fixed order, and BinaryRead reads them back in that same
        /// order. A derived class calling the base has to keep both sides aligned.
        /// </summary>
        protected virtual int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            writer.Write(notAcceptedSingleDefectsInsideUwzCount);
            writer.Write(notAcceptedOverflowDefectsInsideUwzCount);
            writer.Write(acceptedSingleDefectsInsideUwzCount);
            writer.Write(zonesSpaceInLabels);
            writer.Write(acceptedSingleDefectsOutsideUwzCount);

            // _fixedStorageSize stays -1, which matches what StorageSize reports next to
            // IsFixedSize being false.
            return _fixedStorageSize;
        }

        int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            return BinaryRead(io, reader, aObjectVersion);
        }
        protected virtual int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            notAcceptedSingleDefectsInsideUwzCount = reader.ReadInt64();
            notAcceptedOverflowDefectsInsideUwzCount = reader.ReadInt64();
            acceptedSingleDefectsInsideUwzCount = reader.ReadInt64();
            zonesSpaceInLabels = reader.ReadInt64();
            acceptedSingleDefectsOutsideUwzCount = reader.ReadInt64();

            return _fixedStorageSize;
        }

        /// <summary>
        /// Version is always 0, and the setter discards any value.
        /// </summary>
        short IBinaryBase.Version { get { return _version; } set { } }
        bool IBinaryBase.IsFixedSize { get { return false; } }
        int IBinaryBase.StorageSize { get { return _fixedStorageSize; } }

        private short _version = 0;
        private int _fixedStorageSize = -1;
    }
}
