/*
 * Adds a distance in millimetres to the semicolon-separated function text. The constructor reads
 * it from the field after those the base needs, ToText appends it, and equality compares it too.
 */
using System.Globalization;
using TubeContracts.Configuration;

namespace JalbeNix.DigitalIO
{
    public class DistanceConfig : FunctionConfig, IDistanceConfig
    {
        public DistanceConfig(string[] text) : base(text)
        {
            // Too few fields or an unparsable number leave the distance at 0; "StartNewRoll;12.5"
            // has two fields and yields 12.5 from index 1, with a dot as decimal separator.
            if (text.Length >= RequiredParameters)
                double.TryParse(text[base.RequiredParameters],
                                NumberStyles.Float,
                                CultureInfo.InvariantCulture,
                                out m_DistanceMM);
        }

        public override string ToText()
        {
            // ToText is the inverse of the constructor, e.g. distance 12.5 gives
            // "StartNewRoll;12.5".
            return Join(base.ToText(), DistanceMM.ToString(CultureInfo.InvariantCulture));
        }

        public override int RequiredParameters => base.RequiredParameters + 1;

        private double m_DistanceMM;

        public double DistanceMM
        {
            get => m_DistanceMM;
            set => SetProperty(ref m_DistanceMM, value);
        }

        public override bool Equals(object obj)
        {
            return obj is DistanceConfig other &&
                other.DistanceMM == DistanceMM &&
                base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return nameof(DistanceConfig).GetHashCode();
        }
    }
}
