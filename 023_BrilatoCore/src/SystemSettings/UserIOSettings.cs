/*
 * Keeps the operator's choice of metric or imperial units and the current language as
 * change-notifying system settings. SystemOfMeasurement has no field of its own and is worked out
 * from Metric on every read.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Units and language the operator works with.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class UserIOSettings : NotifyPropertyChanged, ISettings, IUserIOSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.UserIO };

        private bool m_Metric;
        public bool Metric { get { return m_Metric; } set { SetProperty(ref m_Metric, value); } }
        /// <summary>
        /// Derived value: true gives Metric, and false, which is the default of a new object, gives
        /// Imperial.
        /// </summary>
        public SystemOfMeasurement SystemOfMeasurement => Metric ? SystemOfMeasurement.Metric : SystemOfMeasurement.Imperial;
        private Language m_CurrentLanguage;
        public Language CurrentLanguage { get { return m_CurrentLanguage; } set { SetProperty(ref m_CurrentLanguage, value); } }
    }
}
