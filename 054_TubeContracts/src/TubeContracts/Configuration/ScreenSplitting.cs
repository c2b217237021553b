/*
 * Screen split choices: off, automatic, horizontal or vertical.
 */
namespace TubeContracts.Configuration
{
    public enum ScreenSplitting
    {
        Off,
        Auto,
        Horizontal,
        Vertical
    }
}
