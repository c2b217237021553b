/*
 * Holds one shared table of hardware constants with display names for Bayer conversion and one for
 * shutter modes. The private constructor fills both tables once. The color processing table starts
 * empty and can be replaced through its public setter.
 */
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;

namespace JalbeNix.IDS.Ueye
{
    public class Definitions : IDeviceDefinitions
    {
        private static Definitions instance;
        //Singelton
        public static Definitions Instance
        {
            // Built on first access; later calls return the same object.
            get { return instance ?? (instance = new Definitions()); }
        }

        private Definitions()
        {
            AddBayerDefinitions();
            AddShutterModeDefinitions();
        }

        /// <summary>
        /// Property initializers run before the constructor body, so both tables exist when the Add
        /// methods fill them.
        /// </summary>
        public HardwareDefinitions BayerDefinitions { get; private set; } = new HardwareDefinitions();

        public HardwareDefinitions ShutterModeDefinitions { get; private set; } =  new HardwareDefinitions();

        public HardwareDefinitions ColorProcessingDefinitions { get; set; } = new HardwareDefinitions();

        private void AddBayerDefinitions()
        {
            BayerDefinitions.AddElement(new HardwareDefinitionEntry{ HardwareConstant = 2, DisplayName = "SW 3x3" });
            BayerDefinitions.AddElement(new HardwareDefinitionEntry { HardwareConstant = 4, DisplayName = "SW 5x5" });
            BayerDefinitions.AddElement(new HardwareDefinitionEntry { HardwareConstant = 8, DisplayName = "HW 3x3" });
        }

        private void AddShutterModeDefinitions()
        {
            ShutterModeDefinitions.AddElement(new HardwareDefinitionEntry { HardwareConstant = 2, DisplayName = "Classic mode" });
            ShutterModeDefinitions.AddElement(new HardwareDefinitionEntry { HardwareConstant = 64, DisplayName = "Expert mode" });
        }
    }
}
