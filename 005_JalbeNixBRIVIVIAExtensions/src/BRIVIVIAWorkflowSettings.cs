using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.IO;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace JalbeNix.BRIVIVIAExtensions
{
    /// <summary>
    /// Contains settings used by the BRIVIVIAWorkflowExtensions DLL.
    /// </summary>
    [StoreIn(StoreIn.Program)]
    public class BRIVIVIAWorkflowSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// These initial values apply when the settings file cannot be read, and to any member
        /// missing from the JSON.
        /// </summary>
        string m_ApiKey = "<API_KEY>";
        bool m_EnableConsoleLogging;
        string m_HostName = "localhost";
        /// <summary>
        /// RestServer receives this as a string, so it is converted in StartServer.
        /// </summary>
        int m_Port = 12345;
        bool m_UseHttps = false;
        bool m_LogCommunication;

        /// <summary>
        /// The <see cref="ApiKey"/> is checked for every request coming from the WebServer.  <see cref="ApiKey"/> must match the Authorization key. 
        /// </summary>
            /// <value>
            /// The api key.
            /// </value>
            public string ApiKey
            {
                get { return m_ApiKey; }
                set
                {
                // Change notification is raised only when the value actually changes. Assigning
                // the same value is silent.
                if (value != m_ApiKey)
                {
                    m_ApiKey = value;
                    this.NotifyPropertyChange();
                }
            }
            }
        /// <summary>
        /// If true, a console window is opened displaying workflow messages.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable console logging]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableConsoleLogging
            {
                get { return m_EnableConsoleLogging; }
                set
                {
                if (value != m_EnableConsoleLogging)
                {
                    m_EnableConsoleLogging = value;
                    this.NotifyPropertyChange();
                }
            }
            }

        /// <summary>
        /// When true, every request and response is written to a file under CommunicationDirectory.
        /// </summary>
        public bool LogCommunication
        {
            get { return m_LogCommunication; }
            set
            {
                if (value != m_LogCommunication)
                {
                    m_LogCommunication = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// This has no setter, so it is always derived from the debug path and cannot be set from
        /// the JSON file.
        /// </summary>
        public string CommunicationDirectory
        {
            get { return Path.Combine(Directories.PathDebug, "WorkflowCommunication"); }
        }

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        public string HostName
            {
                get { return m_HostName; }
                set
                {
                if (value != m_HostName)
                {
                    m_HostName = value;
                    this.NotifyPropertyChange();
                }
            }
            }

        /// <summary>
        /// Gets or sets the port the HTTP server uses.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
            public int Port
            {
                get { return m_Port; }
                set
                {
                if (value != m_Port)
                {
                    m_Port = value;
                    this.NotifyPropertyChange();
                }
            }
            }


        /// <summary>
        /// This identifies which settings category the class belongs to when it is registered.
        /// </summary>
        public IEnumerable<SettingsType> Types =>  new[]{SettingsType.BRIVIVIAWorkflow};

        /// <summary>
        /// Sets the HTTP server runs as secure (SSL).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use HTTPS]; otherwise, <c>false</c>.
        /// </value>
        public bool UseHttps
        {
            get { return m_UseHttps; }
            set
            {
                if (value != m_UseHttps)
                {
                    m_UseHttps = value;
                    this.NotifyPropertyChange();
                }
            }
        }
    }
}
