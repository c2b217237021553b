namespace TubeContracts.Enums
{
    /// <summary>
    /// Defines the status levels of the interaction window.
    /// </summary>
    public enum InteractionWindowStatus
    {
        /// <summary>
        /// Values rise with severity: Info = 0, Warning = 1, Error = 2.
        /// </summary>
        Info,
        Warning,
        Error,
        /// <summary>
        /// A question the operator is asked to act on; Passive, one that may be left open.
        /// </summary>
        Active,
        Passive
    }
}
