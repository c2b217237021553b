using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Extensions;
using Brilato.Core.ImageProcessing;
using System.Diagnostics;
using System.Threading;
using JalbeNix.Vision.Data;
using System.Linq;

namespace JalbeNix.SimuCam.StripeCamera
{
	/// <summary>
	/// Implements fake camera driver
	/// </summary>
	public class Camera : CameraBase, IAcquisitionDevice, IDisposable
	{
		/// <summary>
		/// Each instance takes the next global count as its ID, so the first camera gets serial
		/// SC00000001. The simulation image must exist for that serial or the later IsGray access
		/// throws.
		/// </summary>
		public Camera()
		{
			int newCount = ++CameraCount;

			DeviceID = newCount;
			SerialNumber = SerialPrefix + DeviceID.ToString("D8");
			Settings = new CameraSettings(this);
			m_simuImage = DeviceLoader.LoadSimulationImage(SerialNumber);
			IsGrayScale = m_simuImage.IsGray;
		}

		/// <summary>
		/// Gets the name of the viewer specific camera
		/// </summary>
		public static string ModelName
		{
			get { return "Brilato.SimuCam"; }
		}

		/// <summary>
		/// Gets or sets the prefix of the generated serial numbers.
		/// </summary>
		/// <value>The serial number prefix.</value>
		private static string SerialPrefix { get; set; } = "SC";
		/// <summary>
		/// Shared by all instances and never decremented, so IDs keep rising across reloads unless
		/// reset externally.
		/// </summary>
		public static int CameraCount { get; set; }
		public static FileVersionInfo FakeDriverVersion { get; private set; } = GenerateDriverVersion();

		public string SerialNumber { get; private set; }
		public string Model
		{
			get { return ModelName; }
		}

		#region IAcquisitionDevice Members

		public int DeviceID { get; private set; }
		public Version CurrentDriverVersion
		{
			get { return FileVersionInfoExtension.ToVersion(FakeDriverVersion); }
		}
		public DeviceType DeviceType
		{
			get { return DeviceType.Simulation; }
		}

		public ICameraIO CameraIO
		{
			get { throw new NotImplementedException(); }
		}

		public IAcquisitionStatistics Statistics
		{
			get { return new Statistics(); }
		}

		public ICameraSettings Settings { get; private set; }

		public IDeviceDefinitions DeviceDefinitions
		{
			get { return Definitions.Instance; }
		}

		public bool IsGrayScale { get; private set; }

		public virtual bool UseUsb { get { return false; } }
		#endregion

		#region Events
		public event Action<DeviceStatus> DeviceStatusChanged;
		public event Action<string, CameraErrorType, string, int> CameraErrorOccurred;
		#endregion

		#region Methods
		/// <summary>
		/// Creates the I2C object.
		/// </summary>
		/// <param name="i2cDeviceAddress">The i2 c device address.</param>
		/// <returns>II2C.</returns>
		public II2C CreateI2cObject(byte i2cDeviceAddress)
		{
			return new I2C();
		}

		/// <summary>
		/// Exits this instance.
		/// </summary>
		public void ExitCamera()
		{
		}


		/// <summary>
		/// Reads the file version of this assembly; the title lookup does not affect the result.
		/// </summary>
		private static FileVersionInfo GenerateDriverVersion()
		{
			var thisAssembly = typeof(Camera).Assembly;
			var title = thisAssembly
					.GetCustomAttributes(typeof(AssemblyTitleAttribute), true)
					.OfType<AssemblyTitleAttribute>()
					.FirstOrDefault();

			return FileVersionInfo.GetVersionInfo(thisAssembly.Location);
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
		}

		public void NotifyDeviceStatusChanged(DeviceStatus status)
		{
			throw new NotImplementedException();
		}

		public void RefreshOverloadHandler()
		{
			throw new NotImplementedException();
		}

		public void SetTimeout(TimeSpan duration)
		{
			throw new NotImplementedException();
		}

		#endregion

		bool IAcquisitionDevice.DeviceStarted
		{
			get
			{
				return base.DeviceStarted;
			}
		}

		#region Buffer Handling
		private readonly Image m_simuImage;
		private readonly List<Image> m_buffers = new List<Image>();
		private int m_currentLine;
		private int m_nextBufferID;
		private int m_bufferStride;

		/// <summary>
		/// Hands out buffer indices round robin: with 3 buffers the sequence is 0,1,2,0,1,...
		/// Requires at least one buffer, or the indexer in WaitForImage throws.
		/// </summary>
		private int NextBufferID
		{
			get
			{
				if (m_nextBufferID >= m_buffers.Count) m_nextBufferID = 0;
				return m_nextBufferID++;
			}
		}

		/// <summary>
		/// Gets the missed frames.
		/// </summary>
		/// <value>The missed frames.</value>
		public long MissedFrames
		{
			get { return 0; }
		}

		#endregion

		#region Buffermangement
		/// <summary>
		/// Initializes the image memory.
		/// </summary>
		/// <param name="numberOfBuffers">The number of buffers.</param>
		/// <param name="imageBufferHeight">Height of the image buffer.</param>
		public void InitializeImageMemory(int numberOfBuffers, int imageBufferHeight)
		{
			ClearBuffers();

			for (int i = 0; i < numberOfBuffers; i++)
			{
				var image = new Image(Settings.SensorSize.Width, imageBufferHeight, IsGrayScale, $"Simu Stripe Buffer {i}", false, true);
                image.SetAlpha();

                m_buffers.Add(image);

				// Stride is taken once, since every buffer has the same format and width.
				if (i == 0)
				{
					var bitmapData = image.Lock();
					m_bufferStride = bitmapData.Stride;
					image.Unlock(bitmapData);
                }
			}
		}

		/// <summary>
		/// Clears the buffers.
		/// </summary>
		private void ClearBuffers()
		{
			for ( var i = 0; i < m_buffers.Count; i++)
			{
				m_buffers[i].Dispose();
			}

			m_buffers.Clear();
		}

		/// <summary>
		/// Disposes the buffers instead of only unlocking, so InitializeImageMemory must run again
		/// before the next WaitForImage.
		/// </summary>
		public void UnlockAllBuffers()
		{
			ClearBuffers();
		}
		#endregion


		#region Image Handling
		/// <summary>
		/// Waits for image.
		/// </summary>
		/// <param name="duration">The duration.</param>
		/// <param name="stripe">The stripe.</param>
		/// <returns>AcquisitionResult.</returns>
		public AcquisitionResult WaitForImage(TimeSpan duration, out ICameraStripe stripe)
		{
			// Short pause to pace acquisition like a real camera; the requested duration is
			// ignored.
			Thread.Sleep(3);

			// Serializes buffer rotation and the read position so concurrent callers get distinct
			// lines.
			lock (m_lock)
			{
				var aoiHeight = Settings.Aoi.Height;
				var bufferId = NextBufferID;
				var image = m_buffers[bufferId];
				// The stripe locks the buffer on creation; the caller must Unlock it before the
				// same buffer comes round again.
				stripe = new CameraStripe(image, bufferId);
				m_simuImage.CopyLines(stripe.Data, m_currentLine, aoiHeight, m_bufferStride);

				// Wraps the read position around the image; e.g. height 1000, AOI 300, start 900
				// gives 200 next.
				m_currentLine = (m_currentLine + aoiHeight) % m_simuImage.Height;
				return AcquisitionResult.Success;
			}
		}
		#endregion
		private readonly object m_lock = new object();
	}
}
