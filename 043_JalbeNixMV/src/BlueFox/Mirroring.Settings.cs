namespace JalbeNix.MV.BlueFox
{
    /// <summary>
    /// The other halves of the partial mirroring controls: the settings they act for.
    /// </summary>
    internal partial class MirroringByDriver
    {
        private readonly CameraSettings settings;
    }

    internal partial class MirroringByCamera
    {
        private readonly CameraSettings settings;
    }
}
