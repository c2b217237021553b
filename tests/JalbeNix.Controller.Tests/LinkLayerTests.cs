/*
 * Tests of the V4 controller link layer. A host end and a controller end, each a
 * LinkLayerSocketManager over a Slip framer, exchange bytes through in-memory buffers, one per
 * direction. Pump calls one side's Receive many times and collects the payloads handed up. The
 * tests pump the sides in turn to step through the handshake, then check SLIP framing, the version
 * exchange, suppression of retransmitted data, a long payload and a corrupted frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using JalbeNix.Controller.V4;
using JalbeNix.Controller.V4.SocketHandling;
using Xunit;

namespace JalbeNix.Controller.Tests
{
    public class LinkLayerTests
    {
        /// <summary>Host and controller ends, each a Slip over one RingBuffer per direction.</summary>
        private readonly RingBuffer m_ToController = new RingBuffer(255);
        /// <summary>
        /// The host reads m_ToHost and writes m_ToController, and the controller does the reverse,
        /// so the two form one line.
        /// </summary>
        private readonly RingBuffer m_ToHost = new RingBuffer(255);

        /// <summary>
        /// A time-out of 0 is the default here; only the retransmission test passes 1.
        /// </summary>
        private LinkLayerSocketManager Host(int timeOut = 0) =>
            new LinkLayerSocketManager(new Slip(m_ToHost.HasByte, m_ToController.AppendByte), timeOut);

        private LinkLayerSocketManager Controller() =>
            new LinkLayerSocketManager(new Slip(m_ToController.HasByte, m_ToHost.AppendByte));

        /// <summary>Lets both ends read byte by byte; returns what each side was handed.</summary>
        private static List<(LinkLayerSocket, byte[])> Pump(LinkLayerSocketManager side, int rounds = 200)
        {
            var got = new List<(LinkLayerSocket, byte[])>();
            // Each Receive call reads little, so rounds must be large enough for a whole frame. A
            // null socket means nothing was delivered on that call.
            for (int i = 0; i < rounds; i++)
            {
                var s = side.Receive(out var payload);
                if (s != null)
                {
                    got.Add((s, payload));
                }
            }
            return got;
        }

        [Fact]
        public void Slip_FrameWithEndAndEscBytesSurvivesIdleFillingLine()
        {
            var line = new RingBuffer(255);
            var received = new RingBuffer(255);
            // The payload holds 0xC0 and 0xDB, the SLIP END and ESC bytes, which must come through
            // escaped.
            var payload = new byte[] { 1, 0xC0, 2, 0xDB, 0xDE, 3 };
            new Slip(null, line.AppendByte).WritePackage(payload, (byte)payload.Length);
            var sender = new Slip(line.HasByte, null);
            for (int i = 0; i < 30; i++)
            {
                received.AppendByte(sender.GetNextCharToSend());      // frame, then ESC/ESC_SKIP idle pairs
            }

            var reader = new Slip(received.HasByte, null);
            // ReadPackage returns an empty array while it has no complete frame. Exactly one frame
            // must come out, so the idle pairs yield none.
            var frames = Enumerable.Range(0, 40).Select(_ => reader.ReadPackage()).Where(f => f.Length > 0).ToList();

            Assert.Equal(new[] { payload }, frames);
        }

        [Fact]
        public void VersionHandler_FillsControllerInfosOverSocketPairAndClosesCleanly()
        {
            var host = Host();
            var controller = Controller();
            var handler = new VersionHandler(host, 4);
            // Replies are keyed by the first byte of each request. The handler sends five
            // requests, 0 to 4.
            var replies = new Dictionary<byte, byte[]>
            {
                [0] = Encoding.ASCII.GetBytes("abc123"),
                [1] = Encoding.ASCII.GetBytes("2020-01-02"),
                [2] = Encoding.ASCII.GetBytes("master"),
                [3] = Encoding.ASCII.GetBytes("v4.1"),
                [4] = new byte[] { 52 },
            };

            Pump(controller);                                   // SYN -> SYN|ACK
            Pump(host);                                         // -> ESTABLISHED, ACK
            Pump(controller);
            Assert.True(handler.RequestControllerVersions());
            for (int i = 0; i < 5; i++)
            {
                // Each request arrives as exactly one payload on the socket from source 4. The
                // reply is the request byte, the text length and the text.
                var (socket, request) = Pump(controller).Single();
                Assert.Equal(4, socket.Src);
                var text = replies[request[0]];
                socket.Send(new byte[] { request[0], (byte)text.Length }.Concat(text).ToArray());
                foreach (var (s, data) in Pump(host))
                {
                    handler.Received(data);
                }
            }

            Assert.True(handler.ControllerInfos.Ready);
            Assert.Equal("Git Tag v4.1, Branch master, Revision abc123, Date 2020-01-02; Application Communication Version: 3",
                handler.ControllerInfos.Overview);

            Assert.False(host.CloseAll());                      // FIN sent, reply still to come
            Pump(controller);
            Pump(host);
            Pump(controller);
            Assert.True(host.AllClosed);
            Assert.True(controller.AllClosed);
        }

        [Fact]
        public void LinkLayer_RetransmittedDataIsNotDeliveredTwice()
        {
            // A time-out of 1 lets the Sleep below trigger a resend.
            var host = Host(1);
            var controller = Controller();
            var socket = host.Open(4);
            Pump(controller);
            Pump(host, 30);
            Pump(controller);

            Assert.True(socket.Send(new byte[] { 7, 8 }));
            // The first copy is delivered once, and the resent copy must then be dropped.
            Assert.Single(Pump(controller));
            Thread.Sleep(20);
            host.Receive(out _);                                // nothing read: timeout resends the frame
            Assert.Empty(Pump(controller));
        }

        [Fact]
        public void LinkLayer_PayloadOf250BytesArrivesWhole()
        {
            // The frame (header + payload) is longer than a 255-byte RingBuffer, so the line is a queue.
            var toController = new Queue<byte>();
            var toHost = new Queue<byte>();
            // Adapts a queue to ReadChar: returns false and 0 when it is empty.
            ReadChar From(Queue<byte> q) => (out byte b) => { var any = q.Count > 0; b = any ? q.Dequeue() : (byte)0; return any; };
            var host = new LinkLayerSocketManager(new Slip(From(toHost), toController.Enqueue));
            var controller = new LinkLayerSocketManager(new Slip(From(toController), toHost.Enqueue));
            var socket = host.Open(4);
            Pump(controller);
            Pump(host);

            var payload = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
            Assert.True(socket.Send(payload));

            // 600 rounds give the controller enough Receive calls to read the long frame byte by
            // byte.
            Assert.Equal(payload, Pump(controller, 600).Single().Item2);
        }

        [Fact]
        public void LinkLayer_CorruptedFrameIsDropped()
        {
            var host = Host();
            var controller = Controller();
            host.Open(4);
            // Drains the SYN frame from the line so one byte can be altered before it is fed back.
            var bytes = new List<byte>();
            while (m_ToController.HasByte(out var b)) bytes.Add(b);
            bytes[2] ^= 0x01;                                   // one bit of the SYN frame flipped in flight
            bytes.ForEach(m_ToController.AppendByte);

            Pump(controller);

            // The altered SYN opens no socket on the controller.
            Assert.Empty(controller.m_Sockets);
        }
    }
}
