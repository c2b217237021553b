using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using NLog;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.VariableData;
using TubeContracts.Enums;
using Native;

namespace TubeRecorder.DefectFile
{
#pragma warning disable 1591
    public partial class DefectFileEntryDefectAreas
    {
        /// <summary>
        /// Each on-disk header version has its own marshalled size, so reading and sizing pick the
        /// size that matches the version stored with the entry.
        /// </summary>
        static readonly int DEFECT_AREA_HEADER_SIZE_V1 = Marshal.SizeOf(typeof(DefectAreaHeaderV1));
        static readonly int DEFECT_AREA_HEADER_SIZE_V2 = Marshal.SizeOf(typeof(DefectAreaHeaderV2));
        static readonly int DEFECT_AREA_HEADER_SIZE = Marshal.SizeOf(typeof(DefectAreaHeaderV3));

        private List<DefectAreaHeaderV3> m_defectAreas;
        private IExclusiveNativeBuffer m_data;
        private int m_numberOfRectangles;
        private ushort m_Version;

        public DefectFileEntryDefectAreas(List<DefectAreaHeaderV3> defectAreas, ushort version, IExclusiveNativeBuffer data)
        {
            m_defectAreas = defectAreas;
            m_data = data;
            m_numberOfRectangles = defectAreas.Count;
            m_Version = version;
        }

        /// <summary>
        /// Version 4 uses the V3 layout and version 3 the V2 layout; versions 1 and 2 and anything
        /// lower fall back to the V1 layout. This is one step behind the version number, so keep it
        /// in sync with Read.
        /// </summary>
        private int HeaderSize
        {
            get
            {
                if (m_Version == 4)
                    return DEFECT_AREA_HEADER_SIZE;
                if (m_Version >= 3)
                    return DEFECT_AREA_HEADER_SIZE_V2;
                return DEFECT_AREA_HEADER_SIZE_V1;
            }
        }

        public IEnumerable<DefectAreaHeaderV3> DefectAreas { get { return m_defectAreas; } }

        /// <summary>
        /// Starts with an empty list, so Count and StorageSize stay at their empty-list values
        /// until areas are added; numberOfRectangles is only kept as given.
        /// </summary>
        public DefectFileEntryDefectAreas(int numberOfRectangles, ushort version, ExclusiveNativeBuffer data)
        {
            m_defectAreas = new List<DefectAreaHeaderV3>();
            m_data = data;
            m_numberOfRectangles = numberOfRectangles;
            m_Version = version;
        }

        /// <summary>
        /// Only rectangles with ShowRect carry pixel data, but every area still carries a header.
        /// For example, two shown 10x20 areas at 1 byte per pixel plus one hidden area give 400 + 3
        /// * HeaderSize bytes.
        /// </summary>
        public int StorageSize
        {
            get
            {
                int result = 0;
                foreach (DefectAreaHeaderV3 areaHeaderV3 in m_defectAreas.Where(x => x.ShowRect))
                {
                    result += areaHeaderV3.Width * areaHeaderV3.Height;
                }
                result *= m_data.BytesPerPixel;
                result += HeaderSize * m_defectAreas.Count();
                return result;
            }
        }

        public int Count { get { return m_defectAreas.Count; } }

        /// <summary>
        /// Versions 4 and higher take the newest reader, version 3 takes the V2 reader, and
        /// everything else takes the V1 reader, which matches the HeaderSize mapping.
        /// </summary>
        public uint Read(KernelFile file, int regX)
        {
            if (m_Version >= 4)
                return ReadNew(file, regX);
            if (m_Version == 3)
                return ReadV2(file, regX);
            return ReadV1(file, regX);
        }
    }

    /// <summary>
    /// Pack = 1 fixes the byte layout with no padding, so the field order and types here are the
    /// file format and must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DefectAreaHeaderV3
    {
        /// <summary>
        /// Defect type Save/Show, 2 bytes in the file.
        /// </summary>
        private ushort m_DefectType;
        public InspectionDefectType DefectType { get { return (InspectionDefectType)m_DefectType; } set { m_DefectType = (ushort)value; } }
        public ushort X;
        public ushort Y;
        public ushort Width;
        public ushort Height;

        /// <summary>
        /// Lanes that are marked as defective
        /// </summary>
        public LaneType LaneMask;

        /// <summary>
        /// Subtype for classification, for example for ACTION_DEFECTS
        /// </summary>
        public uint SubDefectType;

        /// <summary>
        /// Result of the Validation Database Processor
        /// </summary>
        public VDPAddResult ValidationDefectType;

        /// <summary>
        /// ID of the defect for future classifying
        /// </summary>
        public int ID;

        /// <summary>
        /// Additional information for measurement.
        /// Amount of real difference
        /// </summary>
        public double MeasurementDifferenceMM;

        /// <summary>
        /// Defective images. 
        /// </summary>
        public ImageType ImageMask;

        /// <summary>
        /// Show or hide the defect's rectangle (used in ReInspect).
        /// </summary>
        public bool ShowRect
        {
            // Hiding is stored as a DONT_SHOW_RECT flag inside DefectType rather than as a
            // separate field, so the struct size on disk stays the same.
            get { return (DefectType & InspectionDefectType.SkipViewing) == 0; }
            set
            {
                if (value)
                    DefectType &= ~InspectionDefectType.SkipViewing;
                else
                    DefectType |= InspectionDefectType.SkipViewing;
            }
        }

        /// <summary>
        /// Constructor instantiates defect are object for inspection
        /// result.
        /// </summary>
        /// <param name="enhancedRectangle">Rectangle of the defect area</param>
        /// <param name="blobHeaderOffset">Offset value of the blob position in the file</param>           
        /// <param name="header">Defect header</param>        
        public DefectAreaHeaderV3(Rectangle enhancedRectangle, int blobHeaderOffset, DefectHeaderV3 header) :
            this(enhancedRectangle, InspectionDefectType.InspectionDefect, new LaneImageMask(header.LaneMask, (ImageType)header.ImageMask), (uint)header.DefectFlags, blobHeaderOffset)
        {

        }

        /// <summary>
        /// Constructor instantiates defect area object for variable data
        /// result.
        /// </summary>        
        /// <param name="rect">Bounding rectangle that identifies the defect area.</param>        
        /// <param name="res">Inspection result for the variable data result.</param>            
        public DefectAreaHeaderV3(Rectangle rect, IViewableVariableDataInspectionResult res) :
            this(rect, res.InspectionDefectType, res.LaneMask, res.DefectType, res.ID)
        {
            ValidationDefectType = res.DatabaseResult;
        }

        /// <summary>
        /// Constructor instantiates defect area object for measurement
        /// result.
        /// </summary>        
        /// <param name="rect">Bounding rectangle that identifies the defect area.</param>        
        /// <param name="res">Inspection result for the measurement result.</param>            
        public DefectAreaHeaderV3(Rectangle rect, IMeasurementResult res) :
            this(rect, InspectionDefectType.MeasurementDefect, res.LaneMask, (uint)res.MeasurementError, res.ID)
        {
            MeasurementDifferenceMM = res.DifferenceInMillimeter;
        }

        /// <summary>
        /// Constructor for projects.
        /// </summary>
        /// <param name="rect">Project rectangle</param>
        /// <param name="defectType">Defect type: Save/Show</param>
        /// <param name="laneMask">Lane mask</param>
        /// <param name="subDefectType">Subtype for references and projects</param>
        /// <param name="id">Defect id</param>
        private DefectAreaHeaderV3(Rectangle rect, InspectionDefectType defectType, LaneImageMask laneMask, uint subDefectType, int id)
        {
            // The coordinates are truncated to ushort, so negative values or values above 65535
            // wrap around instead of failing.
            X = (ushort)rect.Left;
            Y = (ushort)rect.Top;
            Width = (ushort)rect.Width;
            Height = (ushort)rect.Height;
            DefectType = defectType;
            LaneMask = laneMask.LaneMask;
            ImageMask = laneMask.ImageMask;
            SubDefectType = subDefectType;
            ValidationDefectType = VDPAddResult.Success;
            ID = id;
            MeasurementDifferenceMM = 0;
        }


        /// <summary>
        /// Converts DefectAreaHeaderV1 to DefectAreaHeaderV3
        /// </summary>
        /// <param name="v1">DefectAreaHeaderV1</param>
        [Obsolete]
        internal DefectAreaHeaderV3(DefectAreaHeaderV1 v1)
        {
            X = (ushort)v1.X;
            Y = (ushort)v1.Y;
            Width = (ushort)v1.Width;
            Height = (ushort)v1.Height;
            // This assignment sets SubDefectType to 0 and also uses that value for LaneMask, so
            // both end up empty.
            LaneMask = (LaneType)(SubDefectType = 0);
            ImageMask = (ImageType)0;
            ID = 0;
            ValidationDefectType = VDPAddResult.Success;
            DefectType = InspectionDefectType.NoDefect;
            MeasurementDifferenceMM = 0;
        }

        /// <summary>
        /// Converts DefectAreaHeaderV2 to DefectAreaHeaderV3
        /// </summary>
        /// <param name="v2">DefectAreaHeaderV2</param>
        [Obsolete]
        internal DefectAreaHeaderV3(DefectAreaHeaderV2 v2)
        {
            X = v2.X;
            Y = v2.Y;
            Width = v2.Width;
            Height = v2.Height;
            LaneMask = (LaneType)v2.LaneMask;
            SubDefectType = v2.SubDefectType;
            ImageMask = (ImageType)v2.ImageMask;
            ID = v2.ID;
            ValidationDefectType = v2.ValidationDefectType;
            DefectType = (InspectionDefectType)v2.DefectType;
            MeasurementDifferenceMM = v2.MeasurementDifferenceMM;
        }

        /// <summary>
        /// Returns a rectangle object for this defect area.
        /// </summary>
        /// <returns>Defect area's rectangle object.</returns>
        public Rectangle Rect
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }
    }


#pragma warning restore 1591
    }
