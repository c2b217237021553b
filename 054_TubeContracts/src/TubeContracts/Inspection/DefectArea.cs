/*
 * One defect area: rectangle, blob header offset, V3 header, data flag and count.
 */
using System;
using System.Drawing;

namespace TubeContracts.Inspection
{
    public struct DefectArea
    {
        public Rectangle EnhancedRect;
        public Int64 BlobHeaderOffset;
        public DefectHeaderV3 Header;
        public bool HasData;
        public Int32 Count;
    }
}
