/*
 * Persisted camera settings keeping gain boosts and master gains as two string-encoded lists,
 * raising a property change only when a string actually changes. Get methods decode the strings
 * through ConvertibleStringArrayHelper. The indexed Set methods decode, pad the list with defaults
 * up to the index, replace one entry and re-encode through the matching bulk setter, which assigns
 * the property and so notifies listeners.
 */
using System.Collections.Generic;
using System.Linq;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace TubeHardware
{
    [StoreIn(StoreIn.System)]
    public class IDSCameraSettings : NotifyPropertyChanged, ISettings
    {
        private string m_GainBoosts = string.Empty;
        private string m_MasterGains = string.Empty;

        public string GainBoosts
        {
            get { return m_GainBoosts; }
            set
            {
                // Comparing first means assigning the same string again raises no notification.
                if (value != m_GainBoosts)
                {
                    m_GainBoosts = value;
                    NotifyPropertyChange("GainBoosts");
                }
            }
        }

        public string MasterGains
        {
            get { return m_MasterGains; }
            set
            {
                if (value != m_MasterGains)
                {
                    m_MasterGains = value;
                    NotifyPropertyChange("MasterGains");
                }
            }
        }

        /// <summary>
        /// This object is registered under the IDSCamera settings type alone.
        /// </summary>
        public IEnumerable<SettingsType> Types { get { return new[] {SettingsType.IDSCamera}; } }

        public bool[] GetGainBoosts()
        {
            return ConvertibleStringArrayHelper.FromStringList<bool>(GainBoosts, 16).ToArray();
        }

        public int[] GetMasterGains()
        {
            return ConvertibleStringArrayHelper.FromStringList<int>(MasterGains, 16).ToArray();
        }

        public void SetGainBoost(int index, bool value)
        {
            var list = new List<bool>(ConvertibleStringArrayHelper.FromStringList<bool>(GainBoosts, 0));
            // Pads with false until the index exists, e.g. an empty list and index 2 become
            // [false, false, value]; a negative index throws from the list indexer.
            while (list.Count < index + 1)
            {
                list.Add(false);
            }

            list[index] = value;
            SetGainBoosts(list);
        }

        public void SetGainBoosts(IEnumerable<bool> boosts)
        {
            GainBoosts = ConvertibleStringArrayHelper.ToStringList(boosts);
        }

        public void SetMasterGain(int index, int value)
        {
            // Pads with 0 the same way, so index 3 on two stored gains gives [g0, g1, 0, value].
            var list = new List<int>(ConvertibleStringArrayHelper.FromStringList<int>(MasterGains, 0));
            while (list.Count < index + 1)
            {
                list.Add(0);
            }

            list[index] = value;
            SetMasterGains(list);
        }


        public void SetMasterGains(IEnumerable<int> gains)
        {
            MasterGains = ConvertibleStringArrayHelper.ToStringList(gains);
        }
    }
}
