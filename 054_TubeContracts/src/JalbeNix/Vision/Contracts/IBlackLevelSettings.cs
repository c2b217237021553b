/*
 * Mutable black-level settings: a switch for automatic mode plus a numeric offset.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface IBlackLevelSettings
    {
        bool AutoModeEnabled { get; set; }
        double Offset { get; set; }
    }
}
