/*
 * The fixture runs this test assembly as a program in a separate AppDomain on a background thread.
 * It passes the program three free loopback ports and an empty temporary licence folder. It then
 * polls the domain's data until the program publishes a ProgramState, and exposes the ports and
 * that state to tests. Dispose shuts the program's dispatcher down through the state and deletes
 * the folder. Terminal is a raw TCP client for those ports: it keeps received text in a pending
 * buffer, drops three-byte telnet sequences that begin with byte 255, and offers read-until,
 * timed-read and closed-connection checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace JalbeNix.TelnetCommandServer.Tests
{
    /// <summary>
    /// Runs TestProgram in an AppDomain of its own, with its servers on 127.0.0.1 and free ports.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        private readonly AppDomain m_Domain;
        private readonly Thread m_Main;
        /// <summary>
        /// The GUID keeps each fixture's folder separate. Nothing is written into it, so the
        /// program finds no licence file.
        /// </summary>
        private readonly string m_LicenseDir = Path.Combine(Path.GetTempPath(), "TelnetTests_" + Guid.NewGuid().ToString("N"));

        public int CommandPort { get; }
        public int TelnetPort { get; }
        public int LoginPort { get; }
        public ProgramState State { get; }

        public ProgramFixture()
        {
            Directory.CreateDirectory(m_LicenseDir);
            // Binding to port 0 lets the operating system choose a free port for each listener.
            var listeners = Enumerable.Range(0, 3).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToArray();
            // All three listeners are started before any is stopped, so the three ports differ.
            Array.ForEach(listeners, l => l.Start());
            int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
            // The listeners are released so the program can bind the same ports itself.
            Array.ForEach(listeners, l => l.Stop());
            (CommandPort, TelnetPort, LoginPort) = (ports[0], ports[1], ports[2]);

            // The new domain reuses the current setup information, so it resolves assemblies from
            // the same folders.
            m_Domain = AppDomain.CreateDomain("TubeScan", null, AppDomain.CurrentDomain.SetupInformation);
            string exe = new Uri(typeof(ProgramFixture).Assembly.CodeBase).LocalPath;
            // The argument order is command port, telnet port, login port, then licence folder;
            // this order must match how the program's Main reads args.
            string[] args = ports.Select(p => p.ToString()).Concat(new[] { m_LicenseDir }).ToArray();
            // As a background thread it does not keep the process alive if the join in Dispose
            // times out.
            m_Main = new Thread(() => m_Domain.ExecuteAssembly(exe, args)) { IsBackground = true };
            m_Main.Start();

            var wait = Stopwatch.StartNew();
            // The value stored under "ProgramState" is null until Main publishes it. The loop
            // gives up after 30 seconds, or sooner if the program thread has ended.
            while ((State = (ProgramState)m_Domain.GetData(nameof(ProgramState))) == null)
            {
                if (wait.Elapsed > TimeSpan.FromSeconds(30) || !m_Main.IsAlive) throw new TimeoutException("the test program did not start");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Shutdown ends the dispatcher loop in the program's Main, which then stops its
            // servers; the join waits up to 10 seconds for that.
            State.Shutdown();
            m_Main.Join(TimeSpan.FromSeconds(10));
            Directory.Delete(m_LicenseDir, true);
        }
    }

    /// <summary>
    /// xunit creates one ProgramFixture for every test class in the "Program" collection and
    /// disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// A TCP client as a telnet user or a script uses the ports; telnet option bytes (IAC ...) are
    /// dropped from what it reads.
    /// </summary>
    public sealed class Terminal : IDisposable
    {
        private readonly TcpClient m_Client = new TcpClient();
        private readonly NetworkStream m_Stream;
        /// <summary>
        /// This holds received text that has not been returned yet, so a later read starts with the
        /// surplus of an earlier one.
        /// </summary>
        private readonly StringBuilder m_Pending = new StringBuilder();
        /// <summary>
        /// This counts the bytes of a telnet sequence still to drop. It persists across reads, so a
        /// sequence split between two reads is still removed.
        /// </summary>
        private int m_Skip;

        public Terminal(int port)
        {
            m_Client.Connect(IPAddress.Loopback, port);
            m_Stream = m_Client.GetStream();
            // A read that gets no data for 10 seconds throws an IOException; IsClosedByServer
            // depends on this.
            m_Stream.ReadTimeout = 10000;
        }

        public void Send(string text)
        {
            // ASCII encoding turns any character outside 7-bit ASCII into '?'.
            byte[] data = Encoding.ASCII.GetBytes(text);
            m_Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The text received up to and including the first <paramref name="end"/>.
        /// </summary>
        public string ReadUntil(string end)
        {
            int at;
            // The whole pending text is searched again after each read until the marker appears. A
            // stream that closes first raises an error that includes the text received so far.
            while ((at = m_Pending.ToString().IndexOf(end, StringComparison.Ordinal)) < 0)
            {
                if (ReadSome() == 0) throw new EndOfStreamException("closed after: " + m_Pending);
            }
            // Anything after the marker stays in the pending buffer for the next call.
            string ret = m_Pending.ToString(0, at + end.Length);
            m_Pending.Remove(0, at + end.Length);
            return ret;
        }

        /// <summary>
        /// Whatever arrives within the given time.
        /// </summary>
        public string ReadFor(TimeSpan time)
        {
            // The full time is always waited, then only bytes already available are read, so this
            // call does not block afterwards.
            Thread.Sleep(time);
            while (m_Client.Available > 0) ReadSome();
            string ret = m_Pending.ToString();
            m_Pending.Clear();
            return ret;
        }

        /// <summary>
        /// True when the server has closed the connection.
        /// </summary>
        public bool IsClosedByServer()
        {
            try
            {
                // A read returning 0 means the server closed the connection. A read timeout
                // surfaces as an IOException and means the connection is still open. Any data that
                // arrives meanwhile goes into the pending buffer.
                while (ReadSome() > 0) { }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private int ReadSome()
        {
            var buffer = new byte[1024];
            int count = m_Stream.Read(buffer, 0, buffer.Length);
            for (int i = 0; i < count; i++)
            {
                // Byte 255 and the two bytes after it are dropped. For example, 255, 251, 1, 'O',
                // 'K' leaves "OK". Every other byte becomes the character with the same code.
                if (m_Skip > 0) m_Skip--;
                else if (buffer[i] == 255) m_Skip = 2;
                else m_Pending.Append((char)buffer[i]);
            }
            // The raw byte count includes dropped bytes, so 0 only ever means the stream ended.
            return count;
        }

        public void Dispose() => m_Client.Close();
    }
}
