using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using JalbeNix.ExtensionTests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalbeNix.BRIVIVIAExtensions.Tests
{
    public sealed class BRIVIVIAFixture : IDisposable
    {
        private readonly AppDomain m_domain;

        public BRIVIVIAFixture()
        {
            Url = $"http://127.0.0.1:{TestKit.FreePort()}/api/v1/";
            // CodeBase is a file URI, and LocalPath turns it into a path. The new domain gets the
            // test assembly's folder as its base, so it can load the same assemblies.
            var folder = Path.GetDirectoryName(new Uri(typeof(BRIVIVIAHost).Assembly.CodeBase).LocalPath);
            m_domain = AppDomain.CreateDomain("BRIVIVIA host", null, new AppDomainSetup { ApplicationBase = folder });
            // BRIVIVIAHost is a MarshalByRefObject, so Host is a proxy. Start, Stop and Host.QLink
            // all run inside the host domain.
            Host = (BRIVIVIAHost)m_domain.CreateInstanceAndUnwrap(typeof(BRIVIVIAHost).Assembly.FullName, typeof(BRIVIVIAHost).FullName);
            Host.Start(new Uri(Url).Port, ApiKey);
        }

        public const string ApiKey = "brivivia-key";
        public string Url { get; }
        public BRIVIVIAHost Host { get; }

        /// <summary>
        /// Stop runs first, inside the host domain, while that domain still exists. Only then is
        /// the domain unloaded.
        /// </summary>
        public void Dispose()
        {
            Host.Stop();
            AppDomain.Unload(m_domain);
        }
    }

    /// <summary>
    /// Plays the MES: calls the BRIVIVIA REST API on 127.0.0.1 with Basic authentication.
    /// </summary>
    public class BRIVIVIAHttpServerTests : IClassFixture<BRIVIVIAFixture>
    {
        /// <summary>
        /// Single quotes keep the JSON readable; Send turns them into double quotes. The two labels
        /// give lanes of 50+3 and 60+4.
        /// </summary>
        private const string Job = "{'CustomerOrderName':'Customer 1','OrderName':'O1','ArticleNumber':'A1','RepeatHeight':300.0,'ReferenceImage':'ref.pdf','ImagesPerLane':2," +
            "'Labels':[{'LabelWidth':50.0,'DistanceBetweenLabelsInX':3.0},{'LabelWidth':60.0,'DistanceBetweenLabelsInX':4.0}]}";
        private readonly BRIVIVIAFixture m_fixture;
        private readonly QLinkConnectStandIn m_qlink;

        public BRIVIVIAHttpServerTests(BRIVIVIAFixture fixture)
        {
            m_fixture = fixture;
            m_qlink = fixture.Host.QLink;
        }

        /// <summary>
        /// By default the request carries the fixture's key. Passing null as the key sends no
        /// Authorization header at all.
        /// </summary>
        private (int Status, string Body) Send(string method, string path, string body = null, string key = BRIVIVIAFixture.ApiKey) =>
            TestKit.Send(method, m_fixture.Url + path, body?.Replace('\'', '"'), key);

        [Fact]
        public void SetJob_AddsTheOrderAndAPositionWhoseLanesAreLabelWidthPlusGap()
        {
            Assert.Equal(200, Send("POST", "set_job", Job).Status);

            Assert.Equal("Customer 1", (string)TestKit.LastCall(m_qlink, "AddOrder")["OrderDescription"]);
            var position = TestKit.LastCall(m_qlink, "AddOrderPosition");
            Assert.Equal("O1", (string)position["OrderID"]);
            var article = position["Article"];
            Assert.Equal("A1", (string)article["ArticleID"]);
            // Each lane is the label width plus its gap: 53 and 64. The test expects a WebWidth of
            // 64.
            Assert.Equal(new[] { 53.0, 64.0 }, article["Lanes"].ToObject<double[]>());
            Assert.Equal(64.0, (double)article["WebWidth"]);
            Assert.Equal(2, (int)article["ImagesPerLane"]);
            Assert.Equal("ref.pdf", (string)article["PdfReferences"][0]);
        }

        [Fact]
        public void SetRollId_OnAPressNamesTheRollInThePositionSetJobCreated()
        {
            Send("POST", "set_job", Job);

            Assert.Equal(200, Send("POST", "set_roll_id", "{'OrderName':'O1','ArticleNumber':'A1','RollID':'R9','PressName':'Press 3'}").Status);

            var request = TestKit.LastCall(m_qlink, "NameRoll");
            Assert.Equal("O1", (string)request["OrderID"]);
            Assert.Equal(2, (int)request["Pos"]);
            Assert.Equal("R9", (string)request["RollID"]);
            Assert.Equal("Press 3", (string)request["InspectionMachineName"]);
        }

        [Fact]
        public void GetOrderRolls_ReportsThePositionsRollsWithLengthsFromRepeatHeight()
        {
            // The expected lengths equal RepeatHeight times the repeat count divided by 1000.
            // TotalLength is 330×1000/1000 = 330, and BadLength is 330×100/1000 = 33.
            m_qlink.OrderJson = "{'OrderID':'O7','OrderDescription':'Customer 7','Positions':[{'Pos':0,'Article':{'ArticleID':'A7','RepeatHeight':330.0}," +
                "'Rolls':[{'RollID':'R1','TotalRepeatCount':1000,'GoodRepeatCount':900,'BadRepeatCount':100,'TotalLabelCount':4000,'BadLabelCount':400,'State':'Deleted'}]}]}";

            var (status, body) = Send("GET", "get_order_rolls?OrderName=O7");

            Assert.Equal(200, status);
            Assert.Equal("O7", (string)TestKit.LastCall(m_qlink, "GetOrder")["OrderID"]);
            var info = JObject.Parse(body);
            Assert.Equal("Customer 7", (string)info["CustomerOrderName"]);
            Assert.Equal("A7", (string)info["ArticleNumber"]);
            var roll = info["OrderRollList"][0];
            Assert.Equal("R1", (string)roll["RollID"]);
            Assert.Equal(4000, (long)roll["PrintedLabelsCount"]);
            Assert.Equal(330.0, (double)roll["TotalLength"], 6);
            Assert.Equal(33.0, (double)roll["BadLength"], 6);
            Assert.Equal((int)BRIVIVIARollState.Deleted, (int)roll["EditStatus"]);
            Assert.True((bool)roll["IsWaste"]);
            Assert.False((bool)roll["InProduction"]);
        }

        [Fact]
        public async Task WebHookSubscription_PostsTheSubscribedEventToTheListener()
        {
            int port = TestKit.FreePort();
            // This listener plays the webhook receiver on a second free port.
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The task blocks in GetContext until exactly one request arrives, then returns
                // its method, path and body.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    return (context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                });

                Assert.Equal(200, Send("POST", "set_webhooks", $"{{'url':['http://127.0.0.1:{port}/hook'],'event_types':['inspection.start']}}").Status);
                // ProductionStart is not among the subscribed event types. The one request the
                // listener takes must therefore be the InspectionStart post, and its counts must
                // be 40 and 10.
                m_qlink.Raise("{'NotificationType':'ProductionStart','Roll':{'TotalLabelCount':1}}".Replace('\'', '"'));
                m_qlink.Raise("{'NotificationType':'InspectionStart','Roll':{'TotalLabelCount':40,'TotalRepeatCount':10}}".Replace('\'', '"'));

                // The 10-second delay bounds the wait. If the delay finishes first, Assert.Same
                // fails instead of the test hanging.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                var (method, path, payload) = await received;
                Assert.Equal("POST", method);
                Assert.Equal("/hook", path);
                var notification = JObject.Parse(payload);
                Assert.Equal("inspection.start", (string)notification["event"]);
                Assert.Equal(40, (long)notification["LabelCount"]);
                Assert.Equal(10, (long)notification["RepeatCount"]);
            }
        }

        [Fact]
        public void WebHookToAListenerThatIsDown_DoesNotFailTheRaisedEvent()
        {
            // Nothing listens on this fresh port, so the webhook post cannot connect. The test
            // passes as long as Raise returns without throwing.
            Assert.Equal(200, Send("POST", "set_webhooks", $"{{'url':['http://127.0.0.1:{TestKit.FreePort()}/hook'],'event_types':['inspection.stop']}}").Status);

            m_qlink.Raise("{'NotificationType':'InspectionStop','Roll':{'TotalLabelCount':1}}".Replace('\'', '"'));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("wrong-key")]
        public void RequestWithoutValidBasicAuth_IsRefusedAndNotExecuted(string key)
        {
            var (status, _) = Send("POST", "set_job", Job.Replace("'O1'", "'Refused'"), key);

            Assert.Equal(403, status);
            Assert.DoesNotContain(m_qlink.Calls, call => call.Contains("Refused"));
        }
    }
}
