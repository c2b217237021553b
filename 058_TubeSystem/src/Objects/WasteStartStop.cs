/*
 * Holds one waste span from Start to Stop with a CutOut flag and stores it as a fixed-size binary
 * record. It checks whether the defect just outside Start is accepted. It also works out which
 * part of the span stays exposed once user waste zones covering a lane are cut away.
 */
using System.IO;
using System.Linq;
using TubeContracts.IO;
using TubeStorage.Binary;

namespace TubeSystem.Objects
{
    public class WasteStartStop : IBinaryAccess
    {
        #region Properties

        public double Start;
        public double Stop;
        public bool CutOut { get; set; }

        public virtual short Version { get; set; } = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public WasteStartStop()
        {
        }

        #endregion

        public virtual void AssignFrom(IAssignable from)
        {
            // This cast throws InvalidCastException if the source is not a WasteStartStop.
            var waste = (WasteStartStop)from;
            Start = waste.Start;
            Stop = waste.Stop;
            CutOut = waste.CutOut;
        }

        /// <summary>
        /// Returns if the previous defect is accepted for seam
        /// </summary>
        /// <param name="defects">A list of defects to narrow down</param>
        /// <returns>True if the previous defect is accepted</returns>
        public bool IsAccepted(ListLaneError defects)
        {
            // The neighbour is one position before Start, or one after it when the list is
            // inverted; positions must match exactly, and a missing defect counts as not accepted.
            var seamPrevious = defects.IsInverted
                                   ? defects.FirstOrDefault(x => x.DefectPosition == Start + 1)
                                   : defects.FirstOrDefault(x => x.DefectPosition == Start - 1);
            return seamPrevious != null && seamPrevious.Accepted;
        }

        /// <summary>
        /// Returns the exposed range of the waste in q link data package
        /// </summary>
        /// <param name="wastezones">The wastezones</param>
        /// <param name="lane">The lane</param>
        /// <returns>The exposed range as tuple</returns>
        public (double Start, double Stop) GetExposedRange(UserWasteZone[] wastezones, int lane)
        {
            var start = Start;
            var stop = Stop;            
            foreach (var zone in wastezones)
            {
                var laneIncluded = lane >= zone.LaneStart && lane <= zone.LaneStop;
                if(laneIncluded)
                {
                    // Zones apply in order to the already trimmed ends. Waste 10..20 with zone
                    // 5..12 gives start 12; a following zone 18..25 gives stop 18, so (12, 18); a
                    // zone strictly inside the span, like 14..16, changes nothing.
                    var startInside = start >= zone.Start && start <= zone.Stop;
                    var stopInside = stop >= zone.Start && stop <= zone.Stop;
                    if (startInside && stopInside)
                    {
                        // A span lying wholly inside one zone reports (0, 0), and no later zone is
                        // checked.
                        start = stop = 0.0;
                        break;
                    }
                    if (startInside && !stopInside)
                    {
                        start = System.Math.Max(start, zone.Stop);                        
                    }
                    else if(!startInside && stopInside)
                    {
                        stop = System.Math.Min(stop, zone.Start);                        
                    }
                }
            }
            return (start, stop);
        }

        #region IBinaryAccess implementation

        public virtual int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            // Version 0 records carry no CutOut byte, so CutOut keeps its current value; the read
            // order CutOut, Start, Stop matches BinaryWrite.
            if (aObjectVersion > 0)
            {
                CutOut = reader.ReadBoolean();
            }
            Start = reader.ReadDouble();
            Stop = reader.ReadDouble();
            return StorageSize;
        }

        public virtual int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            writer.Write(CutOut);
            writer.Write(Start);
            writer.Write(Stop);
            return StorageSize;
        }

        public virtual bool IsFixedSize => true;
        /// <summary>
        /// Two doubles take 16 bytes; with the default Version 1, one byte for CutOut makes 17.
        /// </summary>
        public virtual int StorageSize => sizeof(double) * 2 + (Version == 1 ? 1 : 0);

        #endregion
    }
}
