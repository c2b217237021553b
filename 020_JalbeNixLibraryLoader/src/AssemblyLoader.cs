/*
 * Loads plugin assemblies whose file names match a pattern in a directory, by default the entry
 * assembly's folder. In each assembly it finds non-generic classes that implement ILibraryLoader
 * and reads each one's public static Instance property. It calls Load on that object and then
 * keeps it in the list exposed by Loaders. A file that fails is logged and skipped, but loaders
 * added from it before the failure stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace JalbeNix.LibraryLoader
{
    public class AssemblyLoader
    {
        const string SingletonPropertyName = "Instance";
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Uses the directory holding the entry assembly, so plugins sit next to the executable.
        /// </summary>
        public AssemblyLoader() : this(CurrentDirectory) { }
        List<ILibraryLoader> m_Loaders = new List<ILibraryLoader>();
        /// <summary>
        /// If the directory is missing, the constructor returns early and Loaders stays an empty
        /// list, not null.
        /// </summary>
        public AssemblyLoader(string directory, string pattern = "*Lib.dll")
        {
            if (!Directory.Exists(directory))
            {
                log.Info($"Library directory '{directory}' doesn't exist!");
                return;
            }
            foreach (var fileName in Directory.EnumerateFiles(directory, pattern))
            {
                try
                {
                    log.Info($"Loading assembly {fileName}");
                    // An exception from LoadFile or GetTypes lands in the catch below and skips
                    // the whole file.
                    foreach (var type in Assembly
                        .LoadFile(fileName)
                        .GetTypes()
                        .Where(candidate => candidate.IsClass && (!candidate.IsGenericType) && typeof(ILibraryLoader).IsAssignableFrom(candidate)))
                    {
                        foreach (var propertyType in type
                            .GetProperties(BindingFlags.Static | BindingFlags.Public)
                            .Where(property => property.Name.Equals(SingletonPropertyName)))
                        {
                            if (propertyType.Name == SingletonPropertyName)
                            {
                                ILibraryLoader loader = propertyType.GetValue(null) as ILibraryLoader;
                                // Load runs before Add, so a loader whose Load throws is not kept.
                                loader.Load();
                                m_Loaders.Add(loader);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn(e, $"Error loading camera driver {fileName}");
                }
            }
        }

        public List<ILibraryLoader> Loaders => m_Loaders;
        static string CurrentDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is escaped; unescaping turns "%20" back into
                // a space before the folder is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
