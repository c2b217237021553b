/*
 * Reads Windows performance counters for system-wide processor load, idle time and free memory,
 * plus one process's CPU share and working set. Each property read takes a fresh sample.
 */
using System;
using System.Diagnostics;

namespace TS_Factory_Settings
{
    class CPUUsage
    {
        private PerformanceCounter m_ProcessLoad;
        private PerformanceCounter m_ProcessMem;
        private PerformanceCounter m_MemAvail;
        private static PerformanceCounter s_TotalCounter = new PerformanceCounter()
        {
            CategoryName = "Processor",
            CounterName = "% Processor Time",
            InstanceName = "_Total",
        };
        private static PerformanceCounter s_IdleCounter = new PerformanceCounter("Processor", "% Idle Time", "_Total", true);

        /// <summary>
        /// Each get calls NextValue; for rate counters such as % Processor Time the first call
        /// returns 0, so a meaningful value needs an earlier sample.
        /// </summary>
        public double Total { get { return s_TotalCounter.NextValue(); } }
        public double Idle { get { return s_IdleCounter.NextValue(); } }
        public double Process { get { return m_ProcessLoad.NextValue(); } }
        public double Available { get { return m_MemAvail.NextValue(); } }
        /// <summary>
        /// Working Set is in bytes, and dividing by 1048576 (1024*1024) gives megabytes.
        /// </summary>
        public double ProcessMem { get { return m_ProcessMem.NextValue() / (1048576); } }
        public int Id { get; private set; }
        private Process m_Process;

        public CPUUsage(Process p)
        {
            Id = p.Id;
            m_Process = p;
            // The process counters pick their instance by process name, not by Id.
            m_ProcessLoad = new PerformanceCounter("Process", "% Processor Time", m_Process.ProcessName);
            m_ProcessMem = new PerformanceCounter("Process", "Working Set", m_Process.ProcessName);
            m_MemAvail = new PerformanceCounter("Memory", "Available MBytes", null);
        }
    }
}
