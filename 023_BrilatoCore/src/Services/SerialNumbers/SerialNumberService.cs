using System.Drawing;
using System.Linq;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace Brilato.Core.Services.SerialNumbers
{
    /// <summary>
    /// Serial numbers of the system: the stripe cameras entered in the hardware settings (unused
    /// slots hold zeros), or in simulation the serial given with /simser. The licence is bound to
    /// these numbers.
    /// </summary>
    public class SerialNumberService : ISerialNumberService
    {
        private const string UnusedSlot = "0000000000";

        public SerialNumberService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.SerialNumber;

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            var simulated = Arguments.Instance[TubeScanArguments.SimSer];
            if (simulated.IsSet)
            {
                CameraSerialNumbers = new[] { simulated.Values[0] };
            }
            else
            {
                // Until the system settings are loaded the service stays uninitialized; the
                // registry calls it again in its next round.
                if (!(ServiceExtensions.Settings[SettingsType.Hardware] is HardwareSettings hardware))
                {
                    return;
                }
                CameraSerialNumbers = hardware.CameraSerialNumbers.Where(s => !string.IsNullOrWhiteSpace(s) && s != UnusedSlot).ToArray();
            }
            SystemID = CameraSerialNumbers.FirstOrDefault() ?? string.Empty;
            Initialized = true;
        }

        public string TeamViewerID => CrashDiagnostic.TeamViewerID;

        public string SystemID { get; private set; } = string.Empty;

        public string[] CameraSerialNumbers { get; private set; } = new string[0];

        public string GetCameraModel(string serialNumber) => string.Empty;

        public bool IsStripeCamera(string serialNumber) => CameraSerialNumbers.Contains(serialNumber);

        public Size GetSensorDimensions(string serialNumber)
        {
            var stripeCamera = (StripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera];
            return new Size(stripeCamera.StripeCameraSensorWidthPX, stripeCamera.StripeCameraSensorHeightPX);
        }
    }
}
