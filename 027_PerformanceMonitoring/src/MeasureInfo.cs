/*
 * Describes one measure as it is kept in the settings: its counter type, name, unit, scaling
 * factor, help text, graph colour and parent.
 */
using System;
using System.Drawing;
using System.Windows;

namespace PerformanceMonitoring
{
    public class MeasureInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private string m_help;
        public MeasureType Type { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
        public string Unit { get; set; }
        public double Scaling { get; set; }
        /// <summary>
        /// A help text equal to Name is stored as null, and a null or blank one reads back as Name,
        /// so Help follows Name whenever no separate text is set.
        /// </summary>
        public string Help
        {
            get => !string.IsNullOrWhiteSpace(m_help) ? m_help : Name;
            set => m_help = value == Name ? null : value;
        }
        public Color Color { get; set; } = Color.Red;
        public int VisibleIndex { get; set; } = -1;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Parent, Color and VisibleIndex take no part in equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MeasureInfo;
            return other != null
                && Type == other.Type
                && Name == other.Name
                && Help == other.Help
                && Unit == other.Unit
                && Scaling == other.Scaling;
        }

        /// <summary>
        /// Hashing Name alone agrees with Equals, which requires equal names; Name must not be null
        /// here.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
