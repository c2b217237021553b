/*
 * Resolves assemblies the runtime fails to bind. A handler on the current AppDomain's
 * AssemblyResolve event first returns an already-loaded assembly whose full name matches the
 * request exactly. Otherwise it lists the files of ResolutionPath and loads the first one whose
 * name without extension equals the requested short name. Each constructed instance adds its own
 * handler, and no code here removes it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.IO;
using System.Text.RegularExpressions;

namespace AuxiliaryFunctions
{
    public class AssemblyResolver
    {
        /// <summary>
        /// Directory that gets searched. It defaults to the application base directory and may be
        /// reassigned at any time, since each resolve reads it afresh. Only its top level is
        /// listed.
        /// </summary>
        public string ResolutionPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Holds "Version=" followed by this assembly's four-part version, the text spliced into
        /// rewritten requests.
        /// </summary>
        private string CurrentVersion = $"Version={Assembly.GetExecutingAssembly().GetName().Version.ToString()}";
        
        public AssemblyResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        /// <summary>
        /// These attributes keep the debugger from stepping into or stopping in the resolution
        /// methods.
        /// </summary>
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        [DebuggerHidden]
        [DebuggerStepperBoundary]
        [SecurityCritical]
        public Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Search currently loaded assemblies for an assembly that equals the one being requested exactly
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
                if (assemblies[i].FullName == args.Name)
                    return assemblies[i];

            string searchingShortName = new AssemblyName(args.Name).Name;
            return FindAssembliesInDirectory(args.Name, searchingShortName, ResolutionPath);
        }

        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        [DebuggerHidden]
        [DebuggerStepperBoundary]
        [SecurityCritical]
        private Assembly FindAssembliesInDirectory(string assemblyName, string assembyShortName, string directory)
        {
            string requestedName = assemblyName;
            // For requests carrying this key token, a Version= part written with single-digit
            // components is replaced by this assembly's own version. The file match below still
            // goes by short name only.
            if (requestedName.Contains("PublicKeyToken=a91cfa08ecd1bb43"))
                assemblyName = Regex.Replace(requestedName, @"Version=\d.\d.\d.\d", CurrentVersion);
            foreach (var filePath in Directory.GetFiles(directory))
            {
                if (TryLoadAssemblyFromFile(filePath, assemblyName, assembyShortName, out var assm))
                    return assm;
            }

            return null;
        }

        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        [DebuggerHidden]
        [DebuggerStepperBoundary]
        [SecurityCritical]
        private bool TryLoadAssemblyFromFile(string fileName, string assemblyName, string assembyShortName, out Assembly assm)
        {
            // Any failure, from path handling or from loading, is swallowed, so the scan moves on
            // to the next file.
            try
            {
                // Assembly.LoadFile needs an absolute path, so the listed path is made absolute
                // first.
                fileName = new FileInfo(fileName).FullName;

                // compare loaded fileName with requested assembly name WITHOUT extension
                if (string.Equals(Path.GetFileNameWithoutExtension(fileName), assembyShortName, StringComparison.InvariantCultureIgnoreCase))
                {
                    assm = Assembly.LoadFile(fileName);
                    return true;
                }
            }
            catch { }
            assm = default;
            return false;
        }
    }
}
