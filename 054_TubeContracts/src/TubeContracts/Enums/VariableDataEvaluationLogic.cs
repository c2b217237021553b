namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the types of evaluation logic applied to variable data (VIDs).
    /// </summary>
    public enum VariableDataEvaluationLogic
    {
        /// <summary>
        /// No inspection is performed.
        /// </summary>
        NoInspection,

        /// <summary>
        /// The VID uses a static printed VD value.
        /// </summary>
        Static,

        /// <summary>
        /// Floating point numbers are incremented by 0.1.
        /// </summary>
        Increment,

        /// <summary>
        /// Floating point numbers are decremented by 0.1.
        /// </summary>
        Decrement,

        /// <summary>
        /// Value is compared against a database (numeric values).
        /// </summary>
        Database,

        /// <summary>
        /// String values are incremented alphabetically (A, B, C... AA, ... ZZ).
        /// </summary>
        IncrementString,

        /// <summary>
        /// String values are decremented alphabetically (Z, Y, X... ZZ, ... AA).
        /// </summary>
        DecrementString,
    }
}
