/*
 * Holds six show/hide flags for counter columns. Each setter raises a change notification only
 * when the value actually changes. Repeats, labels, net length and defect rate start shown, while
 * total length and defects start hidden. AssignFrom copies a whole set from another
 * IPressNetCounterSettings through those same setters.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Configuration.QLink;
using TubeContracts.Pattern;
using System.Xml.Serialization;
using TubeContracts.MVVM;

namespace JalbeNix.QLink.Settings
{
	[System.Serializable]
    public class PressColumns : NotifyPropertyChanged, IPressNetCounterSettings
    {
        bool m_ShowRepeats = true;
        public bool ShowRepeats 
        { 
            get { return m_ShowRepeats; }
            set
            {
                // The comparison comes first, so writing the value a flag already has raises no
                // PropertyChanged and does not wake bindings or listeners.
                if (value != m_ShowRepeats)
                {
                    m_ShowRepeats = value;
                    NotifyPropertyChange();
                }
            }
        }

        bool m_ShowLabels = true;
        public bool ShowLabels 
        {
            get { return m_ShowLabels; }
            set
            {
                if (value != m_ShowLabels)
                {
                    m_ShowLabels = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// No initializer, so this flag starts false, like ShowDefects, while the other four start
        /// true.
        /// </summary>
        bool m_ShowLengthTotal;
        public bool ShowLengthTotal
        {
            get { return m_ShowLengthTotal; }
            set
            {
                if (value != m_ShowLengthTotal)
                {
                    m_ShowLengthTotal = value;
                    NotifyPropertyChange();
                }
            }
        }

        bool m_ShowLengthNet = true;
        public bool ShowLengthNet 
        {
            get { return m_ShowLengthNet; }
            set
            {
                if (value != m_ShowLengthNet)
                {
                    m_ShowLengthNet = value;
                    NotifyPropertyChange();
                }
            }
        }

        bool m_ShowDefects;
        public bool ShowDefects
        {
            get { return m_ShowDefects; }
            set
            {
                if (value != m_ShowDefects)
                {
                    m_ShowDefects = value;
                    NotifyPropertyChange();
                }
            }
        }

        bool m_ShowDefectRate = true;
        public bool ShowDefectRate
        {
            get { return m_ShowDefectRate; }
            set
            {
                if (value != m_ShowDefectRate)
                {
                    m_ShowDefectRate = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Assigns through the public setters, not the fields, so listeners hear only about flags
        /// that differ. If other differs only in ShowDefects, exactly one notification is raised.
        /// other must not be null; its six values are read in the order listed.
        /// </summary>
        public void AssignFrom(IPressNetCounterSettings other)
        {
            ShowDefectRate = other.ShowDefectRate;
            ShowDefects = other.ShowDefects;
            ShowLabels = other.ShowLabels;
            ShowLengthNet = other.ShowLengthNet;
            ShowLengthTotal = other.ShowLengthTotal;
            ShowRepeats = other.ShowRepeats;
        }
    }
}
