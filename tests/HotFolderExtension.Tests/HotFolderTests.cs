using System;
using System.IO;
using System.Threading;
using JalbeNix.ExtensionTests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HotFolderExtension.Tests
{
    public sealed class HotFolderFixture : IDisposable
    {
        private readonly AppDomain m_domain;

        public HotFolderFixture()
        {
            // A GUID-named root keeps each fixture's folders apart from leftovers of other runs;
            // Dispose deletes the whole tree.
            Root = Path.Combine(Path.GetTempPath(), "HotFolderTests_" + Guid.NewGuid().ToString("N"));
            Folder = Directory.CreateDirectory(Path.Combine(Root, "hot")).FullName;
            ClientFolder = Directory.CreateDirectory(Path.Combine(Root, "client")).FullName;
            // Written before Host.Start, so the file is already in the hot folder when the watcher
            // starts; FilesLeftInTheHotFolderAtStart expects it to be moved to Cleanup and never
            // executed.
            File.WriteAllText(Path.Combine(Folder, "LoadRollRequest.json"), "{\"RollID\":\"Stale\"}");
            Url = $"http://127.0.0.1:{TestKit.FreePort()}/";
            // RunAsMaster with one client folder makes the master write requests there. Port is
            // read back from Url so the server and the tests use the same port, and ApiKey is the
            // key the HTTP tests send or deliberately get wrong.
            var settings = new JObject
            {
                ["Folder"] = Folder,
                ["BackupFolder"] = Path.Combine(Root, "backup"),
                ["RunAsMaster"] = true,
                ["ClientFolders"] = new JArray(ClientFolder),
                ["CommunicationMode"] = (int)CommunicationMode.HTTP,
                ["HostName"] = "127.0.0.1",
                ["Port"] = new Uri(Url).Port,
                ["ApiKey"] = ApiKey
            };
            // CodeBase is a file URI, so it is turned into a local path; the new domain uses that
            // folder as its ApplicationBase to find the test assembly and its dependencies.
            var folder = Path.GetDirectoryName(new Uri(typeof(HotFolderHost).Assembly.CodeBase).LocalPath);
            m_domain = AppDomain.CreateDomain("HotFolder host", null, new AppDomainSetup { ApplicationBase = folder });
            // HotFolderHost derives from MarshalByRefObject, so Host is a proxy and every call on
            // it runs inside the host domain.
            Host = (HotFolderHost)m_domain.CreateInstanceAndUnwrap(typeof(HotFolderHost).Assembly.FullName, typeof(HotFolderHost).FullName);
            Host.Start(settings.ToString());
        }

        public const string ApiKey = "hotfolder-key";
        public string Root { get; }
        public string Folder { get; }
        public string ClientFolder { get; }
        public string Url { get; }
        public HotFolderHost Host { get; }

        public void Dispose()
        {
            // The watcher is stopped inside its domain before the domain is unloaded, and the
            // folders are deleted only after that.
            Host.Stop();
            AppDomain.Unload(m_domain);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Plays the client programs: drops request files into the hot folder, sends the same requests
    /// over HTTP, and watches the master write requests into a client folder.
    /// </summary>
    public class HotFolderTests : IClassFixture<HotFolderFixture>
    {
        private readonly HotFolderFixture m_fixture;
        private readonly QLinkConnectStandIn m_qlink;

        public HotFolderTests(HotFolderFixture fixture)
        {
            m_fixture = fixture;
            m_qlink = fixture.Host.QLink;
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds, then waits 200 ms more so the writer
        /// can finish. If the file never appears, ReadAllText throws and the test fails.
        /// </summary>
        private static string WaitForFile(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(path);
        }

        [Fact]
        public void RequestFileDroppedIntoTheHotFolder_IsExecutedAndAnsweredWithAResponseFile()
        {
            string request = Path.Combine(m_fixture.Folder, "AddOrderRequest.json");
            // Writing under a .tmp name and then moving makes the request name appear only with
            // its full content.
            File.WriteAllText(request + ".tmp", "{\"OrderID\":\"HF1\",\"OrderDescription\":\"Hot folder order\"}");
            File.Move(request + ".tmp", request);

            var response = JObject.Parse(WaitForFile(Path.Combine(m_fixture.Folder, "AddOrderResponse.json")));

            Assert.Equal("HF1", (string)response["OrderID"]);
            Assert.Equal("Hot folder order", (string)TestKit.LastCall(m_qlink, "AddOrder")["OrderDescription"]);
            Assert.False(File.Exists(request));
        }

        [Fact]
        public void FilesLeftInTheHotFolderAtStart_AreMovedToCleanupAndNotExecuted()
        {
            // All subdirectories of Cleanup are searched, and exactly one copy of the seeded file
            // is expected.
            var moved = Directory.GetFiles(Path.Combine(m_fixture.Folder, "Cleanup"), "LoadRollRequest.json", SearchOption.AllDirectories);

            Assert.Single(moved);
            Assert.False(File.Exists(Path.Combine(m_fixture.Folder, "LoadRollRequest.json")));
            Assert.DoesNotContain(m_qlink.Calls, call => call.StartsWith("LoadRoll "));
        }

        [Fact]
        public void SameRequestOverHttp_IsExecutedAndAnsweredWithTheResponse()
        {
            var (status, body) = TestKit.Send("POST", m_fixture.Url + "qlink/v1/add_order", "{\"OrderID\":\"HTTP1\"}", HotFolderFixture.ApiKey);

            Assert.Equal(200, status);
            Assert.Equal("HTTP1", (string)JObject.Parse(body)["OrderID"]);
            Assert.Equal("HTTP1", (string)TestKit.LastCall(m_qlink, "AddOrder")["OrderID"]);
        }

        [Fact]
        public void HttpRequestWithAWrongKey_IsRefusedAndNotExecuted()
        {
            var (status, _) = TestKit.Send("POST", m_fixture.Url + "tubescan/v1/counter_reset", "{\"Reset\":true}", "wrong");

            Assert.Equal(403, status);
            Assert.DoesNotContain(m_qlink.Calls, call => call.StartsWith("ResetCounters "));
        }

        [Fact]
        public void Master_WritesACounterResetRequestIntoEachClientFolderWhenTheRollCounterIsReset()
        {
            m_fixture.Host.ResetRollCounter();

            var request = JObject.Parse(WaitForFile(Path.Combine(m_fixture.ClientFolder, "CounterResetRequest.json")));

            Assert.True((bool)request["Reset"]);
        }
    }
}
