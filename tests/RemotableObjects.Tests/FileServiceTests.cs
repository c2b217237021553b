/*
 * Checks how nqWcfDefectFile fills its own index from a file service. A real WcfFileService over
 * an nqDefectFile supplies the path and name; ScriptedFileService returns index streams with
 * chosen sizes and contents. ClientFile exposes the protected index buffer and UpdateIndexFile, so
 * the tests can drive updates and inspect the bytes. Each test runs inside Run, which sets up
 * performance monitoring and starts the services on the station thread before the body. Every
 * station file sits in a fresh temp folder.
 */
using System;
using System.IO;
using System.Linq;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Implementation;
using RemotableObjects.WcfService.Interface;
using TubeRecorder.DefectFile;
using Xunit;

namespace RemotableObjects.Tests
{
    /// <summary>
    /// The station's defect file behind a WcfFileService, and the editor's nqWcfDefectFile that
    /// copies the station's index entries into its own index buffer.
    /// </summary>
    public class FileServiceTests
    {
        /// <summary>
        /// Opens the protected index of the client for the checks.
        /// </summary>
        private sealed class ClientFile : nqWcfDefectFile
        {
            public ClientFile(IWcfFileService service, string path, string name) : base(service, path, name, 8) { }
            public void Update() => UpdateIndexFile();
            /// <summary>
            /// Exposes the client's raw index bytes, so the tests can check byte offsets after
            /// appending.
            /// </summary>
            public byte[] Index => indexFile.IndexData;
            public int Entries => indexFile.TotalNumberOfEntries;
        }

        /// <summary>
        /// Answers with index streams laid out as nqDefectIndexFile sends them.
        /// </summary>
        private sealed class ScriptedFileService : IWcfFileService
        {
            /// <summary>
            /// Each entry is EntrySize bytes; 16 puts entry n at byte offset 16 * n in the client's
            /// index.
            /// </summary>
            public int EntrySize = 16;
            public int NextCount;
            public byte NextFill;
            /// <summary>
            /// Records whether the last request was for all entries or only new ones, so a test can
            /// tell a full fetch from an incremental one.
            /// </summary>
            public string Asked;
            public string TestString => "";
            public string FilePath => "";
            public string FileName => "";
            public Stream GetAllIndexData() { Asked = "all"; return Entries(); }
            public Stream GetNewIndexData() { Asked = "new"; return Entries(); }

            /// <summary>
            /// Lays out a uint entry count, an int entry size, then count times size bytes all set
            /// to NextFill. For example, NextCount 2 gives 4 + 4 + 32 bytes.
            /// </summary>
            private Stream Entries()
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write((uint)NextCount);
                writer.Write(EntrySize);
                writer.Write(Enumerable.Repeat(NextFill, NextCount * EntrySize).ToArray());
                // Rewound so the client reads from the count onward.
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// The defect file measures its writes, so the station registers performance monitoring.
        /// </summary>
        private static void Run(Action body)
        {
            Station.Run(() =>
            {
                // The defect file measures its writes, so the monitoring settings and service are
                // registered before the services are started.
                new PerformanceMonitoringSettings { Recreate = false }.Register();
                new PerformanceMonitoringService("RemotableObjectsTests");
                // Starts every registered service; on failure the message lists the services that
                // did not start.
                Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
                body();
            });
        }

        private static string NewFolder()
        {
            // A new GUID folder per call keeps station files from different tests and runs apart.
            var dir = Path.Combine(Path.GetTempPath(), "RemotableObjects.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string StationFile(out nqDefectFile station)
        {
            // Only the name is returned; the station is handed out through the out parameter so
            // the caller can dispose it.
            station = new nqDefectFile(NewFolder(), "roll", 8, 4, 64, 8);
            return station.FileName;
        }

        [Fact]
        public void EditorOpensTheStationsDefectFileWhereTheServiceSaysItIs()
        {
            Run(() =>
            {
                var dir = NewFolder();
                using (var station = new nqDefectFile(dir, "roll", 8, 4, 64, 8))
                {
                    var service = new WcfFileService();
                    ((IBaseWcfService)service).SetupParameters(station);

                    using (var client = new ClientFile(service, service.FilePath, service.FileName))
                    {
                        client.Update();

                        // The service reports the folder as a full path, and the client joins it
                        // with the name to get roll.tdf.
                        Assert.Equal(Path.GetFullPath(dir), service.FilePath);
                        Assert.Equal(Path.Combine(dir, "roll.tdf"), client.FileName);
                        // A new station file has no entries, so the first update leaves the
                        // client's index empty.
                        Assert.Equal(0, client.Entries);
                    }
                }
            });
        }

        [Fact]
        public void LaterIndexUpdatesAskOnlyForNewEntriesAndAppendThem()
        {
            Run(() =>
            {
                var name = StationFile(out var station);
                using (station)
                {
                    var service = new ScriptedFileService { NextCount = 2, NextFill = 0xA1 };
                    using (var client = new ClientFile(service, "", name))
                    {
                        // The first update asks for all entries and takes two 16-byte entries
                        // filled with 0xA1.
                        client.Update();
                        Assert.Equal("all", service.Asked);

                        // The next stream holds one 0xB2 entry, which the client should add to the
                        // two it has rather than replace them.
                        service.NextCount = 1;
                        service.NextFill = 0xB2;
                        client.Update();

                        Assert.Equal("new", service.Asked);
                        Assert.Equal(3, client.Entries);
                        // Offset 16 is the second entry from the first update (0xA1). Offset 32 is
                        // the appended entry (0xB2). Offset 48 lies past the three entries and is
                        // still 0.
                        Assert.Equal(new byte[] { 0xA1, 0xB2, 0 }, new[] { client.Index[16], client.Index[32], client.Index[48] });
                    }
                }
            });
        }

        [Fact]
        public void IndexDataBeyondTheClientsBufferIsRejected()
        {
            Run(() =>
            {
                var name = StationFile(out var station);
                using (station)
                {
                    // 1000 entries of 16 bytes is more than the client's index buffer takes, so
                    // the update throws and the entry count stays 0.
                    var service = new ScriptedFileService { NextCount = 1000 };
                    using (var client = new ClientFile(service, "", name))
                    {
                        Assert.Throws<InvalidDataException>(() => client.Update());
                        Assert.Equal(0, client.Entries);
                    }
                }
            });
        }
    }
}
