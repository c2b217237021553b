namespace TubeHardware
{
    /// <summary>
    /// A camera grab thread (<see cref="uEyeThreadClass"/>).
    /// </summary>
    public interface IuEyeThreadClass
    {
    }
}
