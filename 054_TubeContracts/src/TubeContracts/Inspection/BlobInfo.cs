/*
 * Holds the bounding rectangle, number, defect pixel count, lane mask, defect flags and validity
 * of one blob as mutable public fields.
 */
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using TubeContracts.Enums;
namespace TubeContracts.Inspection
{
    [SuppressMessage( "Style", "IDE1006:Benennungsstile", Justification = "<Schwebend>" )]
    public class BlobInfo
    {
        public Rectangle Rect;
        public int BlobNumber;
        public int DefectPixels;
        public uint LaneMask;
        public int DefectFlags;
        public bool Valid;
    }
}
