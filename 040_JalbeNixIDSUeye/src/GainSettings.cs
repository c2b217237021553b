/*
 * Reads and writes the camera's scaled hardware gains, master plus red, green and blue, and the
 * gain boost switch, through the native uEye gain API. Every property goes to the device on each
 * access, with nothing cached. A non-Success status throws UeyeCameraException naming the camera's
 * serial.
 */
using JalbeNix.IDS.Ueye;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
	class GainSettings : IGainSettings
	{
		private readonly Camera camera;

		public GainSettings(Camera camera)
		{
			this.camera = camera;
		}

		/// <summary>
		/// Values go through unchanged in the driver's scaled units, and no range check is done
		/// here. Whatever the driver rejects comes back as a non-Success status and throws.
		/// </summary>
		public int MasterGain
		{
			get
			{
				int master;
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.GetMaster(out master);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get master gain!");
				return master;
			}

			set
			{
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.SetMaster(value);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set master gain!");
			}
		}

		/// <summary>
		/// Red, green and blue follow the same get and set pattern as the master gain, each on its
		/// own channel.
		/// </summary>
		public int RedGain
		{
			get
			{
				int red;
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.GetRed( out red );
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get red gain!");
				return red;
			}
			set
			{
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.SetRed(value);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set red gain!");
			}
		}

		public int GreenGain
		{
			get
			{
				int green;
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.GetGreen(out green);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get green gain!");
				return green;
			}
			set
			{
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.SetGreen(value);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set green gain!");
			}
		}

		public int BlueGain
		{
			get
			{
				int blue;
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.GetBlue(out blue);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get blue gain!");
				return blue;
			}
			set
			{
				Status status = camera.NativeCameraObject.Gain.Hardware.Scaled.SetBlue(value);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set blue gain!");
			}
		}

		/// <summary>
		/// Boost is toggled on its own, apart from the scaled gain values.
		/// </summary>
		public bool BoostEnabled
		{
			get
			{
				bool gainControlInUse;
				Status status = camera.NativeCameraObject.Gain.Hardware.Boost.GetEnable(out gainControlInUse);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get gain boost enabled!");
				return gainControlInUse;
			}
			set
			{
				Status status = camera.NativeCameraObject.Gain.Hardware.Boost.SetEnable(value);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set gain boost enabled!");
			}
		}
		protected bool BoostEnabledSupported
		{
			get
			{
				// Reads a boolean property directly, so no status is involved and no
				// UeyeCameraException comes from here.
				return camera.NativeCameraObject.Gain.Hardware.Boost.Supported;
			}
		}
	}
}
