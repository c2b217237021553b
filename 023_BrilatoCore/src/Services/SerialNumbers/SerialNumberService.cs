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
            // Until the system settings are loaded the service stays uninitialized; the
            // registry calls it again in its next round.
            if (!Arguments.Instance[TubeScanArguments.SimSer].IsSet && !(ServiceExtensions.Settings[SettingsType.Hardware] is HardwareSettings))
            {
                return;
            }
            Initialized = true;
        }

        public string TeamViewerID => CrashDiagnostic.TeamViewerID;

        public string SystemID => CameraSerialNumbers.FirstOrDefault() ?? string.Empty;

        /// <summary>The numbers the hardware settings hold at the time of the call.</summary>
        public string[] CameraSerialNumbers
        {
            get
            {
                var simulated = Arguments.Instance[TubeScanArguments.SimSer];
                if (simulated.IsSet)
                {
                    return new[] { simulated.Values[0] };
                }
                if (!(ServiceExtensions.Settings[SettingsType.Hardware] is HardwareSettings hardware))
                {
                    return new string[0];
                }
                return hardware.CameraSerialNumbers.Where(s => !string.IsNullOrWhiteSpace(s) && s != UnusedSlot).ToArray();
            }
        }

        public string GetCameraModel(string serialNumber) => string.Empty;

        public bool IsStripeCamera(string serialNumber) => CameraSerialNumbers.Contains(serialNumber);

        public Size GetSensorDimensions(string serialNumber)
        {
            var stripeCamera = (StripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera];
            return new Size(stripeCamera.StripeCameraSensorWidthPX, stripeCamera.StripeCameraSensorHeightPX);
        }
    }
}
