/*
 * Stands in for the serial-number service with fixed answers: no system ID, no camera serial
 * numbers, empty camera models and an empty sensor size, and every serial number reported as a
 * stripe camera. The constructor registers the instance with the service registry, so creating one
 * is all it takes to provide it. Initialize does nothing, and Initialized is always true.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace ImageProcessingTool
{
    public class FakeSerialNumberService : ISerialNumberService
    {
        private string SystemID => string.Empty;

        private string[] CameraSerialNumbers => new string[0];

        private string GetCameraModel(string serialNumber)
        {
            return string.Empty;
        }

        private bool IsStripeCamera(string serialNumber)
        {
            return true;
        }

        /// <summary>
        /// Registration happens inside the constructor, so the object is in the registry as soon as
        /// it exists.
        /// </summary>
        public FakeSerialNumberService()
        {
            ServiceExtensions.Register(this);
        }

        string ISerialNumberService.GetCameraModel(string serialNumber)
        {
            return string.Empty;
        }

        bool ISerialNumberService.IsStripeCamera(string serialNumber)
        {
            return true;
        }

        public void Initialize()
        {
        }

        public System.Drawing.Size GetSensorDimensions(string serialNumber)
        {
            return System.Drawing.Size.Empty;
        }

        string ISerialNumberService.SystemID => string.Empty;
        string[] ISerialNumberService.CameraSerialNumbers => new string[0];

        public bool Initialized => true;

        public ServiceType ServiceType => ServiceType.SerialNumber;

        public string TeamViewerID => string.Empty;
    }
}
