using System.Globalization;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Codes are decimal numbers (leading zeros allowed); the value moves on by Step each repeat.
    /// </summary>
    public abstract class NumericSequenceStrategy : SequenceStrategyBase
    {
        public int Step { get; set; } = 1;

        protected override object Parse(string data)
        {
            return decimal.TryParse(data?.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) ? (object)value : null;
        }

        protected override object Next(object last)
        {
            return (decimal)last + Delta;
        }

        protected abstract int Delta { get; }
    }

    public class IncrementStrategy : NumericSequenceStrategy
    {
        protected override int Delta => Step;
    }

    /// <summary>
    /// Counts down by the size of Step; the zone stores the decrement step negative (-1 by default).
    /// </summary>
    public class DecrementStrategy : NumericSequenceStrategy
    {
        public DecrementStrategy()
        {
            Step = -1;
        }

        protected override int Delta => -System.Math.Abs(Step);
    }
}
