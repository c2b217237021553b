namespace TubeForms
{
    /// <summary>
    /// Debug functions of the main window reached by its debug keys.
    /// </summary>
    public interface ITSDebug
    {
        void GenerateDebugDefects(int count);

        void SaveDebugImages(int count);
    }
}
