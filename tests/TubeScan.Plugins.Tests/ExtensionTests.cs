/*
 * Runs TubeScan's extensions and camera drivers from TubeScan's own output folder. CreateDomain
 * writes a program with an empty Main into that folder and runs it in a new AppDomain based there,
 * so services that take the program's folder from the entry assembly find TubeScan's files;
 * TubeScanFolderHost is then created inside that domain and called through remoting. One test
 * registers an order with rolls and queries an extension's HTTP endpoint on a free port; the other
 * points the configuration at a folder of images and lists the simulation camera.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core.Extensions;
using Brilato.Core.SystemSettings;
using JalbeNix.QLink;
using JalbeNix.RollCounter;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.NullServices;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Vision.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace TubeScan.Tests
{
    /// <summary>
    /// What runs in TubeScan's own output folder (an AppDomain based there): the extension loading with the
    /// program's QLink connect service, and the camera drivers.
    /// </summary>
    public sealed class TubeScanFolderHost : MarshalByRefObject
    {
        /// <summary>
        /// Set by StartExtensions; StopExtensions calls Uninitialize on it, so it must follow a
        /// start.
        /// </summary>
        private ExtensionManager m_Extensions;

        /// <summary>
        /// The order is serialized to JSON inside the domain so only a string crosses back to the
        /// test.
        /// </summary>
        public string Order { get; private set; }

        /// <summary>
        /// Called before StartExtensions: Mono runs static initializers that read the base path (RollTicket.Empty's)
        /// when it compiles a method using them.
        /// </summary>
        public void SetPath(string pathBase) => Arguments.Instance.AddArgument("path", 1).AddArgument("ExtensionDir", 1).EvaluateArguments(new[] { "/path", pathBase });

        /// <summary>
        /// Steps run in order: services start on an empty configuration and are initialized, the
        /// extension is enabled, an order is added, and the server port and key are set before
        /// ExtensionManager is created.
        /// </summary>
        public void StartExtensions(int port, string apiKey)
        {
            StartTests.StartOnEmptyConfig();
            var orders = new OrderService();
            GC.KeepAlive(new object[] { new NullInspectionService(), new RollCounterService() });
            // A plain exception: xunit's don't cross the AppDomain.
            if (!ServiceExtensions.Services.Initialize()) throw new Exception("Uninitialized: " + ServiceExtensions.Services.UninitializedServices);
            ((ExtensionSettings)ServiceExtensions.Settings[SettingsType.Extension]).EnabledExtensions.Add("JalbeNix.BRIVIVIAExtensions");
            var connect = (IQLinkConnectService)ServiceExtensions.Services[ServiceType.QLinkConnect];
            connect.AddOrder(new AddOrderRequest { OrderID = "O1" });
            connect.AddOrderPosition(new AddOrderPositionRequest { OrderID = "O1", Article = new ConnectArticleBase { ArticleID = "A1", TemplateName = "T1", Lanes = new double[0], PdfReferences = new[] { "ref.pdf" }, PdfDiecut = "cut.pdf" } });
            // 1000 repeats of 250 with 100 defect and 200 inspection-off repeats, the source of
            // the lengths checked in the test.
            orders.FindOrder("O1").OrderPositions.Single().RollCounters.Add(new RollNetCounter(new RollTicket { RollID = "R1", RepeatCounter = 1000, DefectCounter = 100, InspectionOffCounter = 200,
                RepeatConfig = new RepeatConfig(250, 0, 0, 0, 0, 0, 0, 0, false, new IWebLane[0], 0, 0, true) }, false));
            Order = JsonConvert.SerializeObject(connect.GetOrder(new GetOrderRequest { OrderID = "O1" }).Order);

            // The extension reads its address from JalbeNix.BRIVIVIAExtensions.dll.json beside it; the test takes a free port.
            var server = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalbeNix.BRIVIVIAExtensions.dll")).GetType("JalbeNix.BRIVIVIAExtensions.BRIVIVIAHttpServer");
            var settings = server.GetField("Settings").GetValue(null);
            settings.GetType().GetProperty("Port").SetValue(settings, port);
            settings.GetType().GetProperty("ApiKey").SetValue(settings, apiKey);
            m_Extensions = new ExtensionManager();
        }

        public void StopExtensions() => m_Extensions.Uninitialize();

        /// <summary>
        /// Only serial numbers are returned, as strings, so the array crosses the AppDomain by
        /// value.
        /// </summary>
        public string[] AttachedCameras() => new CameraService().GetAttachedDevices().Select(d => d.SerialNumber).ToArray();

        /// <summary>
        /// A null lease keeps the remoting proxy from expiring while the test uses it.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }

    public class ExtensionTests
    {
        /// <summary>
        /// The folder of this test assembly, its last two names being the configuration and
        /// framework.
        /// </summary>
        private static readonly string s_TestDir = Path.GetDirectoryName(new Uri(typeof(ExtensionTests).Assembly.CodeBase).LocalPath);

        // tests/TubeScan.Tests/bin/<configuration>/<framework> -> 057_TubeScan/bin/<configuration>/<framework>
        private static readonly string s_TubeScanDir = Path.GetFullPath(Path.Combine(s_TestDir, "..", "..", "..", "..", "..", "057_TubeScan", "bin",
            Path.GetFileName(Path.GetDirectoryName(s_TestDir)), Path.GetFileName(s_TestDir)));

        /// <summary>
        /// The services take the program's folder and name from the entry assembly: a program with an empty Main is
        /// written into TubeScan's folder and run in the AppDomain based there.
        /// </summary>
        private static AppDomain CreateDomain(string configFile, out string program)
        {
            // A unique name per call, so each program file and dynamic assembly is new.
            var name = new AssemblyName("TubeScanFolderProgram" + Guid.NewGuid().ToString("N"));
            program = Path.Combine(s_TubeScanDir, name.Name + ".exe");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, s_TubeScanDir);
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            // The entry point must be set before Save so the written exe can be run.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");

            var domain = AppDomain.CreateDomain("TubeScan folder", null, new AppDomainSetup { ApplicationBase = s_TubeScanDir, ConfigurationFile = configFile });
            // Running the empty Main makes this program the domain's entry assembly.
            domain.ExecuteAssembly(program);
            return domain;
        }

        /// <summary>
        /// The host's assembly is loaded inside the domain and a remoting proxy to the new instance
        /// comes back.
        /// </summary>
        private static TubeScanFolderHost CreateHost(AppDomain domain) =>
            (TubeScanFolderHost)domain.CreateInstanceFromAndUnwrap(typeof(TubeScanFolderHost).Assembly.Location, typeof(TubeScanFolderHost).FullName);

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so the extension
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ExtensionsStartFromTubeScansFolder_AndBriviviaAnswersTheRollsOfAnOrder()
        {
            // Each extension and dependency must already sit in TubeScan's folder, or the failure
            // names the missing file.
            foreach (var file in new[] { "JalbeNix.BRIVIVIAExtensions.dll", "JalbeNix.BRIVIVIAExtensions.dll.json", "HotFolderExtension.dll", "JalbeNix.OBLEDEXExtension.dll",
                "JalbeNix.OBLEDEXExtension.dll.json", "JalbeNix.DigitalIO.dll", "FastCut.dll", "FastCut.dll.json", "Grapevine.dll", "NModbus4.dll" })
                Assert.True(File.Exists(Path.Combine(s_TubeScanDir, file)), file + " beside TubeScan.exe");

            var pathBase = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TubeScanExtensions_" + Guid.NewGuid().ToString("N"))).FullName;
            var domain = CreateDomain(Path.Combine(s_TubeScanDir, "TubeScan.exe.config"), out var program);
            try
            {
                var host = CreateHost(domain);
                int port = FreePort();
                // SetPath must come before StartExtensions, as the host's summary explains.
                host.SetPath(pathBase);
                host.StartExtensions(port, "key");
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/api/v1/get_order_rolls?OrderName=O1");
                    request.Timeout = 30000;
                    // The Basic authorization value is just the key, UTF-8 encoded in Base64.
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("key"));
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var info = JObject.Parse(reader.ReadToEnd());
                        Assert.Equal("A1", (string)info["ArticleNumber"]);
                        var roll = info["OrderRollList"].Single();
                        Assert.Equal("R1", (string)roll["RollID"]);
                        // 1000 repeats of 250 mm, 100 of them bad and 200 not inspected.
                        Assert.Equal(new[] { 250.0, 175, 25, 50 }, new[] { "TotalLength", "GoodLength", "BadLength", "NotInspectedLength" }.Select(n => (double)roll[n]));
                    }
                    var article = JObject.Parse(host.Order)["Positions"].Single()["Article"];
                    Assert.Equal("ref.pdf", (string)article["PdfReferences"].Single());
                    Assert.Equal("cut.pdf", (string)article["PdfDiecut"]);
                }
                finally
                {
                    // The extensions stop before the domain is unloaded.
                    host.StopExtensions();
                }
            }
            finally
            {
                // The domain is unloaded first because it has the program assembly loaded; then
                // the program and base folder are deleted.
                AppDomain.Unload(domain);
                File.Delete(program);
                Directory.Delete(pathBase, true);
            }
        }

        /// <summary>
        /// CameraService takes the drivers from the program's folder, with TubeScan's configuration switched to the
        /// simulation camera.
        /// </summary>
        [Fact]
        public void CameraServiceInTubeScansFolder_ListsTheSimulationCameraOfAFolderOfImages()
        {
            var images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TubeScanSimuCam_" + Guid.NewGuid().ToString("N"))).FullName;
            // One 16 by 8 image named SC00000001.png, whose file name comes back as the camera's
            // serial number.
            using (var bitmap = new Bitmap(16, 8)) bitmap.Save(Path.Combine(images, "SC00000001.png"), ImageFormat.Png);
            var config = Path.Combine(images, "TubeScan.exe.config");
            var text = File.ReadAllText(Path.Combine(s_TubeScanDir, "TubeScan.exe.config"));
            // The exact settings line must exist, or the replacement below would silently leave
            // the simulation camera off.
            Assert.Contains("<add key=\"SimuCamEnabled\" value=\"false\" />", text);
            File.WriteAllText(config, text.Replace("<add key=\"SimuCamEnabled\" value=\"false\" />", "<add key=\"SimuCamEnabled\" value=\"true\" />")
                .Replace("<add key=\"SimuCamDirectory\" value=\"SimuCam\" />", $"<add key=\"SimuCamDirectory\" value=\"{images}\" />"));

            var domain = CreateDomain(config, out var program);
            try
            {
                Assert.Equal(new[] { "SC00000001" }, CreateHost(domain).AttachedCameras());
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(program);
                Directory.Delete(images, true);
            }
        }
    }
}
