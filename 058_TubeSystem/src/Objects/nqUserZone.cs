namespace TubeSystem.Objects
{
    using System.IO;
    using System;
    using TubeContracts.Inspection;
    using TubeContracts.IO;
    using TubeStorage.Binary;
    using System.Windows;
    using TubeContracts;
    using Xml = System.Xml.Serialization;

    // Defines an inspection zone: A region on the tube where defects get evaluated.
    // Creation of inspection zones accepts limits, sentences and settings (class Zone)
    public class nqUserZone : WasteStartStop, IBinaryAccess
    {
    #region Properties

        // Is a web zone, rather than a lane zone.
        public bool IsWebZone;

        // These are used for selecting and moving inspection zones : used in nqZoneEditorWrapper.
        [Xml.XmlIgnore]
        public bool IsSelected;            // Zone was selected.
        [Xml.XmlIgnore]
        public bool IsLeftSiteSelected;    // This is the left site of the selection.
        [Xml.XmlIgnore]
        public bool IsRightSiteSelected;   // This is the right site of the selection.
        [Xml.XmlIgnore]
        public bool IsTopSiteSelected;     // This is the top site of the selection.
        [Xml.XmlIgnore]
        public bool IsBottomSiteSelected;  // This is the bottom site of the selection.
        [Xml.XmlIgnore]
        public double TopDrawingY;         // The Y of the top of the zone (for redraw).
        [Xml.XmlIgnore]
        public double BottomDrawingY;      // The Y of the bottom of the zone (for redraw)
        [Xml.XmlIgnore]
        public bool IsMouseDown;           // A notion if the drag or resize has been started.
        [Xml.XmlIgnore]
        public bool IsMouseMoved;          // A notion of wether or not the zone has been moved or resized.
        [Xml.XmlIgnore]
        public bool IsMoveConfirmed;       // Changes were not yet confirmed (in EditorWrapper::ConfirmChangesFromZones).

        // index range of the field of Errors that is relevant.
        // e.g. Inspection: from 0 to LaneCount
        // Feature, rotated: 0 to 8.
        // Feature, not rotated: 0 to 10.

        private int m_laneStart;
        /// <summary>
        /// Both lane bounds are clamped by their setters to 0..31, so a read or assignment can
        /// never store an index outside that range.
        /// </summary>
        private int m_laneStop;

        public int LaneStart
        {
            get
            {
                return m_laneStart;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 31)
                {
                    value = 31;
                }
                m_laneStart = value;
            }
        }        // Set by the user.
        public int LaneStop
        {
            get
            {
                return m_laneStop;
            }

            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 31)
                {
                    value = 31;
                }
                m_laneStop = value;
            }
        }          // Set by the user.

        public LaneType LaneMask
        {
            get
            {
                // One bit is set for each lane from LaneStart to LaneStop inclusive; if LaneStart
                // is greater than LaneStop the loop never runs and the mask stays empty.
                LaneType rv = LaneType.NONE;
                for (int i = LaneStart; i <= LaneStop; i++)
                {
                    rv.Set(i);
                }
                return rv;
            }
        }

        [Xml.XmlIgnore]
        public bool IsLeftOnlySiteSelected { get { return IsLeftSiteSelected && !IsTopSiteSelected && !IsBottomSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsRightOnlySiteSelected { get { return IsRightSiteSelected && !IsTopSiteSelected && !IsBottomSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsTopOnlySiteSelected { get { return IsTopSiteSelected && !IsLeftSiteSelected && !IsRightSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsBottomOnlySiteSelected { get { return IsBottomSiteSelected && !IsLeftSiteSelected && !IsRightSiteSelected; } }

        [Xml.XmlIgnore]
        public bool IsLeftTopEdgeSelected { get { return IsLeftSiteSelected && IsTopSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsLeftBottomEdgeSelected { get { return IsLeftSiteSelected && IsBottomSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsRightTopEdgeSelected { get { return IsRightSiteSelected && IsTopSiteSelected; } }
        [Xml.XmlIgnore]
        public bool IsRightBottomEdgeSelected { get { return IsRightSiteSelected && IsBottomSiteSelected; } }

        #endregion

        #region Constructors

        public nqUserZone() : base() {}

        public nqUserZone(double start, double stop)
        {
            // The values are normalised before they are stored, so a zone built with start above
            // stop ends up in the same unified form as one built the other way round.
            ArrangeStartStop(ref start, ref stop);
            Start = start;
            Stop = stop;
        }

        #endregion

        #region Methods

        #region IBinaryAccess implementation

        public override int StorageSize
        {
            // The 8 bytes are the two Int32 lane bounds and the 1 byte is IsWebZone, added to the
            // size of the base Start/Stop fields.
            get { return base.StorageSize + 8 + 1; }
        }

        public override int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            // The base fields have to be read first because BinaryWrite writes them first; the
            // order here must stay the same as in BinaryWrite.
            base.BinaryRead(io, reader, aObjectVersion);
            IsWebZone = reader.ReadBoolean();
            // The lane values pass through the clamping setters, so stored values outside 0..31
            // come back clamped.
            LaneStart = reader.ReadInt32();
            LaneStop = reader.ReadInt32();
            return StorageSize;
        }

        public override int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            base.BinaryWrite(io, writer);
            writer.Write(IsWebZone);
            writer.Write(LaneStart);
            writer.Write(LaneStop);
            return StorageSize;
        }

        #endregion

        public override void AssignFrom(IAssignable from)
        {
            base.AssignFrom(from);
            // This cast throws InvalidCastException if the source object is not an nqUserZone.
            var nqUserZone = (nqUserZone)from;
            IsWebZone = nqUserZone.IsWebZone;
            LaneStart = nqUserZone.LaneStart;
            LaneStop = nqUserZone.LaneStop;
        }

        // Called by several classes to fix the direction of the zone.
        // If all are defined as if the tube would run from right to left, then tube data can be
        // acquired in a unified way: start - stop and independent of tube direction.
        public static void ArrangeStartStop(ref double aStart, ref double aStop)
        {
            // _min and _max are taken before either ref argument is overwritten, because both
            // branches need the original values.
            double _min = Math.Min(aStart, aStop);
            double _max = Math.Max(aStart, aStop);
            // Save start / stop data if tube direction is 0...
            if (aStart < aStop)
            {
                aStart = Math.Floor(_min);
                aStop = Math.Ceiling(_max);
            }
            else  // opposite, e.g. when tube direction is 1...
            {
                // In the reversed case the meter borders move inward. For example, start 7.3 and
                // stop 2.6 give a start of 3 and a stop of 6 (7.3 rounds to 7, minus 1).
                aStart = Math.Floor(_min) + 1;
                aStop = Math.Round(_max, MidpointRounding.AwayFromZero) - 1;
                // If zone start and stop are in different meters, take the both values
                // Each of them is a border between two meters...
                if (Math.Abs(_min - _max) < 1)
                {
                    bool _maxIsABorder = Math.Floor(_max) == _max;
                    bool _minIsABorder = Math.Floor(_min) == _min;
                    if (_maxIsABorder)
                    {
                        aStart = aStop = _max;
                    }
                    else if (_minIsABorder)
                    {
                        aStart = aStop = _min;
                    }
                    else // none of them is a border -> use the middle of the meter
                    {
                        aStart = aStop = Math.Round((_max + _min) / 2, MidpointRounding.AwayFromZero);
                    }
                }
                else 
                {
                    // if min is bigger than max, switch it:
                    if (aStart > aStop)
                    {
                        _min = Math.Min(aStart, aStop);
                        _max = Math.Max(aStart, aStop);
                        aStart = _min;
                        aStop = _max;
                    }
                }
            }
        }

        // called by EditorWrapper and ZoneEditorWrapper
        public virtual void Unselect()
        {
            IsSelected = IsLeftSiteSelected = IsRightSiteSelected = IsMouseDown = IsMouseMoved = IsMoveConfirmed = false;
            IsTopSiteSelected = IsBottomSiteSelected = false;
        }
        
        public virtual void ConfirmMove()
        {
            // Start and Stop are fields, so they can be passed by ref and normalised in place once
            // a drag has finished.
            ArrangeStartStop(ref Start, ref Stop);
            IsLeftSiteSelected = IsRightSiteSelected = IsMouseDown = IsMouseMoved = false;
            IsTopSiteSelected = IsBottomSiteSelected = false;
            TopDrawingY = BottomDrawingY = 0;
            // IsSelected is left unchanged, so the zone stays selected after the move is
            // confirmed; only Unselect clears it.
            IsMoveConfirmed = true;
        }

        #endregion
    }
}
