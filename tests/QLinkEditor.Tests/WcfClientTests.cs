/*
 * Exercises the editor's config channel against a TCP service on this machine. One test hosts a
 * single-instance ConfigService, reads the four static sizes through nqWcfConfigInfo and compares
 * them with what the service wrote. The other test calls the same kind of channel with nothing
 * listening and expects it to throw. Both tests build their channel through MakeConfigChannel.
 * Each aborts the channel, and the host where there is one, in finally, so a failed assertion does
 * not leave the endpoint open.
 */
using System;
using System.IO;
using System.ServiceModel;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Interface;
using RemoteCore.WCF.ClientServer;
using RemoteCore.WCF.Configuration;
using TubeSystem.Objects;
using Xunit;

namespace QLinkEditor.Tests
{
    /// <summary>
    /// Online mode: the editor's channels reach a TubeScan service hosted on this machine over TCP
    /// (Mono has no named pipes), as CreateDefectsDataInstanceAsClient reads the static sizes.
    /// </summary>
    public class WcfClientTests
    {
        /// <summary>
        /// Single instance mode lets ServiceHost use the object already constructed and passed to
        /// its constructor.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class ConfigService : IWcfConfigService
        {
            public Stream GetStaticSizes()
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                // Four Int32 values, read back in order as references, images per lane, repeats
                // and current images.
                writer.Write(1000); writer.Write(4); writer.Write(5000); writer.Write(3);
                // Rewound so the reply starts at the first value rather than at the end of what
                // was written.
                stream.Position = 0;
                return stream;
            }
        }

        private static IWcfConfigService MakeConfigChannel()
        {
            return Client.MakeWcfConfigChannel(WcfSessionConfiguration.DataContractType, true,
                WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
                WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
                RegisterKnownBinaryTubeScanTypes.Instance);
        }

        [Fact]
        public void ConfigChannelReadsStaticSizesFromTheLocalTubeScanService()
        {
            var binding = new NetTcpBinding(SecurityMode.None, false) { TransferMode = TransferMode.Streamed };
            var host = new ServiceHost(new ConfigService());
            host.AddServiceEndpoint(typeof(IWcfConfigService), binding, "net.tcp://localhost:8733/TubeScan/Config");
            host.Open();
            var channel = MakeConfigChannel();
            try
            {
                // The reply stream is decoded into the four out values in the order they were
                // written.
                new nqWcfConfigInfo(channel).GetStaticSizes(out var references, out var imagesPerLane, out var repeats, out var currentImages);

                Assert.Equal((1000, 4, 5000, 3), (references, imagesPerLane, repeats, currentImages));
            }
            finally
            {
                ((ICommunicationObject)channel).Abort();
                host.Abort();
            }
        }

        [Fact]
        public void ChannelFailsWhenTubeScanIsNotRunning()
        {
            // Nothing is hosted in this test, so the call has no listener to reach.
            var channel = MakeConfigChannel();
            try
            {
                // AllServicesUp takes any exception as "not up" (Mono throws a SocketException here).
                Assert.ThrowsAny<Exception>(() => channel.GetStaticSizes());
            }
            finally
            {
                ((ICommunicationObject)channel).Abort();
            }
        }
    }
}
