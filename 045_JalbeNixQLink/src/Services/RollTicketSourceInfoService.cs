/*
 * Keeps the list of configured roll-ticket sources and raises Added, Edited and Removed. A new
 * source is rejected when its name or path matches an existing source's name, path or resolved IP
 * path, ignoring case. At most one local press is admitted, tracked by HasLocalPress. Adding is
 * bound to the dispatcher of the creating thread. Edit only validates and notifies, leaving the
 * list change to its handlers. The constructor maps the interface to RollTicketSourceInfo for XML
 * deserialization and registers the service.
 */
using NLog;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;


namespace JalbeNix.QLink.Services
{
    public class RollTicketSourceInfoService : IQLinkRollTicketSourceService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Events

        public event Action<IRollTicketSourceInfo> Added = (d) => { }/* DEFAULT TO AVOID NULL EXCEPTIONS */;
        public event Action<IRollTicketSourceInfo, IRollTicketSourceInfo> Edited = (d, e) => { }/* DEFAULT TO AVOID NULL EXCEPTIONS */;
        public event Action<IRollTicketSourceInfo> Removed = (d) => { }/* DEFAULT TO AVOID NULL EXCEPTIONS */;

        #endregion

        public ServiceType ServiceType { get { return ServiceType.QLinkRollTicketSource; } }

        private List<IRollTicketSourceInfo> m_Infos = new List<IRollTicketSourceInfo>();

        /// <summary>
        /// Captured at construction; Add compares against it to enforce the owning thread.
        /// </summary>
        private readonly Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;

        public RollTicketSourceInfoService()
        {
            // Lets serialized IRollTicketSourceInfo entries come back as RollTicketSourceInfo
            // objects.
            CustomXmlDeserializer.AddTypeMapping<RollTicketSourceInfo>(typeof(IRollTicketSourceInfo));

            this.Register();
        }

        public bool HasLocalPress { get; private set; }

        public IRollTicketSourceInfo[] GetAllSourceInfos() { return m_Infos.ToArray(); }

        public bool Add(IRollTicketSourceInfo info)
        {
            // The list is only changed on the thread that owns the dispatcher the service was
            // created on; a call from any other thread is refused and returns false.
            if (!m_Dispatcher.CheckAccess()) { logger.Warn("RollTicketSourceInfoService: Prevented adding a source from another thread."); return false; }

            try
            {
                if (CanAdd(info))
                {
                    m_Infos.Add(info);

                    Added?.Invoke(info);

                    // The flag is raised after the Added handlers have run, so during those
                    // handlers HasLocalPress is still false.
                    if (info.IsLocalPress && info.SourceKind == SourceKind.Press) { HasLocalPress = true; }
                    return true;
                }

                return false;
            }
            catch
            {
                // Any exception from the checks or from Added handlers turns into a false result.
                return false;
            }
        }

        public bool CanAdd(IRollTicketSourceInfo info)
        {
            return CanAdd(info.UNCPath, info.Name, info.SourceKind, info.IsLocalPress);
        }

        public bool CanAdd(string path, string name, SourceKind sourceKind, bool isLocalPress)
        {
            if (sourceKind == SourceKind.Press && isLocalPress && HasLocalPress)
            { return false; }

            // Reading UNCIPPath can block until each existing source's network node is built. For
            // example, with "Archive" listed, adding "archive" on another path is refused.
            return !m_Infos.Any(p => p.UNCPath.Equals(path, StringComparison.InvariantCultureIgnoreCase)
                || p.UNCIPPath.Equals(path, StringComparison.InvariantCultureIgnoreCase)
                || p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool Edit(IRollTicketSourceInfo oldInfo, IRollTicketSourceInfo newInfo)
        {
            // The list is not changed here; handlers of Edited apply the change. newInfo is
            // checked against all sources except oldInfo, so keeping the same name or path
            // is allowed.
            if (CanReplace(oldInfo, newInfo))
            {
                Edited?.Invoke(oldInfo, newInfo);
                return true;
            }

            return false;
        }

        private bool CanReplace(IRollTicketSourceInfo oldInfo, IRollTicketSourceInfo newInfo)
        {
            // Replacing the current local press with another local press is allowed; only a second
            // one is refused.
            bool oldIsLocalPress = oldInfo != null && oldInfo.IsLocalPress && oldInfo.SourceKind == SourceKind.Press;
            if (newInfo.SourceKind == SourceKind.Press && newInfo.IsLocalPress && HasLocalPress && !oldIsLocalPress)
            { return false; }

            // oldInfo is skipped via object.Equals, so it can keep its own name and path.
            return !m_Infos.Any(p => !Equals(p, oldInfo)
                && (p.UNCPath.Equals(newInfo.UNCPath, StringComparison.InvariantCultureIgnoreCase)
                || p.UNCIPPath.Equals(newInfo.UNCPath, StringComparison.InvariantCultureIgnoreCase)
                || p.Name.Equals(newInfo.Name, StringComparison.InvariantCultureIgnoreCase)));
        }

        public void Remove(IRollTicketSourceInfo info)
        {
            if (!m_Infos.Contains(info)) return;

            m_Infos.Remove(info);
            // Any source flagged local clears HasLocalPress on removal, whatever its kind.
            if (info.IsLocalPress) HasLocalPress = false;

            Removed?.Invoke(info);
        }

        /// <summary>
        /// Needs a non-blank name and path, an absolute URI with more than one segment and an
        /// existing directory. The URI's local path is then checked with CanAdd.
        /// </summary>
        public bool Validate(string path, string name, SourceKind sourceKind, bool isLocalPress)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(path)) return false;

            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.Segments.Length > 1)
            {
                if (!new DirectoryInfo(path).Exists) return false;

                path = uri.LocalPath;
                return CanAdd(path, name, sourceKind, isLocalPress);
            }

            return false;
        }
    }
}
