using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Transformation for converting a number of seconds into its <see cref="Multipliers"/> and vice versa.
    /// </summary>
    public class TimeMultiplierResult
    {
        public string Description;
        private Multipliers m_Multiplier;
        public uint Value;

        private static readonly System.Collections.Generic.SortedDictionary<Multipliers, string> TimeMultipliers;

        static TimeMultiplierResult()
        {
            TimeMultipliers = new SortedDictionary<Multipliers, string>();

            foreach (Multipliers value in Enum.GetValues(typeof(Multipliers)))
            {
                TimeMultipliers.Add(value, value.ToString());
            }
        }

        /// <summary>
        /// Never maps to uint.MaxValue seconds. A large Value times the multiplier can wrap around
        /// under unchecked uint arithmetic.
        /// </summary>
        public uint Seconds => Multiplier != Multipliers.Never ? (uint) Multiplier * Value : uint.MaxValue;

        /// <summary>
        /// Get/Set the <see cref="Multipliers"/> of this result.
        /// </summary>
        /// <remarks>
        /// This also updates the <see cref="Value"/> appropriately.
        /// </remarks>
        public Multipliers Multiplier
        {
            get => this.m_Multiplier;
            set
            {
                if (m_Multiplier == value) return;

                // A multiplier of 0 forces Value to 0.
                if (value == 0)
                {
                    Value = 0;
                }
                else if (value == Multipliers.Never)
                {
                    Value = uint.MaxValue;
                }
                else if (m_Multiplier != Multipliers.Never && m_Multiplier != 0 && Value != uint.MaxValue)
                {
                    // Rescales the count to the new unit and truncates. For example, 90 units of 1
                    // second become 1 unit of 60 seconds, not 1.5.
                    Value = (Value * (uint) m_Multiplier) / (uint) value;
                }

                m_Multiplier = value;

                // We converted to never. But there was a value before
                if (m_Multiplier != Multipliers.Never && Value == uint.MaxValue ||
                    m_Multiplier != 0 && Value == 0)
                {
                    Value = 1;
                }
            }
        }

        /// <summary>
        /// Create a result from a number of seconds.
        /// </summary>
        /// <param name="seconds">Number of seconds to translate to a <see cref="TimeMultiplierResult"/>.</param>
        public static TimeMultiplierResult Create(uint seconds)
        {
            if (seconds == 0)
            {
                return new TimeMultiplierResult(TimeMultipliers[Multipliers.Immediate], Multipliers.Immediate, 0);
            }
            else if (seconds == uint.MaxValue)
            {
                return new TimeMultiplierResult(TimeMultipliers[Multipliers.Never], Multipliers.Never, uint.MaxValue);
            }

            // Find the appropriate Multiplier
            var multipliers = TimeMultipliers.Keys.ToArray();
            // The keys are sorted ascending. The loop skips the first and last keys and tries the
            // largest remaining multiplier first, so the coarsest exact unit wins. For example,
            // 7200 seconds gives 2 hours if Hour is a key.
            for (var i = multipliers.Length - 2; i >= 1; i--)
            {
                if (seconds % (uint) multipliers[i] == 0)
                {
                    return new TimeMultiplierResult(TimeMultipliers[multipliers[i]], multipliers[i], seconds / (uint)multipliers[i]);
                }
            }

            // No multipliers fit. We just do never
            return new TimeMultiplierResult(TimeMultipliers[Multipliers.Never], Multipliers.Never, uint.MaxValue);
        }

        private TimeMultiplierResult(string description, Multipliers multiplier, uint value)
        {
            this.Description = description;
            this.m_Multiplier = multiplier;
            this.Value = value;
        }
    }
}
