/*
 * Detects whether the previous run ended cleanly and handles fatal errors. Init hooks the
 * AppDomain handler, and Start checks for a ".pid" cookie file left by an earlier run; if one
 * exists, it logs matching Windows event log entries, returns a warning message and writes a fresh
 * cookie. Stop deletes the cookie on orderly exit. Add records named timestamps under a lock, and
 * these appear in the crash report. NotifyAndTerminate uses UI settings or the user's answer to
 * decide whether to email a report with log tails and system info, then ends the process with
 * Environment.FailFast. Init must run before Add or NotifyAndTerminate, which throw otherwise.
 */
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using NLog;
using NLog.Targets;
using Brilato.Licensing;
using JalbeNix.Vision.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Application = System.Windows.Forms.Application;

namespace JalbeNix.ServiceRegistry
{
    public class CrashDiagnostic
    {
        /// <summary>
        /// Computed once in the type initializer by scanning log files; it holds "unknown" when
        /// nothing matches or the folder can't be read.
        /// </summary>
        public static string TeamViewerID { get; } = GetTeamViewerID();
        /// <summary>
        /// A second Add with the same key overwrites the earlier entry, so each key keeps only its
        /// latest time. Access is guarded by s_Lock because GetDiagnosticText may enumerate it
        /// while another thread adds.
        /// </summary>
        private static Dictionary<string, (DateTime Time, string Description)> s_TimeStamps = new Dictionary<string, (DateTime Time, string Description)>();
        private static object s_Lock = new object();
        /// <summary>
        /// Recomputed on every access. If this file exists at startup, the previous run never
        /// reached Stop.
        /// </summary>
        private static string PROGRAM_COOKIE_PATH =>
            Path.Combine(Directories.PathConfig, Assembly.GetEntryAssembly().GetName().Name + ".pid");
        private static string NO_CLEAN_SHUTDOWN_MESSAGE =
            Assembly.GetEntryAssembly().GetName().Name + " did not close or was not closed properly last time.";
        /// <summary>
        /// When false, NotifyAndTerminate never shows the yes/no prompt and terminates without
        /// sending a report unless the stored settings already say to send one.
        /// </summary>
        private static bool s_UserInteraction = true;
        /// <summary>
        /// Set only by Init and never reset, so a second Init does nothing. Add and
        /// NotifyAndTerminate throw until it is true.
        /// </summary>
        private static bool s_Initialized = false;

        /// <summary>
        /// Each of these properties looks up the registry on every access rather than caching. The
        /// 'as' cast yields null when the registered object lacks the interface, which is why every
        /// use checks for null.
        /// </summary>
        private static ISerialNumberService SerialNumberService => ServiceExtensions.Services[ServiceType.SerialNumber] as ISerialNumberService;
        private static ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;
        private static IHardwareSettings HardwareSettings => ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
        private static IDeviceLoader DeviceLoaderService => ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader;
        private static IStatusMessageService MessageService => ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
        private static IUISettings UISettings => ServiceExtensions.Settings[SettingsType.UI] as IUISettings;
        private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only writes warnings to the log and returns nothing. A null info means the cookie could
        /// not be read, and then no event log search is done.
        /// </summary>
        private static void LogEvents(ProcessInfo info)
        {
            if (info == null)
                return;

            log.Warn( "Unclean shutdown of {0} ({1}) which was started at {2}", info.Name, info.ID, info.StartTime);

            EventLog evtApp = new EventLog("Application");
            // Keeps Application-log entries written since the previous start that have instance ID
            // 1000 or 1026 and whose first replacement string contains the process name. The
            // Length check keeps the [0] index from throwing on entries with no strings.
            var eventApps = from EventLogEntry x in evtApp.Entries
                            where x.TimeGenerated >= info.StartTime &&
                                  (x.InstanceId == 1000 || x.InstanceId == 1026) &&
                                  x.ReplacementStrings.Length > 0 &&
                                  x.ReplacementStrings[0].Contains(info.Name)
                            orderby x.TimeGenerated descending
                            select x;
            foreach (var eventApp in eventApps)
            {
                log.Warn( "Potential application crash found at {3}: Source={0}, Id={1}, Message={2}",
                              eventApp.Source, eventApp.InstanceId, eventApp.Message, eventApp.TimeGenerated);
            }

            EventLog evtSys = new EventLog("System");
            // System-log entries with instance ID 41 since the previous start are reported as
            // possible power failures, newest first.
            var powerFaults = from EventLogEntry x in evtSys.Entries
                              where x.InstanceId == 41
                              where x.TimeGenerated >= info.StartTime
                              orderby x.TimeGenerated descending
                              select x;
            foreach (var powerFault in powerFaults)
            {
                log.Warn("Potential power fail event found at {3}: Source={0}, Id={1}, Message={2}",
                              powerFault.Source, powerFault.InstanceId, powerFault.Message, powerFault.TimeGenerated);
            }
        }

        /// <summary>
        /// Deleting the cookie is what makes the next Start report a clean shutdown. If the cookie
        /// is already gone, only a warning is logged.
        /// </summary>
        public static void Stop()
        {
            if (File.Exists(PROGRAM_COOKIE_PATH))
            {
                File.Delete(PROGRAM_COOKIE_PATH);
                log.Info("TubeScan closes properly this time.");
            }
            else
            {
                log.Warn("TubeScan closes properly this time, but the system shutdown cookie does not exist.");
            }
        }

        /// <summary>
        /// Returns the unclean-shutdown message from Start, or an empty string. A repeated call
        /// also returns empty and ignores its userInteraction argument. s_Initialized is set before
        /// Add because Add throws until then.
        /// </summary>
        public static string Init(bool userInteraction = true)
        {
            if (s_Initialized) return string.Empty;

            s_UserInteraction = userInteraction;
            s_Initialized = true;

            Add("Starting " + Assembly.GetEntryAssembly().GetName().Name);

            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

            return Start();
        }

        /// <summary>
        /// Returns NO_CLEAN_SHUTDOWN_MESSAGE when a cookie from an earlier run is found, otherwise
        /// an empty string.
        /// </summary>
        private static string Start()
        {
            // On this path the old cookie is removed and replaced by a new one below.
            string result = string.Empty;
            if (File.Exists(PROGRAM_COOKIE_PATH))
            {
                // The old cookie is read before it is deleted so its start time can bound the
                // event log search.
                LogEvents(ProcessInfo.FromFile(PROGRAM_COOKIE_PATH));

                File.Delete(PROGRAM_COOKIE_PATH);
                result = NO_CLEAN_SHUTDOWN_MESSAGE;
            }
            else
            {
                log.Info("TubeScan closed properly last time.");
            }

            // Writes this process's ID, entry assembly name and current time as JSON, overwriting
            // any existing file.
            ProcessInfo.ToFile(PROGRAM_COOKIE_PATH);
            Application.ThreadException += Application_ThreadException;
            // With CatchException, UI-thread exceptions go to Application_ThreadException and the
            // app keeps running. Windows Forms throws if this mode is set after the first window
            // exists, so Init must run before any form is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            return result;
        }

        /// <summary>
        /// The stored time is DateTime.Now at the moment of the call. A null description is later
        /// printed without parentheses.
        /// </summary>
        public static void Add(string key, string description = null)
        {
            if(!s_Initialized)
                throw new InvalidOperationException("CrashDiagnostic not initialized");
            lock (s_Lock)
            {
                s_TimeStamps[key] = (DateTime.Now, description);
            }
        }


        /// <summary>
        /// Takes one of three paths. If the prompt is disabled in settings, it shows a notice,
        /// optionally sends a report, and terminates. With no user interaction or no message
        /// service, it terminates at once. Otherwise it asks the user and terminates from the
        /// chosen callback.
        /// </summary>
        public static void NotifyAndTerminate(Exception ex, string text)
        {
            if (!s_Initialized)
                throw new InvalidOperationException("CrashDiagnostic not initialized", ex);

            Add("Terminating");

            // Unhooking first stops an exception raised during notification from re-entering this
            // method through AppDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException -= AppDomain_UnhandledException;
            log.Error(ex, text);
            // Flushed here because FailFast ends the process without running finally blocks or
            // finalizers, so buffered log entries would otherwise be lost.
            LogManager.Flush();

            // Used when UISettings is null: no stored consent to send, and the user is asked.
            bool sendCrashReport = false;
            bool sendCrashReportQuestion = true;

            if (UISettings != null)
            {
                UISettings.DisableCrashSettingsNotification();
                sendCrashReport = UISettings.SendCrashReport;
                sendCrashReportQuestion = !UISettings.CrashReportQuestionDisabled;
            }

            // The stored choice decides alone: the notice is shown, a report is sent only if
            // SendCrashReport is set, and the process ends without waiting for an answer.
            if (!sendCrashReportQuestion)
            {
                string message = "Unrecoverable Error. " + Assembly.GetEntryAssembly().GetName().Name + " will be terminated";
                if (sendCrashReport) message += " and crash report is sent.";

                MessageService?.PopupMessage(message);

                if (sendCrashReport)
 
                    CrashReport(ex, text);

                FailFast(ex, text);

                return;
            }

            // Without user interaction or a message service nothing can answer the prompt, so no
            // report is sent.
            if (!s_UserInteraction || MessageService == null)
            {
                FailFast(ex, text);
                return;
            }

            // OK stores SendCrashReport = true, saves it, sends the report and terminates. Cancel
            // stores false and terminates. The last delegate stores the user's choice to stop
            // being asked, and that choice takes effect on the next crash through the branch
            // above.
            MessageService?.PopupMessage("Unrecoverable Error. " + Assembly.GetEntryAssembly().GetName().Name + " will be terminated. Do you want to send a crash report to the service?",
                () =>
                {
                    if (UISettings != null)
                    {
                        UISettings.SendCrashReport = true;
                        StorageService?.SystemStorage.Save(UISettings);
                    }

                    CrashReport(ex, text);
                    FailFast(ex, text);
                },
                () =>
                {
                    if (UISettings != null)
                    {
                        UISettings.SendCrashReport = false;
                        StorageService?.SystemStorage.Save(UISettings);
                    }

                    FailFast(ex, text);
                }, null, MessageButtons.OkCancel, InteractionWindowStatus.Warning, (bool disabled) => { if (UISettings != null) { UISettings.CrashReportQuestionDisabled = disabled; } });
        }

        /// <summary>
        /// Never terminates. It looks for a stack frame line without " System." and, on the first
        /// one, logs an error and shows a popup with the exception text. If every line contains "
        /// System.", only a warning is logged. For example, "   at
        /// System.Windows.Forms.Control.OnClick(...)" matches the pattern, while "   at
        /// JalbeNix.Foo.Bar()" does not and marks the exception as the application's own.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            const string FRAAMEWORKPattern = "^.*?( System\\.).*$";
            Regex FRAMEWORKRegex = new Regex(FRAAMEWORKPattern);

            var stackTrace = e.Exception.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            bool isCaught = false;
            for (int i = 0; i < stackTrace.Length; i++)
            {
                if (!FRAMEWORKRegex.IsMatch(stackTrace[i]))
                {
                    log.Error(e.Exception, "Unhandled Exception in UI Thread occured. Catched it in Application.ThreadException handler. Continue working...");
                    isCaught = true;

                    //User Notification
                    if (ServiceExtensions.Services[ServiceType.StatusMessage] is IStatusMessageService messageService)
                        messageService.PopupMessage("Unknown Exception. Please report to service: " + e.Exception?.ToString(), null, null, null, MessageButtons.Ok, InteractionWindowStatus.Warning);
                    break;
                }
            }
            if (!isCaught)
            {
                log.Warn(e.Exception, "Unhandled Framework Exception in UI Thread occured. Catched it in Application.ThreadException handler. Continue working...");
            }
        }

        /// <summary>
        /// FailFast ends the process immediately. The overload without an exception is used when
        /// none is available, as for non-Exception objects in AppDomain_UnhandledException.
        /// </summary>
        private static void FailFast(Exception ex, string text)
        {
            if (ex != null)
            {
                // This will terminate the process asap:
                Environment.FailFast(text, ex);
            }
            else
            {
                Environment.FailFast(text);
            }
        }


        /// <summary>
        /// Does nothing while a debugger is attached. Any failure while building or sending the
        /// mail is logged as a warning and swallowed, so the caller still reaches FailFast.
        /// </summary>
        private static void CrashReport(Exception ex, string text)
        {
            if (!Debugger.IsAttached)
            {
                try
                {
                    string cameraErrorText = string.Empty;
                    if (DeviceLoaderService != null)
                    {
                        cameraErrorText = DeviceLoaderService.GetCameraErrorText();
                    }

                    // Create Mail:
                    MailMessage message = new MailMessage();
                    SmtpClient messageClient = new SmtpClient();

                    message.From = new MailAddress("TubeScan@vendor.example");
                    message.To.Add(new MailAddress("support@vendor.example"));

                    AssemblyName assembly = Assembly.GetEntryAssembly().GetName();
                    message.Subject = $"Crash: {assembly.Name} {assembly.Version} {LicenseService?.LicenseSystemSN}";
                    message.IsBodyHtml = false;

                    // Add Log Files:
                    foreach (var attachment in GetLogFiles(128 * 1024))
                    {
                        message.Attachments.Add(attachment);
                    }

                    // The body holds, in order: the caller's text, the exception if any, the
                    // timestamps sorted by time, the camera error text, and the system info. Each
                    // part is separated by a blank line.
                    message.Body = text + Environment.NewLine + Environment.NewLine +
                                      (ex == null ? string.Empty : ex?.ToString() + Environment.NewLine + Environment.NewLine) +
                                      GetDiagnosticText() + Environment.NewLine + Environment.NewLine +
                                      cameraErrorText + Environment.NewLine + Environment.NewLine +
                                      GetSystemInfoText();

                    // Send Mail via SMTP:
                    messageClient.Port = 587;
                    messageClient.Host = "smtp.office365.com";
                    messageClient.EnableSsl = true;
                    messageClient.UseDefaultCredentials = false;
                    // The password argument passes through GetCredentials before use.
                    messageClient.Credentials = GetCredentials("TubeScan@vendor.example", "<SMTP_PASSWORD>");
                    messageClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    messageClient.Send(message);
                }
                catch (Exception ex2)
                {
                    log.Warn(ex2, "Couldn't send diagnostic data.");
                }
            }
        }

        /// <summary>
        /// A thrown value not derived from Exception is only described in the text.
        /// NotifyAndTerminate can return while the prompt is open, and if the runtime is
        /// terminating, returning from this handler would end the process, so the thread is parked
        /// until a FailFast call ends it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string dumptext = "Terminating TubeScan because of unhandled exception";
            if (e.ExceptionObject is Exception ex)
                NotifyAndTerminate(ex, dumptext);
            else
            {
                dumptext += string.Format(" not derived from exception: {0}", e.ExceptionObject);
                NotifyAndTerminate(null, dumptext);
            }

            if (e.IsTerminating)
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Files are tried newest first by write time. Within a file, the last matching line wins,
        /// and the first file with a match ends the search. An unreadable file is skipped, and a
        /// missing folder falls through to "unknown". The pattern needs at least two digits after
        /// "id=": for "...ShouldShowDynamicPassword... id=123456789" the result is "123456789".
        /// </summary>
        private static string GetTeamViewerID()
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeamViewer");
                Regex r = new Regex("ShouldShowDynamicPassword.*id=(\\d\\d+)");
                foreach (string file in Directory.EnumerateFiles(path, "TeamViewer*_Logfile.log").OrderByDescending(f => new FileInfo(f).LastWriteTime))
                {
                    try
                    {
                        string ret = null;
                        using (StreamReader sr = new StreamReader(file))
                        {
                            while (sr.ReadLine() is string line)
                            {
                                Match m = r.Match(line);
                                if (m.Success)
                                    ret = m.Groups[1].Value;
                            }
                        }
                        if (ret != null)
                            return ret;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return "unknown";
        }

        /// <summary>
        /// Lists entries oldest first, one per line, as "Key: Time" or "Key: Time (Description)".
        /// The lock is held for the whole enumeration so a concurrent Add cannot change the
        /// dictionary mid-loop.
        /// </summary>
        private static string GetDiagnosticText()
        {
            StringBuilder sb = new StringBuilder();
            lock (s_Lock)
            {
                foreach ((string Key, DateTime Time, string Description) in from x in s_TimeStamps select (Key: x.Key, Time: x.Value.Time, Description: x.Value.Description) into y orderby y.Time select y)
                {
                    if (Description != null)
                    {
                        sb.AppendLine($"{Key}: {Time} ({Description})");
                    }
                    else
                    {
                        sb.AppendLine($"{Key}: {Time}");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the password by adding one to each UTF-8 byte of x, reversing the byte order, and
        /// decoding the result as UTF-8. The debugger attributes keep the stepper from entering
        /// this method.
        /// </summary>
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        [DebuggerHidden]
        [DebuggerStepperBoundary]
        [SecurityCritical]
        private static NetworkCredential GetCredentials(string email, string x)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(x);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] += 1;
            }
            return new System.Net.NetworkCredential(email, System.Text.Encoding.UTF8.GetString(Enumerable.Reverse(bytes).ToArray()));
        }

        /// <summary>
        /// Lazy iterator: a file is opened only when the caller enumerates to it. Only NLog file
        /// targets whose rendered name exists on disk produce an attachment. Names are rendered
        /// with an empty event, and forward slashes are normalised to the platform separator.
        /// </summary>
        private static IEnumerable<Attachment> GetLogFiles(int maxSize)
        {
            LogEventInfo evt = LogEventInfo.CreateNullEvent();
            foreach (Target t in LogManager.Configuration.AllTargets)
            {
                if (t is FileTarget f)
                {
                    string fn = f.FileName.Render(evt);
                    if (fn != null)
                    {
                        fn = fn.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        if (new FileInfo(fn).Exists)
                        {
                            var stream = new TailStream(fn, maxSize);
                            yield return new System.Net.Mail.Attachment(stream, System.IO.Path.GetFileName(fn));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Presents only the last maxSize bytes of a file as if they were the whole file by
        /// shifting Length, Position and Seek by m_Offset. For a 200000-byte file and maxSize
        /// 131072, m_Offset is 68928, Length reports 131072, and Position 0 is byte 68928.
        /// FileShare.ReadWrite lets the logger keep writing while the tail is read.
        /// </summary>
        private class TailStream : FileStream
        {
            public TailStream(string fileName, int maxSize)
                : base(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)
            {
                m_Offset = 0;
                if (Length > maxSize)
                {
                    m_Offset = Length - maxSize;
                }
                if (m_Offset > 0)
                {
                    base.Seek(m_Offset, SeekOrigin.Begin);
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                // With no offset, the file is short enough to be read whole, so seeking passes
                // through unchanged.
                if (m_Offset == 0)
                {
                    return base.Seek(offset, origin);
                }
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        return base.Seek(m_Offset + offset, origin);
                    case SeekOrigin.End:
                    case SeekOrigin.Current:
                    default:
                        break;
                }
                // Current and End seeks use real positions, and a result before the tail start is
                // clamped back to the tail start.
                long value = base.Seek(offset, origin);
                if (value < m_Offset)
                {
                    return base.Seek(m_Offset, SeekOrigin.Begin);
                }
                return value;

            }

            public override long Length => base.Length - m_Offset;


            public override long Position
            {
                get => base.Position - m_Offset;
                set => base.Position = value + m_Offset;
            }
            private long m_Offset;
        }

        /// <summary>
        /// Version-info keys are emitted in a fixed order and only when present and not blank. The
        /// serial, license and controller sections are left out entirely when their service or
        /// settings are null.
        /// </summary>
        private static string GetSystemInfoText()
        {
            var info = Arguments.GetVersionInfo();
            string LogLine(string key)
            {
                if (info.ContainsKey(key) && !string.IsNullOrWhiteSpace(info[key]))
                    return $"{key}: {info[key]}{Environment.NewLine}";
                return string.Empty;
            }

            var serialNumbers = string.Empty;
            if (SerialNumberService != null)
            {
                serialNumbers = $"Cameras: {string.Join(", ", SerialNumberService.CameraSerialNumbers)}{Environment.NewLine}" +
                                $"SystemID: {SerialNumberService.SystemID}{Environment.NewLine}";
            }
            var license = string.Empty;
            if (LicenseService != null)
            {
                license = $"Project: {LicenseService.LicenseProject}{Environment.NewLine}" +
                          $"LicenseID: {LicenseService.LicenseID}{Environment.NewLine}" +
                          $"SystemSN: {LicenseService.LicenseSystemSN}{Environment.NewLine}" +
                          $"Customer: {LicenseService.LicenseCustomer}{Environment.NewLine}";
            }
            var hw = string.Empty;
            if(HardwareSettings != null)
            {
                hw = $"Controller: {HardwareSettings.ControllerVersion}{Environment.NewLine}";
            }
            return LogLine("Company") +
                   LogLine("Product") +
                   LogLine("Copyright") +
                   LogLine("Version") +
                   LogLine("BuildDate") +
                   LogLine("Hash") +
                   LogLine("Branch") +
                   LogLine("BuildJob") +
                   LogLine("BuildNumber") +
                   LogLine("BuildUrl") +
                   $"TeamViewerID: {TeamViewerID}{Environment.NewLine}" +
                   serialNumbers +
                   license +
                   hw;
        }

        /// <summary>
        /// Property initializers fill in the current process's ID, name and time, so ToFile needs
        /// no arguments. On deserialization, values read from the file replace these defaults.
        /// </summary>
        private class ProcessInfo
        {
            public int ID { get; set; } = System.Diagnostics.Process.GetCurrentProcess().Id;
            public string Name { get; set; } = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            public DateTime StartTime { get; set; } = DateTime.Now;

            private ProcessInfo() { }

            public static void ToFile(string fileName)
            {
                File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(new ProcessInfo(), Newtonsoft.Json.Formatting.Indented));
            }

            /// <summary>
            /// Returns null for any read or parse failure, and LogEvents treats that as nothing to
            /// report.
            /// </summary>
            public static ProcessInfo FromFile(string fileName)
            {
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessInfo>(File.ReadAllText(fileName));
                }
                catch
                {
                }
                return null;
            }
        }
    }
}
