/*
 * Identifies the kind of acquisition device: Ueye, Bluefox or Simulation, numbered 0 to 2.
 */
namespace JalbeNix.Vision.Enums
{
    public enum DeviceType
    {
        Ueye=0,

        /// <summary>
        /// Bluefox
        /// </summary>
        Bluefox=1,

        Simulation=2
    }
}
