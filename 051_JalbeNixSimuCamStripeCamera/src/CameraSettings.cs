/*
 * Settings for the simulated stripe camera, built by Camera's constructor with a back reference
 * used to look up its serial. Sensor size comes lazily from DeviceLoader. The AOI calculator
 * derived from that size sets Aoi, whose height Camera.WaitForImage uses as the number of lines
 * per stripe. Auto-properties hold the AOI, mirroring, exposure, trigger and digital gain. The
 * other members return fixed values or fresh stub objects, or throw NotImplementedException.
 */
using System;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Settings;

namespace JalbeNix.SimuCam.StripeCamera
{
	public class CameraSettings : CameraSettingsBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CameraSettings" /> class.
		/// </summary>
		/// <param name="camera">The camera.</param>
		public CameraSettings(Camera camera)
		{
			// Camera's constructor assigns SerialNumber before building this object, so the first
			// SensorSize read already has a serial to look up.
			m_camera = camera;

			m_proxySettings = new AssignableCameraSettings()
			{
				ColorSaturationByMatrixCalculation = 1
			};
		}

		readonly Camera m_camera;
		private readonly GainSettings m_gainSettings = new GainSettings();
		#region ICameraSettings Members

		private System.Drawing.Size? m_sensorSize;

		public override System.Drawing.Size SensorSize
		{
			get
			{
				// Cached after the first successful lookup. If GetSensorSize throws because no
				// image file exists, nothing is cached and the next read tries again. Width comes
				// back rounded up to a multiple of 128, so a 1000-pixel-wide image gives 1024.
				if (!this.m_sensorSize.HasValue)
				{
					m_sensorSize = DeviceLoader.Instance.GetSensorSize(this.m_camera.SerialNumber);
				}

				return this.m_sensorSize.Value;
			}
		}

		/// <summary>
		/// Unused
		/// </summary>
		public override System.Drawing.Point SensorShift
		{
			get { throw new NotImplementedException(); }
		}

		public override string SettingsFileExtension
		{
			get { throw new NotImplementedException(); }
		}

		public override AoiCalculator AoiCalculator
		{
			// A new calculator on every read; it reads SensorSize again each time it calculates.
			get { return new SimuCamAoiCalculator(this); }
		}

		/// <summary>
		/// Gets the parameters range.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public override ParameterInfo<double> GetParameterStatus(string parameterName)
		{
			// Only DigitalGain is supported, matched by exact, case-sensitive name; any other name
			// throws ArgumentException.
			if (parameterName == nameof(DigitalGain))
				return new ParameterInfo<double>(0, DigitalGain, parameterName);
			throw new ArgumentException("Range not yet implemented for parameter " + parameterName);
		}

		public override IAoiSettings AoiSettings { get; set; }

		public override System.Drawing.Rectangle Aoi { get; set; }
		public override bool MirrorUpDown { get; set; }
		public override bool MirrorLeftRight { get; set; }
		public override TimeSpan ExposureTime { get; set; }

		public override IBlackLevelSettings BlackLevelSettings
		{
			get { return new BlackLevelSettings(); }
		}

		public override IGainSettings GainSettings
		{
			get { return m_gainSettings; }
		}

		public override bool ExternalTriggerIsEnabled { get; set; }


		public override HardwareDefinitionEntry ShutterMode
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}


		public override int ShutterModeIndex
		{
			get { throw new NotImplementedException(); }
		}


		public override ColorSaturationUVParameter ColorSaturationUVChannelBased
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public override double ColorSaturationByMatrixCalculation
		{
			get { return 1; }
			set { }
		}

		public override double FrameRate
		{
			get { return -1; }
			set { }
		}

		public override HardwareDefinitionEntry BayerDefinition
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public override bool ApplyMirroringOnCamera
		{
			get { return false; }
			set { }
		}

		public override double DigitalGain { get; set; }

		public override HardwareDefinitionEntry ColorProcessingMode
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public override void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight)
		{
			int skipped;
			// SimuCamAoiCalculator ignores verticalOffset and centres a full-width AOI. With
			// sensor height 2048 and desired height 100, Y = 1024 - 50 = 974 and realHeight is
			// 100. Its skip count is always zero and is discarded here.
			Aoi = AoiCalculator.Calculate(desiredHeight, verticalOffset, out skipped);
			realHeight = Aoi.Height;
		}

		public override void Save(string fileName)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
