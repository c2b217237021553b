namespace TubeContracts.Configuration
{
    /// <summary>
    /// Member order sets the underlying values 0, 1 and 2.
    /// </summary>
    public enum RewindHandling
    {
        Rewind,
        RewindReverse,
        Pharma
    }
}
