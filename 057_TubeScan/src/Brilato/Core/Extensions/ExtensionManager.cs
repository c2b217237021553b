using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace Brilato.Core.Extensions
{
    /// <summary>
    /// Starts the extensions switched on in the extension settings and stops them again at exit.
    /// An extension is an assembly (name.dll) in the extension folder (/ExtensionDir, else the
    /// program folder) whose public classes start and stop through public static parameterless
    /// Initialize() and Uninitialize() methods. An extension that fails to load or start is logged
    /// and left out.
    /// </summary>
    public class ExtensionManager
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly List<Type> m_Started = new List<Type>();

        public ExtensionManager()
        {
            var settings = ServiceExtensions.Settings[SettingsType.Extension] as ExtensionSettings;
            var dirArgument = Arguments.Instance[TubeScanArguments.ExtensionDir];
            var directory = dirArgument.IsSet ? dirArgument.Values[0] : AppDomain.CurrentDomain.BaseDirectory;

            foreach (var name in settings?.EnabledExtensions ?? new List<string>())
            {
                try
                {
                    var assembly = Assembly.LoadFrom(Path.Combine(directory, name + ".dll"));
                    foreach (var type in assembly.GetExportedTypes().Where(t => Entry(t, "Initialize") != null && Entry(t, "Uninitialize") != null))
                    {
                        log.Info("Starting extension {0} ({1}).", name, type.FullName);
                        Entry(type, "Initialize").Invoke(null, null);
                        m_Started.Add(type);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Extension {0} could not be started from {1}.", name, directory);
                }
            }
        }

        /// <summary>
        /// Stops the started extensions, the last started first.
        /// </summary>
        public void Uninitialize()
        {
            for (int i = m_Started.Count - 1; i >= 0; i--)
            {
                try
                {
                    Entry(m_Started[i], "Uninitialize").Invoke(null, null);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Extension {0} could not be stopped.", m_Started[i].FullName);
                }
            }
            m_Started.Clear();
        }

        private static MethodInfo Entry(Type type, string name)
        {
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
        }
    }
}
