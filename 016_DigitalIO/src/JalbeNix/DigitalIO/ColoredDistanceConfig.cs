/*
 * Extends the distance-based function config with a WPF colour picked from the flag function given
 * to the constructor. The base parses the text fields, and this class adds the colour to change
 * notification and equality.
 */
using System.Windows.Media;
using TubeContracts.Configuration;

namespace JalbeNix.DigitalIO
{
    public class ColoredDistanceConfig : DistanceConfig, IColoredDistanceConfig
    {
        Color m_Color = Colors.Red;
        public ColoredDistanceConfig(Functions flagtype, string[] text) : base(text)
        {
            // Green and yellow flags get their own colour; every other function, the red flag
            // included, ends up red.
            switch (flagtype)
            {
                case Functions.InsertGreenFlag:
                    Color = Colors.Green;
                    break;
                case Functions.InsertYellowFlag:
                    Color = Colors.Yellow;
                    break;
                default:
                    Color = Colors.Red;
                    break;
            }
        }

        public Color Color
        {
            get => m_Color;
            set
            {
                if (value != m_Color)
                {
                    m_Color = value;
                    NotifyPropertyChange();
                }
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ColoredDistanceConfig other &&
                other.Color == Color &&
                base.Equals(obj);
        }

        /// <summary>
        /// Every instance returns the same value, so the hash stays stable while Color or the
        /// distance changes, and instances that are equal always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return nameof(ColoredDistanceConfig).GetHashCode();
        }
    }
}
