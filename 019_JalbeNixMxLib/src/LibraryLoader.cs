using System;
using System.Diagnostics;
using System.IO;
using Matrox.MatroxImagingLibrary;
using Brilato.Licensing;
using JalbeNix.LibraryLoader;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace JalbeNix.MxLib
{
    /// <summary>
    /// MIL library loader (handles system open/close)
    /// </summary>
    /// <seealso cref="JalbeNix.LibraryLoader.ILibraryLoader" />
    public class LibraryLoader : ILibraryLoader
    {
        #region --- Constants ---

        /// <summary>
        /// The library name
        /// </summary>
        private const string LibraryName = "mil.dll";

        #endregion

        #region --- Fields ---

        /// <summary>
        /// The MIL application
        /// </summary>
        private MIL_ID m_MilApplication = MIL.M_NULL;

        /// <summary>
        /// The MIL system
        /// </summary>
        private MIL_ID m_MilSystem = MIL.M_NULL;

        /// <summary>
        /// The instance
        /// </summary>
        private static LibraryLoader instance;

        #endregion

        #region --- Properties ---

        /// <summary>
        /// Gets the library loader.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static LibraryLoader Instance => instance ?? (instance = new LibraryLoader());

        /// <summary>
        /// Gets the used libraries.
        /// </summary>
        public SupportedLibraries[] UsedLibraries => new[] { SupportedLibraries.MIL };

        /// <summary>
        /// Gets the installed dll version.
        /// </summary>
        /// <value>
        /// The installed dll version.
        /// </value>
        public FileVersionInfo InstalledDriverVersion
        {
            get
            {
                // This returns null rather than throwing when the library is not installed.
                if (IsInstalled == false)
                {
                    return null;
                }

                return FileVersionInfo.GetVersionInfo(Path.Combine(LibraryPath, LibraryName));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is installed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is installed; otherwise, <c>false</c>.
        /// </value>
        public bool IsInstalled
        {
            get
            {
                // The environment variable is read on every access, so a change to MIL_Path during
                // the process affects later checks.
                var driverPath = LibraryPath;
                if (string.IsNullOrEmpty(LibraryPath))
                {
                    return false;
                }

                // The library counts as installed only if mil.dll sits directly in the MIL_Path
                // directory. Subfolders are not searched.
                var driverPathDll = Path.Combine(driverPath, LibraryName);
                return File.Exists(driverPathDll);
            }
        }

        /// <summary>
        /// Gets the library path.
        /// </summary>
        /// <value>
        /// The path for the dlls to be loaded
        /// </value>
        private string LibraryPath => System.Environment.GetEnvironmentVariable("MIL_Path");

        /// <summary>
        /// Gets the MIL system.
        /// </summary>
        /// <value>
        /// The MIL system.
        /// </value>
        internal MIL_ID MilSystem => m_MilSystem;

        #endregion

        #region --- 'Structors ---

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryLoader" /> class.
        /// </summary>
        public LibraryLoader()
        {
        }

        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public void Load()
        {
            // Installation is checked before the licence, and the licence service is only queried
            // when the library is installed. If either check fails, the library is not started and
            // MilSystem stays M_NULL.
            if (CanLoad == false)
            {
                return;
            }

            // This fills both the application and the system identifiers by reference. Unload
            // passes the same pair back, so these fields must not be overwritten while the library
            // is loaded.
            MIL.MappAllocDefault(
            MIL.M_DEFAULT,
                ref m_MilApplication,
               ref m_MilSystem,
                (IntPtr)MIL.M_NULL,
                 (IntPtr)MIL.M_NULL,
                 (IntPtr)MIL.M_NULL);
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload()
        {
            // CanLoad is evaluated again rather than remembered from Load. If MIL_Path or the
            // licence changes between Load and Unload, the free call is skipped.
            if (CanLoad == false)
            {
                return;
            }

            // The application and system allocated in Load are released together, using the
            // identifiers stored there.
            MIL.MappFreeDefault(m_MilApplication, m_MilSystem, MIL.M_NULL, MIL.M_NULL, MIL.M_NULL);
        }

        #endregion

        #region --- Private Properties ---

        /// <summary>
        /// Gets the license service.
        /// </summary>
        /// <value>
        /// The license service.
        /// </value>
        private ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;

        /// <summary>
        /// Gets a value indicating whether this instance is licensed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is licensed; otherwise, <c>false</c>.
        /// </value>
        private bool IsLicensed => LicenseService.IsLicenseFeatureEnabled(Licenses.MilLite)
               || LicenseService.IsLicenseFeatureEnabled(Licenses.MilFull);

        /// <summary>
        /// Gets a value indicating whether this instance can load.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can load; otherwise, <c>false</c>.
        /// </value>
        private bool CanLoad => IsInstalled
                && IsLicensed;

        #endregion
    }
}
