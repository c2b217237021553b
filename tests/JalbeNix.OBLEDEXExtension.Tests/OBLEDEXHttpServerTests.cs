using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using JalbeNix.ExtensionTests;
using Xunit;

namespace JalbeNix.OBLEDEXExtension.Tests
{
    public sealed class OBLEDEXFixture : IDisposable
    {
        private readonly AppDomain m_domain;

        public OBLEDEXFixture()
        {
            // FreePort picks the port when the fixture is built; the /MIS/ path is part of every
            // URL the tests post to.
            Url = $"http://127.0.0.1:{TestKit.FreePort()}/MIS/";
            var folder = Path.GetDirectoryName(new Uri(typeof(OBLEDEXHost).Assembly.CodeBase).LocalPath);
            // ApplicationBase is the test's bin folder, so the new domain resolves the extension
            // and its dependencies from there.
            m_domain = AppDomain.CreateDomain("OBLEDEX host", null, new AppDomainSetup { ApplicationBase = folder });
            // OBLEDEXHost is a MarshalByRefObject, so Host is a proxy and Start, Simulate and Stop
            // run inside the other domain.
            Host = (OBLEDEXHost)m_domain.CreateInstanceAndUnwrap(typeof(OBLEDEXHost).Assembly.FullName, typeof(OBLEDEXHost).FullName);
            // Simulation reads from the Data folder beside the binaries, where the sample JDF used
            // by the simulation test is expected.
            Host.Start(new Uri(Url).Port, ApiKey, Path.Combine(folder, "Data"), MisUrl);
        }

        public const string ApiKey = "obledex-key";
        public string Url { get; }
        /// <summary>
        /// A second free port for the address the extension posts notifications to; nothing listens
        /// there until a test opens its own HttpListener.
        /// </summary>
        public string MisUrl { get; } = $"http://127.0.0.1:{TestKit.FreePort()}/";
        public OBLEDEXHost Host { get; }

        public void Dispose()
        {
            // Stops the server inside its domain before the domain is unloaded.
            Host.Stop();
            AppDomain.Unload(m_domain);
        }
    }

    /// <summary>
    /// Plays the OBLEDEX MIS: posts XML messages to /MIS/ on 127.0.0.1, and loads a sample JDF
    /// through the simulator.
    /// </summary>
    public class OBLEDEXHttpServerTests : IClassFixture<OBLEDEXFixture>
    {
        /// <summary>
        /// A minimal SetJob message, reused as the valid payload in several tests.
        /// </summary>
        private const string SetJob = "<SetJob><Job JobName=\"J1\" OrderName=\"O1\" LabelWidth=\"50\" LabelsCountInX=\"3\" /></SetJob>";
        private readonly OBLEDEXFixture m_fixture;
        private readonly QLinkConnectStandIn m_qlink;

        public OBLEDEXHttpServerTests(OBLEDEXFixture fixture)
        {
            m_fixture = fixture;
            // The QLink object lives in the host's domain. Reading it through the proxy lets the
            // asserts see the calls the extension made there.
            m_qlink = fixture.Host.QLink;
        }

        [Theory]
        [InlineData(SetJob, 200)]
        [InlineData("<JDF ID=\"J1\" />", 500)]
        public void SetJobMessage_IsAcknowledgedAndAnythingElseAnsweredWithAnError(string payload, int expected)
        {
            // Each payload is posted as 1.xml under /MIS/. A JDF root instead of SetJob is
            // expected to get 500.
            Assert.Equal(expected, TestKit.Send("POST", m_fixture.Url + "1.xml", payload, OBLEDEXFixture.ApiKey).Status);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("wrong-key")]
        public void RequestWithoutTheApiKey_IsRefused(string key)
        {
            // null sends no key at all; both a missing and a wrong key must be refused with 403.
            Assert.Equal(403, TestKit.Send("POST", m_fixture.Url + "1.xml", SetJob, key).Status);
        }

        [Fact]
        public void SimulatingAJob_SetsTheJdfExtensionAsOrderAndPositionOnTheConnectService()
        {
            // Simulate returns the found flag together with the error text taken from the method's
            // out argument.
            var (found, error) = m_fixture.Host.Simulate("Job4711");

            Assert.True(found);
            Assert.Equal("", error);
            // LastCall gives the arguments of the most recent call of that name, indexed by
            // parameter name.
            Assert.Equal("ORD-4711", (string)TestKit.LastCall(m_qlink, "AddOrder")["OrderDescription"]);
            var position = TestKit.LastCall(m_qlink, "AddOrderPosition");
            Assert.Equal("ORD-4711", (string)position["OrderID"]);
            var article = position["Article"];
            Assert.Equal("ART-0815", (string)article["ArticleID"]);
            Assert.Equal("Juice 3-up", (string)article["TemplateName"]);
            Assert.Equal(330.5, (double)article["WebWidth"]);
            Assert.Equal(12.5, (double)article["LaneOffset"]);
            Assert.Equal(304.8, (double)article["RepeatHeight"]);
            Assert.Equal(2, (int)article["ImagesPerLane"]);
            Assert.Equal(new[] { 100.5, 101.0, 99.25 }, article["Lanes"].ToObject<double[]>());
            Assert.Equal("apple_juice.pdf", (string)article["PdfReferences"][0]);
            Assert.Equal("apple_juice_diecut.pdf", (string)article["PdfDiecut"]);
        }

        [Fact]
        public void InspectionStart_IsPostedToTheObledexUrlSubscribedAtStart()
        {
            using (var mis = new HttpListener())
            {
                mis.Prefixes.Add(m_fixture.MisUrl);
                mis.Start();
                // The receive is started before the notification is raised, so the extension's
                // post cannot arrive before anyone listens.
                var received = mis.GetContextAsync();
                // Raise runs on a task because the extension's post has to be answered by this
                // listener before it can complete.
                var raised = Task.Run(() => m_qlink.Raise("{\"NotificationType\":\"InspectionStart\"}"));
                Assert.True(received.Wait(10000));
                string body;
                using (var reader = new StreamReader(received.Result.Request.InputStream))
                    body = reader.ReadToEnd();
                // Closing the response ends the extension's request, so the raised task can finish
                // within the wait below.
                received.Result.Response.Close();
                raised.Wait(10000);

                // The notification is expected as 2.xml under /MIS/ on the URL given to Start.
                Assert.Equal("/MIS/2.xml", received.Result.Request.Url.AbsolutePath);
                Assert.Contains("InspectionStart", body);
            }
        }

        [Fact]
        public void EmptySettingsFile_StartsTheServerWithDefaultSettings()
        {
            var bin = Path.GetDirectoryName(new Uri(typeof(OBLEDEXHost).Assembly.CodeBase).LocalPath);
            // A fresh folder keeps the settings file out of the shared bin folder that the
            // fixture's domain uses.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "OBLEDEX_" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var dll in Directory.GetFiles(bin, "*.dll"))
                File.Copy(dll, Path.Combine(folder, Path.GetFileName(dll)));
            // An empty settings file beside the extension DLL; the server must still start and
            // answer the SetJob with 200.
            File.WriteAllText(Path.Combine(folder, "JalbeNix.OBLEDEXExtension.dll.json"), "");
            var domain = AppDomain.CreateDomain("OBLEDEX empty settings", null, new AppDomainSetup { ApplicationBase = folder });
            try
            {
                var host = (OBLEDEXHost)domain.CreateInstanceAndUnwrap(typeof(OBLEDEXHost).Assembly.FullName, typeof(OBLEDEXHost).FullName);
                var url = $"http://127.0.0.1:{TestKit.FreePort()}/MIS/";
                host.Start(new Uri(url).Port, OBLEDEXFixture.ApiKey, folder, $"http://127.0.0.1:{TestKit.FreePort()}/");
                Assert.Equal(200, TestKit.Send("POST", url + "1.xml", SetJob, OBLEDEXFixture.ApiKey).Status);
                host.Stop();
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, since the copied DLLs are
                // in use while it is loaded.
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SimulatingAJobWithoutJdf_ReportsTheMissingFile()
        {
            var (found, error) = m_fixture.Host.Simulate("NoSuchJob");

            Assert.False(found);
            // The error must name the JDF file that was looked for, built from the job ID.
            Assert.Contains("NoSuchJob.jdf", error);
        }
    }
}
