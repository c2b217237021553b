/*
 * Describes one roll-ticket source by name, path, kind and a local-press flag. Assigning a new
 * path starts a background task that builds a NetworkNode for it. UNCIPPath blocks on that task to
 * get the node's address-based path. Name, SourceKind and IsLocalPress have private setters marked
 * for XML serialization.
 */
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using System.Threading;
using System.Threading.Tasks;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeSystem.Objects;

namespace JalbeNix.QLink.Services
{
    public class RollTicketSourceInfo : IRollTicketSourceInfo
    {
        /// <summary>
        /// Volatile because the node and task are written from a pool thread and read from callers
        /// on other threads.
        /// </summary>
        private volatile NetworkNode m_NetworkNode;
        private volatile Task<NetworkNode> m_NodeTask;

        [XmlSerializeNonPublic]
        public string Name { get; private set; }
        /// <summary>
        /// Starts a NetworkNode build. MUST WAIT UNTIL m_NetworkNode is != null!
        /// </summary>
        public string UNCPath
        {
            get { return m_Path; }
            set { if (m_Path != value) { m_Path = value;
                    // Only a changed path starts a task, so assigning the current value again does
                    // not rebuild the node.
                    m_NodeTask = Task.Run(() => m_NetworkNode = new NetworkNode(value)); } }
        }
        /// <summary>
        /// Not initialized NetworkNode will block until it is ready returning UNCIPPath.
        /// </summary>
        public string UNCIPPath { get { var task = m_NodeTask; if (task == null) return string.Empty; return task.GetAwaiter().GetResult().UNCIPPath; } }

        /// <summary>
        /// Starting at empty means assigning an empty path is a no-op and starts no task.
        /// </summary>
        string m_Path = string.Empty;

        [XmlSerializeNonPublic]
        public SourceKind SourceKind { get; private set; }
        public bool IsPress { get { return SourceKind == SourceKind.Press; } }
        [XmlSerializeNonPublic]
        public bool IsLocalPress { get; private set; }

        public RollTicketSourceInfo() { }
        public RollTicketSourceInfo(string name, string path, SourceKind kind, bool localPress)
        {
            // The path is set first, so the node build begins during construction.
            UNCPath = path;
            Name = name;
            SourceKind = kind;
            IsLocalPress = localPress;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
