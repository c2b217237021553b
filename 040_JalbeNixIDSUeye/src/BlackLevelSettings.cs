/*
 * Exposes the camera's black-level controls, an auto mode switch and an integer offset, through
 * the native uEye black-level API. Every getter and setter reads or writes the device directly,
 * with nothing cached. Any non-Success status becomes a UeyeCameraException that carries the
 * camera's serial number.
 */
using System;
using JalbeNix.IDS.Ueye;
using JalbeNix.Vision.Contracts;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
	class BlackLevelSettings : AssignableSettingsBase, IBlackLevelSettings
	{
		private readonly Camera camera;

		public BlackLevelSettings(Camera camera)
		{
			this.camera = camera;
		}

		public bool AutoModeEnabled
		{
			get
			{
				BlackLevelMode blackLevelSetting;
				Status status = camera.NativeCameraObject.BlackLevel.Get(out blackLevelSetting);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get black level auto mode!");
				// Any mode other than Automatic reads as false.
				return blackLevelSetting == BlackLevelMode.Automatic;
			}
			set
			{
				// Only two modes are ever written: true selects Automatic and false selects Off.
				Status status = camera.NativeCameraObject.BlackLevel.Set(value ? BlackLevelMode.Automatic : BlackLevelMode.Off);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set black level auto mode!");
			}
		}

		public double Offset
		{
			get
			{
				int blackLevel;
				Status status = camera.NativeCameraObject.BlackLevel.Offset.Get(out blackLevel);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get black level offset!");
				return blackLevel;
			}
			set
			{
				// The device takes a whole number, so the value is rounded first; Math.Round
				// rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
				Status status = camera.NativeCameraObject.BlackLevel.Offset.Set((int)Math.Round(value));
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set black level offset!");
			}
		}

		protected bool AutoModeEnabledSupported
		{
			get
			{
				BlackLevelCap blackLevelSupport;
				Status status = camera.NativeCameraObject.BlackLevel.GetSupported(out blackLevelSupport);
				if (status != Status.Success)
					throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get black level auto mode adjustable setting!");
				// True whenever the capability flags include AutomaticMode, whatever other bits
				// are set.
				return blackLevelSupport.HasFlag(BlackLevelCap.AutomaticMode);
			}
		}
	}
}
