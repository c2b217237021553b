/*
 * Red, green and blue tolerance values with change notification and value equality. Gray is a
 * shortcut that reads Red and writes all three channels, and because XmlIgnore excludes it, only
 * the three channels are serialized. Equality compares the three doubles exactly, with no
 * tolerance.
 */
using System.Xml.Serialization;
using TubeContracts.Pattern;

namespace TubeContracts.DataClasses
{
    public class InspectionTolerance : NotifyPropertyChanged
    {
        double m_red;

        public double Red
        {
            get { return m_red; }
            set
            {
                if (m_red != value)
                {
                    m_red = value;
                    NotifyPropertyChange(nameof(Red));
                    // Gray is read from Red, so a change to Red must also announce Gray; Green and
                    // Blue do not, because Gray never reads them.
                    NotifyPropertyChange(nameof(Gray));
                }
            }
        }

        double m_green;

        public double Green
        {
            get { return m_green; }
            set
            {
                if (m_green != value)
                {
                    m_green = value;
                    NotifyPropertyChange(nameof(Green));
                }
            }
        }

        double m_blue;

        public double Blue
        {
            get { return m_blue; }
            set
            {
                if (m_blue != value)
                {
                    m_blue = value;
                    NotifyPropertyChange(nameof(Blue));
                }
            }
        }

        [XmlIgnore]
        public double Gray
        {
            get { return Red; }
            // Each channel setter notifies only when its own value changes: setting Gray to 2 when
            // Red is 2 and Green and Blue are 1 notifies Green and Blue but neither Red nor Gray.
            set
            {
                Red = value;
                Green = value; 
                Blue = value;
            }
        }

        /// <summary>
        /// Copies through the setters, so listeners hear only the channels that change; a null src
        /// throws NullReferenceException.
        /// </summary>
        public void Assign(InspectionTolerance src)
        {
            Red = src.Red;
            Green = src.Green;
            Blue = src.Blue;
        }

        /// <summary>
        /// The null checks use ReferenceEquals because using == here would call this operator again
        /// and recurse without end.
        /// </summary>
        public static bool operator == (InspectionTolerance a, InspectionTolerance b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue;
        }

        public static bool operator !=(InspectionTolerance a, InspectionTolerance b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            InspectionTolerance val = obj as InspectionTolerance;
            // val != null goes through the overloaded != operator, which reaches the
            // ReferenceEquals checks and returns false for a null val.
            return val != null && this == val;
        }

        public override int GetHashCode()
        {
            // XORs the channel hashes so that equal tolerances hash alike; the channels are
            // mutable, so an instance used as a dictionary key must not change while it is stored.
            return Red.GetHashCode() ^ Green.GetHashCode() ^ Blue.GetHashCode();
        }
    }
}
