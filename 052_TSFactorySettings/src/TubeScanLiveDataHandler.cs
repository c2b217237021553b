/*
 * Fills a WinForms ListView with live statistics about the TubeScan process and the machine. A
 * DispatcherTimer refreshes it every 60 seconds, and Stop refreshes it once more. Each refresh
 * first samples temperatures, speed, and CPU and memory figures into named Averagers. It then
 * clears the list and rebuilds every row from those averages, the factory service counters, the
 * PDF validation report date and the missed-frame count of each camera. Start resets all collected
 * state before starting the timer, and GetTestData turns the current rows into semicolon-separated
 * text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;
using AuxiliaryFunctions.IO;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TS_Factory_Settings
{
    class TubeScanLiveDataHandler
    {
        private ListView m_Owner;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that creates the handler,
        /// so refreshes that touch m_Owner run on that thread rather than on a pool thread.
        /// </summary>
        private readonly DispatcherTimer m_FactoryTimer = new DispatcherTimer();
        private DateTime m_LastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// This stays DateTime.MinValue until Start is called, and Duration is measured from it.
        /// </summary>
        private DateTime m_StartTime = DateTime.MinValue;
        private CPUUsage m_CPUUsage;
        /// <summary>
        /// Holds a running Min, Avg and Max for each metric name. GetAvg creates entries lazily and
        /// ResetAvg drops them, so a removed metric restarts from its next sample.
        /// </summary>
        private Dictionary<string, Averager> m_Averagers = new Dictionary<string, Averager>();
        /// <summary>
        /// The service is looked up once at construction with as, so this is null if the registry
        /// holds something of another type under Factory.
        /// </summary>
        private IFactoryService m_FactoryService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Factory] as IFactoryService;
        /// <summary>
        /// The report file's last write time and the date text read from it are cached together, so
        /// the JSON is parsed only when the file changes.
        /// </summary>
        private DateTime m_ValidationReportFileDate = DateTime.MinValue;
        private string m_ValidationReportDate = "unknown";
        public TubeScanLiveDataHandler(ListView owner)
        {
            m_Owner = owner;

            m_FactoryTimer.Tick += OnFactoryCheck;
            m_FactoryTimer.Interval = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Clears the visible rows and every store of accumulated data: the factory service
        /// counters, the Temperature store and all averagers.
        /// </summary>
        public void Reset()
        {
            m_Owner.Items.Clear();
            m_FactoryService.Reset();
            Temperature.Reset();
            m_Averagers.Clear();
        }

        /// <summary>
        /// Reset runs first so a new run never mixes averages from an earlier one. The start time
        /// is set before the timer starts so the first tick's Duration is measured from it.
        /// </summary>
        public void Start()
        {
            Reset();
            m_StartTime = DateTime.Now;
            m_FactoryTimer.Start();
        }

        public void Stop()
        {
            // The timer stops before the final refresh, so the list ends on one last snapshot that
            // no later tick overwrites.
            m_FactoryTimer.Stop();
            UpdateTubeScanLiveInfos();
        }

        public void UpdateTubeScanLiveInfos()
        {
            // Sampling comes before the rows are rebuilt, so each refresh shows averages that
            // include the newest sample.
            PullAverages();

            m_LastUpdateTime = DateTime.Now;
            m_Owner.Items.Clear();
            AddItem("Start", m_StartTime);
            AddItem("Last Update", m_LastUpdateTime);
            // If Start was never called, the start time is DateTime.MinValue, so this duration
            // spans from year 1.
            AddItem("Duration", m_LastUpdateTime.Subtract(m_StartTime));

            UpdatePDFValidationDate();

            foreach (var t in Temperature.Temperatures.Keys)
            {
                var avg = Temperature.Temperatures[t];
                AddAveragedItem(t, avg);
            }
            // GetAvg creates an empty averager when the name is missing, e.g. after ResetAvg
            // removed Speed, so these rows always appear.
            AddAveragedItem("Speed", GetAvg("Speed"));
            AddAveragedItem("TotalIdle", GetAvg("TotalIdle"));
            AddAveragedItem("TotalUsage", GetAvg("TotalUsage"));
            AddAveragedItem("TubeScan Usage", GetAvg("TubeScan Usage"));
            AddAveragedItem("Available Free Memory", GetAvg("Available Free Memory"));
            AddAveragedItem("TubeScan Memory Usage", GetAvg("TubeScan Memory Usage"));

            // Bytes are divided by 1024×1024 in long integer arithmetic, so 734003200 bytes shows
            // as 700. With no process the row shows 0.
            AddItem("Peak TubeScan Memory MB", (m_FactoryService.TubeScanProcess?.PeakPagedMemorySize64 ?? 0) / (1024L * 1024L));

            AddItem("SpeedDrops", m_FactoryService[FactoryData.SpeedDrops]);
            AddItem("RollResets", m_FactoryService[FactoryData.RollResets]);
            AddItem("RepeatCount", m_FactoryService[FactoryData.RepeatCount]);
            AddItem("DefectiveRepeatCount", m_FactoryService[FactoryData.DefectiveRepeatCount]);
            AddItem("NotInspectedRepeatCount", m_FactoryService[FactoryData.NotInspectedRepeatCount]);
            AddItem("I2CErrors", m_FactoryService[FactoryData.I2CErrors]);
            AddItem("CameraWarnings", m_FactoryService[FactoryData.CameraWarnings]);
            AddItem("CameraErrors", m_FactoryService[FactoryData.CameraErrors]);
            AddItem("MachineStops", m_FactoryService[FactoryData.MachineStops]);

            var serialNumbers = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.SerialNumber] as ISerialNumberService;
            foreach (var cameraSN in serialNumbers.CameraSerialNumbers)
            {
                // The label keeps the serial number's own case while the counter key uses its
                // upper-case form, e.g. serial ab12 reads MissedFrames_AB12 but shows as
                // MissedFrames: ab12.
                AddItem($"MissedFrames: {cameraSN}", m_FactoryService[$"MissedFrames_{cameraSN.ToUpperInvariant()}"]);
            }
        }

        /// <summary>
        /// Every field is followed by a semicolon. Item lines include the row name because SubItems
        /// starts with the item's own text, so a Speed row gives Speed;min;avg;max;.
        /// </summary>
        public string GetTestData()
        {
            var sb = new StringBuilder();

            var header = string.Empty;
            foreach (ColumnHeader x in m_Owner.Columns)
            {
                header += x.Text + ";";
            }
            sb.AppendLine(header);

            foreach (ListViewItem item in m_Owner.Items)
            {
                header = string.Empty;
                foreach (ListViewItem.ListViewSubItem x in item.SubItems)
                {
                    header += x.Text + ";";
                }
                sb.AppendLine(header);
            }
            return sb.ToString();
        }

        private void UpdatePDFValidationDate()
        {
            try
            {
                var path = Path.Combine(Directories.PathConfig, Files.PDFValidationReportFileName);
                var f = new FileInfo(path);
                if (!f.Exists)
                {
                    AddItem("PDF Validation", "missing");
                    return;
                }

                // The cached date starts at DateTime.MinValue, so the first call always reads the
                // file, and later calls parse it again only when its write time moves forward.
                if (f.LastWriteTime > m_ValidationReportFileDate)
                {
                    m_ValidationReportFileDate = f.LastWriteTime;
                    dynamic report = JsonConvert.DeserializeObject(File.ReadAllText(path));
                    m_ValidationReportDate = report.ValidationDate.ToString();
                }
                AddItem("PDF Validation", m_ValidationReportDate);
            }
            catch
            {
                // Any failure in reading the file, parsing it or reaching ValidationDate lands
                // here and shows unreadable in place of the date.
                AddItem("PDF Validation", "unreadable");
            }
        }

        private void PullAverages()
        {
            Temperature.UpdateTemperatures();

            // The raw speed is divided by ten, e.g. 125 becomes 12.5. A reading of zero or below
            // discards the Speed averager, so averaging restarts at the next positive reading.
            double sp = m_FactoryService[FactoryData.Speed];
            sp /= 10.0;
            if (sp <= 0)
            {
                ResetAvg("Speed");
            }
            else
            {
                GetAvg("Speed").Add(sp);
            }

            var p = m_FactoryService?.TubeScanProcess;
            var usage = 0.0;
            if (p != null)
            {
                // A new CPUUsage is made when the process is first seen or when its Id changes,
                // e.g. after TubeScan restarts.
                if (m_CPUUsage == null || p.Id != m_CPUUsage.Id)
                {
                    m_CPUUsage = new CPUUsage(p);
                }

                // Each figure joins its average only when it is above zero, so zero readings are
                // never added.
                usage = m_CPUUsage.Process;
                if (usage > 0)
                {
                    GetAvg("TubeScan Usage").Add(usage);
                }

                usage = m_CPUUsage.Total;
                if (usage > 0)
                {
                    GetAvg("TotalUsage").Add(usage);
                }

                usage = m_CPUUsage.Idle;
                if (usage > 0)
                {
                    GetAvg("TotalIdle").Add(usage);
                }

                usage = m_CPUUsage.ProcessMem;
                if (usage > 0)
                {
                    GetAvg("TubeScan Memory Usage").Add(usage);
                }

                usage = m_CPUUsage.Available;
                if (usage > 0)
                {
                    GetAvg("Available Free Memory").Add(usage);
                    return;
                }
            }
            else
            {
                // With no process, only the TubeScan Usage average is dropped, and the total, idle
                // and memory averages keep their earlier samples.
                m_CPUUsage = null;
                ResetAvg("TubeScan Usage");
            }
        }

        private void OnFactoryCheck(object sender, EventArgs e)
        {
            UpdateTubeScanLiveInfos();
        }

        private void AddAveragedItem(string name, Averager avg)
        {
            var item = new ListViewItem(name);
            // Min, Avg and Max are formatted to one decimal, e.g. 12.345 shows as 12.3.
            item.SubItems.Add($"{avg.Min:0.0}");
            item.SubItems.Add($"{avg.Avg:0.0}");
            item.SubItems.Add($"{avg.Max:0.0}");
            m_Owner.Items.Add(item);
        }

        private void AddItem(string name, object value)
        {
            var item = new ListViewItem(name);
            item.SubItems.Add(value.ToString());
            m_Owner.Items.Add(item);
        }

        /// <summary>
        /// Creates and stores an empty Averager on the first request for a name, so callers never
        /// get null.
        /// </summary>
        private Averager GetAvg(string name)
        {
            Averager avg;
            if (m_Averagers.TryGetValue(name, out avg))
            {
                return avg;
            }
            avg = new Averager();
            m_Averagers[name] = avg;
            return avg;
        }

        public void ResetAvg(string name)
        {
            if (m_Averagers.ContainsKey(name))
            {
                m_Averagers.Remove(name);
            }
        }
    }
}
