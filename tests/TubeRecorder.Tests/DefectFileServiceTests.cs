/*
 * Runs the defect file service as the program wires it, on the fake services and settings that Rig
 * registers, and checks what lands on disk. A roll is recorded through the service and then read
 * back through DefectsData for waste and bookmarks and through nqDefectFile for the defect film;
 * with only machine-vision licences the service writes no defect data.
 */
using System;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.IO;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;
using Xunit;

namespace TubeRecorder.Tests
{
    public class DefectFileServiceTests
    {
        /// <summary>
        /// The defect file service as the program joins it, with the given licence features.
        /// </summary>
        private static DefectFileService NewService(params Licenses[] features)
        {
            // Rig.Register has to come first, since Initialize looks up the services and settings
            // it registers.
            Rig.Register(features);
            var service = new DefectFileService();
            service.Initialize();
            Assert.True(service.Initialized);
            return service;
        }

        private static DefectsData LoadRoll(string dir)
        {
            // The fake roll ticket answers only its directory, which is where
            // LoadWasteAndBookmarks looks for the streams written during recording.
            var roll = (IRollTicket)Fake.Of(typeof(IRollTicket), typeof(IRollTicket)).Answer("AbsoluteDirectory", dir).Proxy;
            var data = new DefectsData();
            data.LoadWasteAndBookmarks(roll);
            return data;
        }

        [Fact]
        public void RecordedRoll_WritesTheDefectFilmAndTheWasteStream_WhichReadBack()
        {
            Isolated.Run(() =>
            {
                var service = NewService(Licenses.RollmapLicense);
                string dir = Isolated.NewFolder("roll");

                service.OpenDefectStorageFileWrite(Path.Combine(dir, "rollmap.tdf"));
                // Lane 2 is in waste from position 10 to 15, and the whole web from 12 to 15.
                service.DefectsData.Position = 10;
                service.AddInspectionDefect(2, WasteState.Waste | WasteState.Start, LaneDefectSize.Small, null);
                service.DefectsData.Position = 12;
                service.AddWebWaste(WasteState.Waste | WasteState.Start);
                service.DefectsData.Position = 15;
                service.AddInspectionDefect(2, WasteState.Stop, LaneDefectSize.Small, null);
                service.AddWebWaste(WasteState.Stop);
                // The bookmark at 5 reads back as the inspection off/on pair (0, 5).
                service.AddNewInspectionBookmark(5, true);
                // Position 13 lies inside lane 2's waste run, so the mask is bit 2, i.e. 4; the
                // web waste running at the same time adds no lane bit.
                Assert.Equal(1u << 2, service.GetWasteMask(13));
                service.Close();
                service.DefectDataBuffer.Dispose();

                Assert.False(service.IsFileOpen);
                var read = LoadRoll(dir);
                Assert.Equal(1u << 2, read.GetWasteMask(13));
                Assert.Equal(0u, read.GetWasteMask(11));
                Assert.Equal(new[] { (0.0, 5.0) }, read.Bookmarks.InspectionOffOnCollection.Select(b => (b.Off, b.On)).ToArray());
                using (var film = new nqDefectFile(dir, "rollmap.tdf"))
                {
                    // The film reports 3 active lanes, the rig's lane count, but no entries, since
                    // nothing but waste and bookmarks was recorded; so its file size equals its
                    // header size.
                    Assert.Equal((3u, 0, 0ul), (film.NumberOfActiveLanes, film.TotalNumberOfEntries, film.NumberOfReferenceEntries));
                }
                var header = nqDefectFile.ReadHeader(Path.Combine(dir, "rollmap.tdf"));
                Assert.Equal(header.FileHeaderSize, header.FileSize);
            });
        }

        [Fact]
        public void RewinderWithMachineVisionOnly_StoresNoDefectData()
        {
            Isolated.Run(() =>
            {
                // Without the rollmap licence, the rewinder's waste file rollmap.tbp exists but
                // stays empty after a defect is added.
                var service = NewService(Licenses.MachineVisionPackageLicense, Licenses.QLink_Q100);
                string dir = Isolated.NewFolder("rewinder");

                service.OpenDefectStorageFileWrite(Path.Combine(dir, "rollmap.tdf"));
                service.DefectsData.Position = 10;
                service.AddInspectionDefect(1, WasteState.Waste | WasteState.Start, LaneDefectSize.Small, null);
                service.Close();
                service.DefectDataBuffer.Dispose();

                Assert.Equal(0, new FileInfo(Path.Combine(dir, "rollmap.tbp")).Length);
            });
        }
    }
}
