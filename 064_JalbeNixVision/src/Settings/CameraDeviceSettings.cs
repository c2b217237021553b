/*
 * Holds, in the system store, one proxy per camera that pairs a serial number with assignable
 * camera settings. AssignAs rebuilds the list from fresh ProxySettings copies of the source's
 * entries, so the two objects share no proxies. ProxySettings.Assign assigns the nested camera
 * settings into its own existing instance.
 */
using System.Collections.Generic;
using JalbeNix.Vision.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Extensions;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace JalbeNix.Vision.Settings
{
    [StoreIn(StoreIn.System)]
    public class CameraDeviceSettings : NotifyPropertyChanged, ISettings, IAssignableSetting
    {
        #region Settings (Serialized)

        public List<ICameraSettingsProxy> CameraSettings { get; set; } = new List<ICameraSettingsProxy>();
        #endregion

        public IEnumerable<SettingsType> Types => new[] { SettingsType.CameraDevice };

        /// <summary>
        /// Only the system store is copied; a null source or any other store leaves this
        /// object unchanged.
        /// </summary>
        public void AssignAs(object other, StoreIn storeIn)
        {
            if (other == null)
            {
                return;
            }

            if (storeIn == StoreIn.System)
            {
                // other must be a CameraDeviceSettings; anything else becomes null here, and the
                // loop then throws NullReferenceException.
                var otherSettings = other as CameraDeviceSettings;
                var cams = new List<ICameraSettingsProxy>();
                foreach (var camSet in otherSettings.CameraSettings)
                {
                    var proxySettings = new ProxySettings();
                    // Each source entry must be a ProxySettings, because Assign casts it with as
                    // and then reads its CameraSettings.
                    proxySettings.Assign(camSet);
                    cams.Add(proxySettings);
                }

                // The list is replaced rather than edited, so code holding the old list keeps the
                // old entries.
                CameraSettings = cams;
            }
        }
    }

    public class ProxySettings : ICameraSettingsProxy
    {

        #region ICameraSettingsProxy
        public string SerialNumber { get; set; }
        #endregion

        #region IAssignable
        public void Assign(object other)
        {
            var otherProxy = other as ProxySettings;
            AuxiliaryFunctions.Reflection.AssignFromOther(otherProxy, this, nameof(CameraSettings));

            CameraSettings.Assign(otherProxy.CameraSettings);
        }

        #endregion
        public IAssignableCameraSettings CameraSettings { get; set; } = new AssignableCameraSettings(); 
    }
}
