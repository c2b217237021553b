/*
 * Plain holder of the image metadata fields that FileNameParser reads from and writes to file
 * names.
 */
namespace AuxiliaryFunctions.Simulation
{
    public class MetaData
    {
        public int Width { get; set; }

        public int TotalHeight { get; set; }

        public int Height { get; set; }

        public int Count { get; set; }

        public int NumberOfUsedPixel { get; set; }

        public double RepeatLength { get; set; }

        public double CameraResolution { get; set; }

        public double HeightCompensation { get; set; }

        public bool IsCompatible(MetaData newMetaData)
        {
            // Only width, used pixel count and exact camera resolution are compared; heights,
            // count and the other doubles may differ.
            return Width == newMetaData.Width && CameraResolution == newMetaData.CameraResolution
                   && NumberOfUsedPixel == newMetaData.NumberOfUsedPixel;
        }
    }
}
