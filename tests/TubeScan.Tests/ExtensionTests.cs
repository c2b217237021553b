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
using AuxiliaryFunctions.IO;
using Brilato.Core.Extensions;
using Brilato.Core.Services;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Vision.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TubeContracts.Infrastructure;
using TubeScan.Services;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow;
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
        /// The order service with one order (the program's OrderService starts only once the roll counter, with the
        /// lanes and the inspection, and the licence run).
        /// </summary>
        private sealed class OneOrder : IOrderService, IService
        {
            public Order Order { get; } = new Order("O1");
            public ServiceType ServiceType => ServiceType.Order;
            public event Action<IOrder> OrderChanged { add { } remove { } }
            public IOrder Current => Order;
            public bool HasOrders => true;
            public bool IsReady => true;
            public IOrder[] Orders => new IOrder[] { Order };
            public IRollTicket CurrentRollTicket { get; set; }
            public void Change(string orderID, bool storeCurrent = true) { }
            public Order FindOrder(string orderID) => orderID == Order.OrderID ? Order : null;
            public void FinishRoll() { }
            public void GenerateNewRollTicket() { }
            public void Reset() { }
            public void NameProductionRoll(NameRollRequest request) { }
            public void UpdateRepeatConfig(bool settingsChanged) { }
            public bool CanChangeOrder() => true;
        }

        private ExtensionManager m_Extensions;

        public string Order { get; private set; }

        public void StartExtensions(string pathBase, int port, string apiKey)
        {
            Arguments.Instance.AddArgument("path", 1).AddArgument("ExtensionDir", 1).EvaluateArguments(new[] { "/path", pathBase });
            Directory.CreateDirectory(Directories.PathOrders);
            SettingsService.Register();
            var extensions = new ExtensionSettings();
            extensions.EnabledExtensions.Add("JalbeNix.BRIVIVIAExtensions");
            extensions.Register();
            var orders = new OneOrder();
            orders.Register();
            var connect = new QLinkConnectService();
            var storage = new StorageService();
            ServiceExtensions.Services.Initialize();
            storage.Load();
            connect.AddOrderPosition(new AddOrderPositionRequest { OrderID = "O1", Article = new ConnectArticleBase { ArticleID = "A1", TemplateName = "T1", Lanes = new double[0], PdfReferences = new[] { "ref.pdf" }, PdfDiecut = "cut.pdf" } });
            orders.Order.OrderPositions.Single().RollCounters.Add(new RollNetCounter(new RollTicket { RollID = "R1", RepeatConfig = RollTicket.Empty.RepeatConfig }, false));
            Order = JsonConvert.SerializeObject(connect.GetOrder(new GetOrderRequest { OrderID = "O1" }).Order);

            // The extension reads its address from JalbeNix.BRIVIVIAExtensions.dll.json beside it; the test takes a free port.
            var server = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalbeNix.BRIVIVIAExtensions.dll")).GetType("JalbeNix.BRIVIVIAExtensions.BRIVIVIAHttpServer");
            var settings = server.GetField("Settings").GetValue(null);
            settings.GetType().GetProperty("Port").SetValue(settings, port);
            settings.GetType().GetProperty("ApiKey").SetValue(settings, apiKey);
            m_Extensions = new ExtensionManager();
        }

        public void StopExtensions() => m_Extensions.Uninitialize();

        public string[] AttachedCameras() => new CameraService().GetAttachedDevices().Select(d => d.SerialNumber).ToArray();

        public override object InitializeLifetimeService() => null;
    }

    public class ExtensionTests
    {
        private static readonly string s_TestDir = Path.GetDirectoryName(new Uri(typeof(ExtensionTests).Assembly.CodeBase).LocalPath);

        // tests/TubeScan.Tests/bin/<configuration>/<framework> -> 057_TubeScan/bin/<configuration>/<framework>
        private static readonly string s_TubeScanDir = Path.GetFullPath(Path.Combine(s_TestDir, "..", "..", "..", "..", "..", "057_TubeScan", "bin",
            Path.GetFileName(Path.GetDirectoryName(s_TestDir)), Path.GetFileName(s_TestDir)));

        private static AppDomain CreateDomain(string configFile) =>
            AppDomain.CreateDomain("TubeScan folder", null, new AppDomainSetup { ApplicationBase = s_TubeScanDir, ConfigurationFile = configFile });

        private static TubeScanFolderHost CreateHost(AppDomain domain) =>
            (TubeScanFolderHost)domain.CreateInstanceFromAndUnwrap(typeof(TubeScanFolderHost).Assembly.Location, typeof(TubeScanFolderHost).FullName);

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ExtensionsStartFromTubeScansFolder_AndBriviviaAnswersTheRollsOfAnOrder()
        {
            foreach (var file in new[] { "JalbeNix.BRIVIVIAExtensions.dll", "JalbeNix.BRIVIVIAExtensions.dll.json", "HotFolderExtension.dll", "JalbeNix.OBLEDEXExtension.dll",
                "JalbeNix.OBLEDEXExtension.dll.json", "JalbeNix.DigitalIO.dll", "FastCut.dll", "FastCut.dll.json", "Grapevine.dll", "NModbus4.dll" })
                Assert.True(File.Exists(Path.Combine(s_TubeScanDir, file)), file + " beside TubeScan.exe");

            var pathBase = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TubeScanExtensions_" + Guid.NewGuid().ToString("N"))).FullName;
            var domain = CreateDomain(Path.Combine(s_TubeScanDir, "TubeScan.exe.config"));
            try
            {
                var host = CreateHost(domain);
                int port = FreePort();
                host.StartExtensions(pathBase, port, "key");
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/api/v1/get_order_rolls?OrderName=O1");
                    request.Timeout = 30000;
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("key"));
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var info = JObject.Parse(reader.ReadToEnd());
                        Assert.Equal("A1", (string)info["ArticleNumber"]);
                        Assert.Equal("R1", (string)info["OrderRollList"].Single()["RollID"]);
                    }
                    var article = JObject.Parse(host.Order)["Positions"].Single()["Article"];
                    Assert.Equal("ref.pdf", (string)article["PdfReferences"].Single());
                    Assert.Equal("cut.pdf", (string)article["PdfDiecut"]);
                }
                finally
                {
                    host.StopExtensions();
                }
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(pathBase, true);
            }
        }

        /// <summary>
        /// CameraService takes the drivers from the program's folder (the entry assembly's): a program with an empty
        /// Main is written into TubeScan's folder and run in the AppDomain based there, with TubeScan's configuration
        /// switched to the simulation camera.
        /// </summary>
        [Fact]
        public void CameraServiceInTubeScansFolder_ListsTheSimulationCameraOfAFolderOfImages()
        {
            var images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TubeScanSimuCam_" + Guid.NewGuid().ToString("N"))).FullName;
            using (var bitmap = new Bitmap(16, 8)) bitmap.Save(Path.Combine(images, "SC00000001.png"), ImageFormat.Png);
            var config = Path.Combine(images, "TubeScan.exe.config");
            var text = File.ReadAllText(Path.Combine(s_TubeScanDir, "TubeScan.exe.config"));
            Assert.Contains("<add key=\"SimuCamEnabled\" value=\"false\" />", text);
            File.WriteAllText(config, text.Replace("<add key=\"SimuCamEnabled\" value=\"false\" />", "<add key=\"SimuCamEnabled\" value=\"true\" />")
                .Replace("<add key=\"SimuCamDirectory\" value=\"SimuCam\" />", $"<add key=\"SimuCamDirectory\" value=\"{images}\" />"));

            var name = new AssemblyName("TubeScanFolderProgram" + Guid.NewGuid().ToString("N"));
            var program = Path.Combine(s_TubeScanDir, name.Name + ".exe");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, s_TubeScanDir);
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");

            var domain = CreateDomain(config);
            try
            {
                domain.ExecuteAssembly(program);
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
