/*
 * Models the function a pin performs, stored as semicolon-separated text whose first field names a
 * Functions value. FromText is the factory: StartNewRoll becomes a DistanceConfig, the three flag
 * functions become ColoredDistanceConfig, and anything else a plain FunctionConfig. Subclasses
 * raise RequiredParameters and extend ToText with their extra fields.
 */
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Pattern;

namespace JalbeNix.DigitalIO
{
    public class FunctionConfig : NotifyPropertyChanged, IFunctionConfig
    {
        public FunctionConfig(string[] text)
        {
            // An unknown name leaves Function at default(Functions), not at DEFAULT_FUNCTION as in
            // the other constructor.
            if (Functions.TryParse(text[0], out Functions func))
                Function = func;
        }

        private FunctionConfig(Functions func = DEFAULT_FUNCTION)
        {
            Function = func;
        }

        public Functions Function { get; }

        public virtual string ToText()
        {
            return Function.ToString();
        }

        public virtual int RequiredParameters => 1;

        private const Functions DEFAULT_FUNCTION = Functions.StartNewRoll;

        internal static FunctionConfig FromText(string text)
        {
            var values = SplitText(text);
            // An unparsable name falls back to a plain StartNewRoll config, which has no distance
            // unlike a parsed StartNewRoll.
            if (!Functions.TryParse(values[0], out Functions function))
                return new FunctionConfig(DEFAULT_FUNCTION);

            switch (function)
            {
                case Functions.StartNewRoll:
                    return new DistanceConfig(values);
                case Functions.InsertRedFlag:
                    return NewColoredDistanceConfig(function, values);
                case Functions.InsertGreenFlag:
                    return NewColoredDistanceConfig(function, values);
                case Functions.InsertYellowFlag:
                    return NewColoredDistanceConfig(function, values);
                default:
                    return new FunctionConfig(function);
            }
        }

        /// <summary>
        /// Kept apart from FromText: the colour is a WPF type, which Mono cannot load, so only the
        /// flag functions need WPF.
        /// </summary>
        private static FunctionConfig NewColoredDistanceConfig(Functions function, string[] values)
        {
            return new ColoredDistanceConfig(function, values);
        }

        public override bool Equals(object obj)
        {
            // Only the function is compared here; subclasses check their own fields and then call
            // this.
            return obj is FunctionConfig other &&
                Function == other.Function;
        }

        public override int GetHashCode()
        {
            return nameof(FunctionConfig).GetHashCode();
        }

        private static string[] SplitText(string text)
        {
            // Empty or whitespace text becomes the default name alone, so FromText("") returns a
            // StartNewRoll DistanceConfig with distance 0.
            return string.IsNullOrWhiteSpace(text)
                 ? new string[] { DEFAULT_FUNCTION.ToString() }
                 : text.Split(';');
        }

        protected static string Join(params object[] items)
        {
            // Join("InsertRedFlag", "250") gives "InsertRedFlag;250", which SplitText splits back
            // into two fields.
            return string.Join(";", items);
        }
    }
}
