namespace TubeHardware
{
    /// <summary>
    /// Camera over the uEye API or its file simulation (<see cref="nqEyeSimulation"/>).
    /// </summary>
    public class nqEye
    {
        public enum CameraModes
        {
            Stripe,
            Traversing
        }
    }
}
