namespace TubeContracts.Configuration
{
    /// <summary>
    /// Member order sets the underlying values 0 to 3.
    /// </summary>
    public enum RewindHandling
    {
        Rewind,
        RewindReverse,
        Pharma,
        ClearStripeQueue
    }
}
