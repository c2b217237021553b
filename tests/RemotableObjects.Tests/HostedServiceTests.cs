/*
 * Hosts a WcfConfigService in a ServiceHost on a loopback HTTP address at a free port. The four
 * static sizes are read back through a ChannelFactory channel and nqWcfConfigInfo. The handler
 * returns its stream without rewinding it, as the station's handlers do.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Implementation;
using RemotableObjects.WcfService.Interface;
using Xunit;

namespace RemotableObjects.Tests
{
    /// <summary>
    /// A service hosted as TubeScanServer hosts it, on a loopback endpoint, with the client going
    /// through a WCF channel.
    /// </summary>
    public class HostedServiceTests
    {
        private static int FreePort()
        {
            // Binding port 0 lets the system pick an unused port. The listener is stopped right
            // away so the service host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ConfigSizesTravelOverALoopbackEndpoint()
        {
            var service = new WcfConfigService();
            service.GetStaticSizesEvt += () =>
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                // No rewind here: the stream is handed back positioned after the four values.
                writer.Write(1000); writer.Write(4); writer.Write(5000); writer.Write(3);
                return stream;
            };
            var address = new Uri($"http://127.0.0.1:{FreePort()}/config");
            var host = new ServiceHost(service, address);
            host.AddServiceEndpoint(typeof(IWcfConfigService), new BasicHttpBinding(), "");
            host.Open();
            var factory = new ChannelFactory<IWcfConfigService>(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                // The channel carries the call over HTTP to the hosted service, unlike the direct
                // calls in the other tests.
                new nqWcfConfigInfo(factory.CreateChannel()).GetStaticSizes(out var references, out var imagesPerLane, out var repeats, out var currentImages);

                Assert.Equal((1000, 4, 5000, 3), (references, imagesPerLane, repeats, currentImages));
            }
            finally
            {
                // Abort tears the factory and host down at once instead of closing them
                // gracefully.
                factory.Abort();
                host.Abort();
            }
        }
    }
}
