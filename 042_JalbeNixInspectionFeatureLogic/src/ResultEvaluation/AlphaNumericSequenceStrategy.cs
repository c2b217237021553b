using System.Numerics;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Codes are numbers written with the characters of Alphabet as digits (first character = 0,
    /// most significant digit first). The code moves on by Step each repeat and keeps its length:
    /// with "ABC", "AC" + 1 is "BA" and "CC" + 1 wraps to "AA".
    /// </summary>
    public abstract class AlphaNumericSequenceStrategy : SequenceStrategyBase
    {
        public int Step { get; set; } = 1;

        public string Alphabet { get; set; } = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        protected override object Parse(string data)
        {
            if (string.IsNullOrEmpty(data) || Alphabet == null || Alphabet.Length < 2)
                return null;
            foreach (var c in data)
            {
                if (Alphabet.IndexOf(c) < 0)
                    return null;
            }
            return data;
        }

        protected override object Next(object lastCode)
        {
            var last = (string)lastCode;
            var radix = Alphabet.Length;
            var value = BigInteger.Zero;
            foreach (var c in last)
            {
                value = value * radix + Alphabet.IndexOf(c);
            }

            var range = BigInteger.Pow(radix, last.Length);
            value = ((value + Delta) % range + range) % range;

            var digits = new char[last.Length];
            for (var i = digits.Length - 1; i >= 0; i--)
            {
                digits[i] = Alphabet[(int)(value % radix)];
                value /= radix;
            }
            return new string(digits);
        }

        protected abstract int Delta { get; }
    }

    public class IncrementAlphaNumericStrategy : AlphaNumericSequenceStrategy
    {
        protected override int Delta => Step;
    }

    /// <summary>
    /// Counts down by the size of Step; the zone stores the decrement step negative (-1 by default).
    /// </summary>
    public class DecrementAlphaNumericStrategy : AlphaNumericSequenceStrategy
    {
        public DecrementAlphaNumericStrategy()
        {
            Step = -1;
        }

        protected override int Delta => -System.Math.Abs(Step);
    }
}
