/*
 * Do-nothing serial number service that registers itself on construction and answers every query
 * with an empty or default value: empty IDs and model, no serial numbers, a zero sensor size, and
 * every camera reported as a stripe camera.
 */
using System;
using System.Drawing;
using TubeContracts.Infrastructure;


namespace JalbeNix.ServiceRegistry {
	public class NullSerialNumberService : ISerialNumberService, IService {
		private string SystemID => String.Empty;

		private string[] CameraSerialNumbers => new string[0];

		private string GetCameraModel(string serialNumber) => String.Empty;

		private bool IsStripeCamera(string serialNumber) => true;

		public NullSerialNumberService() => ServiceExtensions.Register(this);

		string ISerialNumberService.GetCameraModel(string serialNumber) => String.Empty;

		bool ISerialNumberService.IsStripeCamera(string serialNumber) => true;

		public void Initialize() { /* nop */}

		public Size GetSensorDimensions(string serialNumber) => default(Size);

		string ISerialNumberService.SystemID => String.Empty;

		string[] ISerialNumberService.CameraSerialNumbers => new string[0];

		/// <summary>
		/// Reports itself as initialized, so startup checks pass even though Initialize does
		/// nothing.
		/// </summary>
		public bool Initialized => true;
		public ServiceType ServiceType => ServiceType.SerialNumber;
		public string TeamViewerID => String.Empty;
	}
}
