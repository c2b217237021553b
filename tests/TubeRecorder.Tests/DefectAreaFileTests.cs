using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using TubeInterop;
using Xunit;

namespace TubeRecorder.Tests
{
    /// <summary>
    /// The defect area headers of a defect file in the layouts of its versions; the areas are
    /// hidden (SkipViewing), so no pixels follow them.
    /// </summary>
    public class DefectAreaFileTests
    {
        private static List<DefectAreaHeaderV3> Read(string path, ushort version)
        {
            using (var file = new KernelFile())
            {
                file.CreateFile(path, Kernel32.EFileAccess.GenericRead, Kernel32.EFileShare.Read, Kernel32.ECreationDisposition.OpenExisting, Kernel32.EFileAttributes.Normal);
                var areas = new DefectFileEntryDefectAreas(2, version, null);
                areas.Read(file, 0);
                return areas.DefectAreas.ToList();
            }
        }

        [Fact]
        public void Version3And4Areas_ReadBackFromTheirFileLayouts()
        {
            var path = Path.GetTempFileName();
            const InspectionDefectType hidden = InspectionDefectType.BarcodeDefect | InspectionDefectType.SkipViewing;

            // Version 3 holds the V2 layout of 33 bytes an area, the defect type in its first two.
            using (var w = new BinaryWriter(File.Create(path)))
                foreach (ushort x in new ushort[] { 3, 7 })
                {
                    w.Write((ushort)hidden);
                    w.Write(x); w.Write((ushort)1); w.Write((ushort)2); w.Write((ushort)2);
                    w.Write(1u); w.Write(0u); w.Write((ushort)0); w.Write(5); w.Write(0.5); w.Write((byte)1);
                }
            var v3 = Read(path, 3)[1];
            Assert.Equal((7, hidden, 5, 0.5), (v3.X, v3.DefectType, v3.ID, v3.MeasurementDifferenceMM));

            // Version 4, as the program writes it: 37 bytes an area, a type up to bit 15 kept.
            var area = new DefectAreaHeaderV3(new Rectangle(7, 1, 2, 2), 5, new DefectHeaderV3()) { DefectType = InspectionDefectType.Registration | InspectionDefectType.SkipViewing };
            using (var file = new KernelFile())
            {
                file.CreateFile(path, Kernel32.EFileAccess.GenericWrite, Kernel32.EFileShare.Read, Kernel32.ECreationDisposition.CreateAlways, Kernel32.EFileAttributes.Normal);
                Assert.Equal(2u * 37, new DefectFileEntryDefectAreas(new List<DefectAreaHeaderV3> { area, area }, 4, null).Write(file, 0));
            }
            var v4 = Read(path, 4)[1];
            Assert.Equal((7, area.DefectType, 5), (v4.X, v4.DefectType, v4.ID));
        }
    }
}
