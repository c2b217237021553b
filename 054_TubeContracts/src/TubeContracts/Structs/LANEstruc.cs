namespace TubeContracts.Structs
{
    /// <summary>
    /// A lane of the waste configuration (formerly TubeBase.LANEstruc); the compatibility update
    /// maps the old name to it.
    /// </summary>
    public struct LANEstruc
    {
    }
}
