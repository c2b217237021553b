namespace TubeContracts.Configuration
{
    /// <summary>
    /// Member order sets the underlying values 0 to 5.
    /// </summary>
    public enum RewindHandling
    {
        Rewind,
        RewindReverse,
        Pharma,
        ClearStripeQueue,
        None,
        Strong,
        OnlyInspected,
        WithSynchronization,
    }
}
