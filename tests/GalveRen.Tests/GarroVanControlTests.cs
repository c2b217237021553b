/*
 * Tests GarroVanHost's Modbus TCP slave from the PLC side. GarroVanFixture starts the host in its
 * own AppDomain on a free loopback port, and each exchange opens a new TCP connection. The tests
 * set lane state, fault and knife positions through the host's MeasuredLanesStandIn, then read and
 * write holding registers and check the start and trim-knife calls it recorded. As the fixture is
 * shared by all tests of the class, each test first writes the registers it relies on.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JalbeNix.ServiceRegistry;
using Xunit;

namespace GalveRen.Tests
{
    public sealed class GarroVanFixture : IDisposable
    {
        private readonly AppDomain m_domain;

        public GarroVanFixture()
        {
            // Binding to port 0 lets the system pick a free port; the listener stops at once so
            // the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var folder = Path.GetDirectoryName(new Uri(typeof(GarroVanHost).Assembly.CodeBase).LocalPath);
            // The host runs in a separate AppDomain based in the host assembly's folder, so it
            // loads its dependencies from there and can be unloaded in Dispose.
            m_domain = AppDomain.CreateDomain("GarroVan host", null, new AppDomainSetup { ApplicationBase = folder });
            Host = (GarroVanHost)m_domain.CreateInstanceAndUnwrap(typeof(GarroVanHost).Assembly.FullName, typeof(GarroVanHost).FullName);
            Host.Start(Port);
        }

        public int Port { get; }
        public GarroVanHost Host { get; }

        public void Dispose()
        {
            Host.Stop();
            AppDomain.Unload(m_domain);
        }
    }

    /// <summary>
    /// Plays the PLC: a Modbus TCP master on 127.0.0.1 reading state (address 0), fault (1) and knife
    /// positions (2..) and writing StartMeasure (0) and HasTrimKnifes (1).
    /// </summary>
    public class GarroVanControlTests : IClassFixture<GarroVanFixture>
    {
        private const byte Slave = 1;
        private readonly GarroVanFixture m_fixture;
        private readonly MeasuredLanesStandIn m_lanes;

        public GarroVanControlTests(GarroVanFixture fixture)
        {
            m_fixture = fixture;
            m_lanes = fixture.Host.Lanes;
        }

        [Fact]
        public void ReadingHoldingRegisters_ReportsDoneAndSortedKnifePositionsInDecimetres()
        {
            WriteRegisters(Slave, 1, 1);
            m_lanes.Set(LaneServiceState.Confirmed, 0, 250.04, 10.0, 123.46);

            // Positions are sorted and scaled by ten with rounding: 10.0 gives 100, 123.46 gives
            // 1235 and 250.04 gives 2500, while the unused register reads 0.
            Assert.Equal(new ushort[] { 2, 0, 100, 1235, 2500, 0 }, ReadRegisters(Slave, 0, 6));
        }

        [Fact]
        public void ReadingWithoutConfirmedLanes_ReportsStateAndFaultAndClearsEarlierPositions()
        {
            WriteRegisters(Slave, 1, 1);
            m_lanes.Set(LaneServiceState.Confirmed, 0, 10, 20);
            Assert.Equal(new ushort[] { 2, 0, 100, 200 }, ReadRegisters(Slave, 0, 4));

            m_lanes.Set(LaneServiceState.WaitingForConfirmation, 0, 10, 20);
            // Without confirmation the state reads 1 and the positions reported before are reset
            // to 0.
            Assert.Equal(new ushort[] { 1, 0, 0, 0 }, ReadRegisters(Slave, 0, 4));
            // A device fault reports WaitingForReference whatever the state; no lanes while confirmed is fault 8.
            m_lanes.Set(LaneServiceState.WaitingForConfirmation, 4, 10, 20);
            Assert.Equal(new ushort[] { 0, 4, 0, 0 }, ReadRegisters(Slave, 0, 4));
            m_lanes.Set(LaneServiceState.Confirmed, 0);
            Assert.Equal(new ushort[] { 0, 8, 0, 0 }, ReadRegisters(Slave, 0, 4));
        }

        [Fact]
        public void WritingStartRegister_RequestsStartAndStopOnlyWhenTheValueChanges()
        {
            // Start is first set to 0 and the recorded calls discarded, so the test begins from a
            // known value whatever earlier tests left.
            WriteRegisters(Slave, 0, 0);
            m_lanes.TakeCalls();

            WriteRegisters(Slave, 0, 1);
            WriteRegisters(Slave, 0, 1);
            WriteRegisters(Slave, 0, 0);

            Assert.Equal(new[] { "Start True", "Start False" }, m_lanes.TakeCalls());
        }

        [Fact]
        public void WritingStartAndTrimKnifesTogether_AppliesTrimKnifesFirstAndDropsOuterPositions()
        {
            WriteRegisters(Slave, 0, 0);
            m_lanes.TakeCalls();

            WriteRegisters(Slave, 0, 1, 0);
            m_lanes.Set(LaneServiceState.Confirmed, 0, 40, 10, 30, 20);

            // With HasTrimKnifes 0 the sorted positions 10, 20, 30, 40 lose the outer two, leaving
            // 200 and 300.
            Assert.Equal(new[] { "TrimKnifes False", "Start True" }, m_lanes.TakeCalls());
            Assert.Equal(new ushort[] { 2, 0, 200, 300, 0 }, ReadRegisters(Slave, 0, 5));
        }

        [Fact]
        public void RequestForAnotherSlave_ReadsZerosUntilTheOwnSlaveReadsAgain()
        {
            WriteRegisters(Slave, 1, 1);
            m_lanes.Set(LaneServiceState.Confirmed, 0, 10);

            Assert.Equal(new ushort[] { 0, 0, 0 }, ReadRegisters(7, 0, 3));
            Assert.Equal(new ushort[] { 2, 0, 100 }, ReadRegisters(Slave, 0, 3));
        }

        private ushort[] ReadRegisters(byte slave, ushort start, ushort count)
        {
            // Function 3 (read holding registers) takes start and count as big-endian 16-bit
            // values. The reply starts with the function code and a byte count of 2 * count,
            // followed by the registers big-endian.
            byte[] reply = Exchange(slave, 3, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count);
            Assert.Equal(new byte[] { 3, (byte)(2 * count) }, reply.Take(2));
            return Enumerable.Range(0, count).Select(i => (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i])).ToArray();
        }

        private void WriteRegisters(byte slave, ushort start, params ushort[] values)
        {
            // Function 16 (write multiple registers) sends start, a quantity with high byte 0, a
            // byte count and the big-endian values. The reply echoes function code, start and
            // quantity, the first five bytes.
            var pdu = new byte[] { 16, (byte)(start >> 8), (byte)start, 0, (byte)values.Length, (byte)(2 * values.Length) }
                .Concat(values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v })).ToArray();
            Assert.Equal(pdu.Take(5), Exchange(slave, pdu));
        }

        /// <summary>
        /// Sends one request PDU in an MBAP frame and returns the reply PDU.
        /// </summary>
        private byte[] Exchange(byte slave, params byte[] pdu)
        {
            using (var client = new TcpClient("127.0.0.1", m_fixture.Port))
            {
                var stream = client.GetStream();
                // The MBAP header holds transaction id 0x1234 and protocol id 0, then a length
                // counting the unit id plus the PDU, then the slave address as unit id.
                var frame = new byte[] { 0x12, 0x34, 0, 0, 0, (byte)(pdu.Length + 1), slave }.Concat(pdu).ToArray();
                stream.Write(frame, 0, frame.Length);
                var header = ReadExactly(stream, 7);
                // The reply must echo transaction id, protocol id and unit id; its length field
                // minus the unit id byte gives the PDU size read next.
                Assert.Equal(frame.Take(4).Concat(new[] { slave }), header.Take(4).Concat(header.Skip(6)));
                return ReadExactly(stream, (header[4] << 8 | header[5]) - 1);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Read may return fewer bytes than asked, so it loops; a return of 0 means the
            // connection closed early and fails the test.
            for (int offset = 0, read; offset < count; offset += read)
                Assert.NotEqual(0, read = stream.Read(buffer, offset, count - offset));
            return buffer;
        }
    }
}
