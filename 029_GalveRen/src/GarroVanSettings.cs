/*
 * Holds the Modbus TCP address, port and slave ID as a change-notifying settings object, and each
 * setter raises a notification only when the value actually differs.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace GalveRen
{
    [StoreIn(StoreIn.Program)]
    public class GarroVanSettings : NotifyPropertyChanged, ISettings
    {
        private string m_IPAddress = "10.0.0.77";
        private int m_Port = 502;
        private byte m_SlaveID = 1;

        public string IPAddress { get { return m_IPAddress; } set { if (value != m_IPAddress) { m_IPAddress = value; NotifyPropertyChange(); } } }
        public int Port { get { return m_Port; } set { if (value != m_Port) { m_Port = value; NotifyPropertyChange(); } } }
        public byte SlaveID { get { return m_SlaveID; } set { if (value != m_SlaveID) { m_SlaveID = value; NotifyPropertyChange(); } } }

        /// <summary>
        /// Assigns these settings to the GarroVan settings type.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.GarroVan };
    }
}
