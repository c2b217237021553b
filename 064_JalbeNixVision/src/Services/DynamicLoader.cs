/*
 * Finds camera driver loaders by loading every assembly in a directory that matches a file
 * pattern, by default *.Camera.dll beside the entry assembly. In each assembly it takes the
 * non-generic classes assignable to IDriverDeviceLoader, reads their public static Instance
 * property, and keeps the values that report IsInstalled. It hooks AppDomain.AssemblyResolve so
 * that these assemblies' dependencies are found in the same directory. A missing directory leaves
 * the list empty, and an assembly that fails to load or inspect is logged and skipped without
 * stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using JalbeNix.Vision.DriverContracts;

namespace JalbeNix.Vision.Services
{
    internal class DynamicLoader
    {
        private const string CAMERA_LOADER_NAME = "Instance";
        public IEnumerable<IDriverDeviceLoader> DeviceLoaders => singletonGetters.AsEnumerable();
        private readonly List<IDriverDeviceLoader> singletonGetters = new List<IDriverDeviceLoader>();
        /// <summary>
        /// This is set only when the directory exists; OnAssemblyResolve probes it for
        /// dependencies.
        /// </summary>
        private readonly string m_directory;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public DynamicLoader() : this(StandardCameraDir)
        {
        }

        public DynamicLoader(string directory, string pattern = "*.Camera.dll")
        {
            // Returning here also skips the resolve hook, so nothing is registered for a missing
            // directory.
            if (!Directory.Exists(directory))
            {
                log.Info("Camera directory doesn't exist: {0}", directory);
                return;
            }

            m_directory = directory;
            // The handler answers failed resolves for the whole AppDomain, not only those from
            // driver assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            foreach (var file in Directory.EnumerateFiles(directory, pattern))
            {
                try
                {
                    log.Info("Loading assembly {0}", file);
                    // A type that cannot be loaded makes GetTypes throw, and the catch below turns
                    // that into a skipped file.
                    var types = Assembly.LoadFile(file).GetTypes();

                    //all the static instances, really
                    var loaderType = typeof(IDriverDeviceLoader);
                    var loaders = types.Where(t => t.IsClass && !t.IsGenericType && loaderType.IsAssignableFrom(t));

                    foreach (var loader in loaders)
                    {
                        //find all the "Instance" properties
                        var instHolder = loader.GetProperties(BindingFlags.Public | BindingFlags.Static)
                            .Where(p => p.Name.Equals(CAMERA_LOADER_NAME));

                        //get value of each "Instance" property
                        foreach (var inst in instHolder)
                        {
                            if (inst.Name == CAMERA_LOADER_NAME)
                            {
                                // The property is static, so no target object is passed; a value
                                // that is not a loader becomes null and is dropped.
                                var singleton = inst.GetValue(null) as IDriverDeviceLoader;

                                if (singleton != null && singleton.IsInstalled)
                                {
                                    singletonGetters.Add(singleton);

                                    log.Info("Succesfully loaded camera driver {0} for {1} FileVersion {2}, ProductVersion {3}, Company {4}, Product {5}", file,
                                        singleton.InstalledDriverVersion.FileName, singleton.InstalledDriverVersion.FileVersion, singleton.InstalledDriverVersion.ProductVersion,
                                        singleton.InstalledDriverVersion.CompanyName, singleton.InstalledDriverVersion.ProductName);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Error loading camera driver {0}", file);
                }
            }
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Only the simple name before the first comma is kept; for example, "Vendor.Sdk,
                // Culture=neutral" probes "Vendor.Sdk.dll". Returning null lets the runtime's
                // normal resolve failure stand.
                var dllName = args.Name.Split(',')[0] + ".dll";
                var fullPath = Path.Combine(m_directory, dllName);
                if (!File.Exists(fullPath))
                {
                    return null;
                }

                return Assembly.LoadFile(fullPath);
            }
            catch
            {
                return null;
            }
        }

        private static string StandardCameraDir
        {
            get
            {
                // CodeBase is a file URI with escaped characters, so %20 and similar sequences are
                // unescaped before the file name is stripped to leave the folder.
                var uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
