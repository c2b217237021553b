/*
 * Defect rectangle tagged with a defect type, subtype, lane-image mask and untyped metadata.
 */
using System.Drawing;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public struct TypedInspectionRect
    {
        public InspectionDefectType DefectType;
        public uint SubType;
        public Rectangle Rect;
        public LaneImageMask LaneImageMask;
        public object MetaData;
    }
}
