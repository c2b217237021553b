/*
 * Abstract camera settings that leave sensor geometry, AOI handling, file format and parameter
 * status to derived cameras, and track the settings file last passed to Load. Save without a name
 * writes back to that file, and Reload loads it again with FileSuffix cleared for the call, so
 * Load must run first.
 */
using System.Drawing;
using JalbeNix.Vision.Data;

using JalbeNix.Vision.Settings;

using JalbeNix.Vision.Exceptions;
using System.Xml.Schema;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// This class describes setting properties for a camera - white balance, exposure, etc...
    /// </summary>
    public abstract class CameraSettingsBase : WriteableCameraDeviceSettingsBase, ICameraSettings, IWriteableCameraDeviceSettings
    {
        /// <summary>
        /// Set only by Load; Save() and Reload() both read it, and it stays null until Load runs.
        /// </summary>
        private string m_lastLoadedSettingsFile;

        /// <summary>
        /// size of camera sensor
        /// </summary>
        public abstract Size SensorSize
        {
            get;
        }

        public abstract Point SensorShift { get; }

        /// <summary>
        /// Usually '.xml', '.zip' and maybe others.
        /// </summary>
        public abstract string SettingsFileExtension
        {
            get;
        }

        /// <summary>
        /// Facility to compute attainable values of AOI
        /// </summary>
        public abstract AoiCalculator AoiCalculator
        {
            get;
        }

        public string FileSuffix { get; set; }

        public string DefaultFileName { get; protected set; }

        public string CurrentSettingsFileInUse
        {
            get
            {
                return m_lastLoadedSettingsFile;
            }
        }

        public abstract IAoiSettings AoiSettings
        {
            get;
            set;
        }

        protected IAssignableCameraSettings m_proxySettings = null;
        public IAssignableCameraSettings Proxy
        {
            get { return m_proxySettings; }
        }

        public CameraSettingsBase()
        {

        }

        public CameraSettingsBase(ref ICameraSettingsProxy proxy)
        {
            // The 'as' cast keeps the proxy's settings only if they are an
            // AssignableCameraSettings; otherwise Proxy stays null.
            m_proxySettings = proxy.CameraSettings as AssignableCameraSettings;
        }

        public virtual void Save()
        {
            // Throws when Load was never called or was given an empty name, since there is no
            // target file.
            if (string.IsNullOrEmpty(m_lastLoadedSettingsFile))
            {
                throw new CameraSettingsException("No file defined to save camera settings.");
            }
            this.Save(m_lastLoadedSettingsFile);
        }

        public abstract void Save(string fileName);

        public virtual void Load(string fileName)
        {
            // Only records the name; an override that skips this base call leaves Save() and
            // Reload() using the older file.
            m_lastLoadedSettingsFile = fileName;
        }

        public virtual void Reload()
        {
            string savedFileSuffix = FileSuffix;
            // FileSuffix is null only while this Load call runs and is restored after it returns.
            FileSuffix = null;
            this.Load(m_lastLoadedSettingsFile);
            FileSuffix = savedFileSuffix;
        }


        public abstract void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight);

        public abstract ParameterInfo<double> GetParameterStatus(string parameterName);
    }
}
