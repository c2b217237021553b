namespace Brilato.Core
{
    /// <summary>
    /// The camera grab thread of the program; null until the program hands it over when it
    /// starts the thread.
    /// </summary>
    public static class Vision
    {
        public static TubeHardware.uEyeThreadClass Instance { get; private set; }

        public static void SetThreadClassObject(TubeHardware.uEyeThreadClass threadClassObject)
        {
            Instance = threadClassObject;
        }
    }
}
