using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using AuxiliaryFunctions.IO;
using Newtonsoft.Json;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
    /// <summary>
    /// The factory counters of the system (repeats, roll resets, errors, temperatures...) and the
    /// way the factory tool reaches a running TubeScan. The counters live in a file in the config
    /// folder, so TubeScan, which counts, and the factory tool, which shows them, see the same
    /// values. Commands go to TubeScan's command server (started with /CommandPort:N) on this
    /// machine.
    /// </summary>
    public class FactoryService : IService, IFactoryService
    {
        private const string ProcessName = "TubeScan";
        private static readonly object s_Sync = new object();
        private readonly int m_CommandPort;

        /// <param name="commandPort">The port of TubeScan's command server; 0 where no commands
        /// are sent.</param>
        public FactoryService(int commandPort = 0)
        {
            m_CommandPort = commandPort;
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.Factory;

        private static string CountersFile => Path.Combine(Directories.PathConfig, "FactoryCounters.txt");

        public long this[FactoryData key]
        {
            get { return this[key.ToString()]; }
            set { this[key.ToString()] = value; }
        }

        public long this[string key]
        {
            get
            {
                lock (s_Sync)
                {
                    return ReadCounters().TryGetValue(key, out var value) ? value : 0;
                }
            }
            set
            {
                lock (s_Sync)
                {
                    var counters = ReadCounters();
                    counters[key] = value;
                    File.WriteAllLines(CountersFile, counters.Select(c => c.Key + "=" + c.Value));
                }
            }
        }

        public bool Running => TubeScanProcess != null;

        public Process TubeScanProcess => Process.GetProcessesByName(ProcessName).FirstOrDefault();

        /// <summary>
        /// Sends one command line to the command server and returns its answer (the text up to
        /// the next prompt).
        /// </summary>
        public string ExecuteCommand(string command)
        {
            if (m_CommandPort <= 0)
            {
                throw new InvalidOperationException("No command port of TubeScan is known.");
            }

            using (var client = new TcpClient("127.0.0.1", m_CommandPort))
            using (var stream = client.GetStream())
            {
                client.ReceiveTimeout = 30000;
                ReadUpToPrompt(stream);
                var bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                return ReadUpToPrompt(stream).Trim();
            }
        }

        /// <summary>
        /// Answers in the form "result: {json}" are read as T; any other answer gives default(T).
        /// </summary>
        public T ExecuteCommand<T>(string command)
        {
            var answer = ExecuteCommand(command);
            int start = answer.IndexOf("result: {", StringComparison.Ordinal);
            int end = answer.LastIndexOf('}');
            if (start < 0 || end <= start)
            {
                return default(T);
            }

            start += "result: {".Length;
            return JsonConvert.DeserializeObject<T>(answer.Substring(start, end - start));
        }

        public void Reset()
        {
            lock (s_Sync)
            {
                File.Delete(CountersFile);
            }
        }

        private static Dictionary<string, long> ReadCounters()
        {
            var counters = new Dictionary<string, long>();
            if (File.Exists(CountersFile))
            {
                foreach (var line in File.ReadAllLines(CountersFile))
                {
                    var parts = line.Split('=');
                    if (parts.Length == 2 && long.TryParse(parts[1], out var value))
                    {
                        counters[parts[0]] = value;
                    }
                }
            }
            return counters;
        }

        /// <summary>
        /// The server ends each message with its prompt ("> " style, no line end after it).
        /// </summary>
        private static string ReadUpToPrompt(NetworkStream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[4096];
            do
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    break;
                }
                text.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            while (stream.DataAvailable || !text.ToString().TrimEnd(' ').EndsWith(">"));
            return text.ToString();
        }
    }
}
