/*
 * Converts horizontal pixel positions of a line-scan image between distorted and undistorted
 * coordinates, and between pixels and millimetres across the device. Initialize fetches the
 * storage and serial-number services and four settings objects, calls Load, then subscribes to
 * reload events. Load chooses a calibration: none, one camera's file, a composite of several
 * cameras, or a 6.x file, and falls back to UndistortedSettings(false) otherwise. The bitmap
 * methods build a table giving a source span for each destination column, merge the covered source
 * pixels with an IColorMerger and write 32-bit pixels through unsafe pointers. The millimetre
 * methods interpolate Settings.PositionVectors and then apply the offsets from the offset
 * settings.
 */
using AuxiliaryFunctions;
using Brilato.Core.ImageProcessing;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using NLog;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Imaging;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using IStorage = TubeContracts.IO.IStorage;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
	/// <summary>Service for correcting the horizontal distortion of lineary scanned devices that have the fisheye effect. </summary>
	public class DistortionService : IDistortionService
	{
		/// <summary>
		/// One static logger, shared by Load and by the static pixel routines.
		/// </summary>
		static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		public double ResolutionInMillimeterPerPixel => Settings.Resolution;
		public double Dpi                            => Settings.Dpi();
		public bool LeftToRight                      => Settings.LeftToRight;
		/// <summary>
		/// m_distortionOffsetSettings is assigned only in Initialize, so reading this earlier
		/// throws NullReferenceException.
		/// </summary>
		public bool MeasuredFromFront                => m_distortionOffsetSettings.MeasureFromFront;

		/// <summary>Get or set the Settings. </summary>
		public IDistortionSettings Settings { get; private set; } = new UndistortedSettings(false);

		/// <summary>Get or set a string that shows the why the calibration failed. </summary>
		public string NotCalibratedReasons { get; private set; } = String.Empty;

		/// <summary>
		/// Supplies the camera info, the calibration bar stripe position and all millimetre offsets
		/// used by the position conversions.
		/// </summary>
		Brilato.Core.SystemSettings.DistortionOffsetSettings m_distortionOffsetSettings;
		IWebViewingSettings                                  m_WebViewingSetting;
		IStorageService                                      m_storageService;
		ISerialNumberService                                 m_serialNumberService;
		IScanModeInspectionSetting                           m_ScanModeInspectionSettings;

		/// <summary>Create an instance of a service class. </summary>
		public DistortionService()
		{
			// Registration happens in the constructor, before Initialize can look up other
			// services.
			this.Register();
		}

		#region IInitializableService implementation
		/// <summary>
		/// Set only on the last line of a successful Initialize. Public members that check it throw
		/// InvalidOperationException while it is false.
		/// </summary>
		public bool Initialized { get; private set; } = false;

		public void Initialize()
		{
			// Makes a repeated call a no-op, so the event handlers below are never subscribed
			// twice.
			if (Initialized)
				return;

			// get services
			m_storageService    = this.GetRegistry()[ServiceType.Storage]              as IStorageService;
			m_serialNumberService                                                      = (this.GetRegistry()[ServiceType.SerialNumber] as ISerialNumberService);
			m_WebViewingSetting = ServiceExtensions.Settings[SettingsType.WebViewing]     as IWebViewingSettings;

			m_distortionOffsetSettings = ServiceExtensions.Settings[SettingsType.DistortionOffset] as Brilato.Core.SystemSettings.DistortionOffsetSettings;

			m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

			// If any dependency is missing, the method returns with nothing loaded, no handlers
			// attached and Initialized still false, so a later call retries from the start.
			if (m_storageService == null || m_serialNumberService == null || m_WebViewingSetting == null || m_distortionOffsetSettings == null || m_ScanModeInspectionSettings == null)
				return;

			// Load reads m_storageService and m_distortionOffsetSettings, so it must run after the
			// lookups above.
			Load();

			// register for changes to settings
			m_storageService.SystemLoad                                  += OnSystemLoad;
			m_ScanModeInspectionSettings.PropertyChanged                 += OnScanModeInspectionSettingsChanged;

			Initialized = true;
		}

		/// <summary>
		/// A null or empty property name means every property changed, under the
		/// INotifyPropertyChanged convention. That case and the three stripe-width and padding
		/// properties all reload from system storage.
		/// </summary>
		void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case null:
				case "":
				case nameof(m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels):
				case nameof(m_ScanModeInspectionSettings.LeftPaddings):
				case nameof(m_ScanModeInspectionSettings.StripeWidthNumberOfUsedPixels):
					Load(m_storageService.SystemStorage);
					break;
			}
		}

		/// <summary>
		/// Reloads from the storage object that raised SystemLoad, not from
		/// m_storageService.SystemStorage.
		/// </summary>
		void OnSystemLoad(IStorage obj)
		{
			Load(obj);
		}
		#endregion

		#region IService implementation
		/// <summary>Return the ServiceType of this service. </summary>
		public ServiceType ServiceType => ServiceType.Distortion;
		#endregion

		#region IHorizontalDistortionService implementation
		/// <summary>Get the calibration state. </summary>
		public bool Calibrated
		{
			get
			{
				// Throws rather than reporting false, so callers must initialize before querying
				// the state.
				if (!Initialized)
					throw new InvalidOperationException("HorizontalDistortionService not initialized");

				return Settings.Calibrated;
			}
		}

		public void Load()
		{
			// Reloads from the current system storage. Before a successful Initialize,
			// m_storageService is null and this throws.
			Load(m_storageService.SystemStorage);
		}

		public void SaveFilmCalibrationData(string filmFile)
		{
			// The file goes next to the film file. For example, a film file "run1.tif" gives
			// "DistortionSettings_run1.xml" in the same directory.
			var  newDir      = System.IO.Path.GetDirectoryName(filmFile);
			var  newFileName = "DistortionSettings_" + System.IO.Path.GetFileNameWithoutExtension(filmFile) + ".xml";
			// Wraps the current Settings, which may be composite or uncalibrated, together with
			// the stripe position on the calibration bar.
			var  settings    = new DistortionCalibrationSettings(Settings, m_distortionOffsetSettings.StripePosOnCalibrationBarMM);
			m_storageService.SystemStorage.Save(System.IO.Path.Combine(newDir, newFileName), settings);
		}

		/// <summary>Load the DistortionSettings from a standard place. </summary>
		/// <param name="storage">The storage to load the settings from. </param>
		void Load(IStorage storage)
		{
			// Resetting first means every failure path ends on an uncalibrated object.
			// NotCalibratedReasons is not cleared, so reasons accumulate across reloads.
			Settings = new UndistortedSettings(false);

			// The NoDistortion switch or an empty camera list selects UndistortedSettings(true).
			// The 6.x fallback below then runs only if that object reports Calibrated as false.
			if (AuxiliaryFunctions.CommandLineParser.Arguments.Instance["NoDistortion"].IsSet || m_distortionOffsetSettings.CameraInfo.Length == 0)
			{
				Settings = new UndistortedSettings(true);
			}
			else if (m_distortionOffsetSettings.CameraCount == 1)
			{
				// Each camera entry supplies its serial number and its left and right calibration
				// pixel values.
				var (sn, calibrationLeft, calibrationRight) = m_distortionOffsetSettings.CameraInfo[0];
				DistortionCalibrationSettings.CorrectOldFileName(storage.Info.Directory, sn);
				var stored = storage.Load<DistortionCalibrationSettings>(DistortionCalibrationSettings.GetFileName(sn));
				// A missing file leaves Settings uncalibrated, so control falls through to the 6.x
				// fallback.
				if (stored == null)
				{
					NotCalibratedReasons += $"Settings not found for {sn}" + Environment.NewLine;
				}
				else
				{
					// Init must run before Calibrated is read, because it supplies the camera
					// limits and the stripe position.
					stored.Init(calibrationLeft, calibrationRight, m_distortionOffsetSettings.StripePosOnCalibrationBarMM);

					if (stored.Calibrated)
						Settings = new CompositDistortionCalibrationSettings(stored, calibrationLeft, calibrationRight, m_distortionOffsetSettings.StripePosOnCalibrationBarMM);
					else
						NotCalibratedReasons += $"Invalid calibration data for {sn}" + Environment.NewLine;
				}
			}
			else
			{
				var t = m_distortionOffsetSettings.CameraInfo;
				// The array is sized by CameraCount and indexed in parallel with CameraInfo. Too
				// few CameraInfo entries throws inside the try below.
				var distortionSettings = new(DistortionCalibrationSettings settings, int calibrationLeft, int calibrationRight)[m_distortionOffsetSettings.CameraCount];
				bool loaded = true;
				try
				{
					for (int i = 0; i < distortionSettings.Length; i++)
					{
						distortionSettings[i].calibrationLeft  = t[i].calibrationLeft;
						distortionSettings[i].calibrationRight = t[i].calibrationRight;

						// If Load returns null, the Init call throws NullReferenceException, and
						// the catch treats that camera like any other failure.
						var results = storage.Load<DistortionCalibrationSettings>(DistortionCalibrationSettings.GetFileName(t[i].sn));
						results.Init(distortionSettings[i].calibrationLeft, distortionSettings[i].calibrationRight, m_distortionOffsetSettings.StripePosOnCalibrationBarMM);

						distortionSettings[i].settings = results;
					}
				}
				catch (Exception ex)
				{
					// Any exception for any camera discards all cameras and leads to the 6.x
					// fallback.
					NotCalibratedReasons += $"Invalid settings: {ex}" + Environment.NewLine;
					// continue with 6.x distortion settings
					loaded = false;
				}

				if (loaded)
				{
					// Camera 0 is checked outside the loop. If it fails, the loop condition stops
					// at once and the other cameras add no reasons.
					var result = distortionSettings[0].settings.Calibrated;
					if (!result)
					{
						NotCalibratedReasons += $"Invalid calibration data for {distortionSettings[0].settings.SerialNumber}" + Environment.NewLine;
					}

					// The stored calibration must cover the camera's range. For example, with
					// calibrationLeft 100 and calibrationRight 2000, the stored CalibrationRight
					// must be at least 2100 and the stored CalibrationLeft at most 100.
					if (distortionSettings[0].settings.CalibrationRight < distortionSettings[0].calibrationLeft + distortionSettings[0].calibrationRight
					    || distortionSettings[0].settings.CalibrationLeft  > distortionSettings[0].calibrationLeft)
					{
						NotCalibratedReasons += $"Area between cameras not calibrated correctly for {distortionSettings[0].settings.SerialNumber}" + Environment.NewLine;
						result               =  false;
					}

					//only load settings if all settings are calibrated
					for (int i = 1; i < distortionSettings.Length && result; i++)
					{
						if (!distortionSettings[i].settings.Calibrated)
						{
							NotCalibratedReasons += $"Invalid calibration data for {distortionSettings[i].settings.SerialNumber}" + Environment.NewLine;
							result               =  false;
						}

						// Both checks run for the current camera, but the loop stops before the
						// next camera once result is false.
						if (distortionSettings[i].settings.CalibrationRight < distortionSettings[i].calibrationLeft + distortionSettings[i].calibrationRight
						                                                    || distortionSettings[i].settings.CalibrationLeft > distortionSettings[i].calibrationLeft)
						{
							NotCalibratedReasons += $"Area between cameras not calibrated correctly for {distortionSettings[i].settings.SerialNumber}" + Environment.NewLine;
							result               =  false;
						}
					}

					// The composite is built only when every camera passed both checks.
					if (result)
						Settings = new CompositDistortionCalibrationSettings(distortionSettings, m_distortionOffsetSettings.StripePosOnCalibrationBarMM);
				}
			}

			if (!Settings.Calibrated)
			{
				// store the path for film distortion calibration load
				loadPath = storage.Info.Directory;
				// The 6.x file name comes from the stripe camera serial numbers, see
				// DistortionSettings6xFileName.
				DistortionCalibration6Settings distortionSettings = storage.Load<DistortionCalibration6Settings>(DistortionSettings6xFileName) as DistortionCalibration6Settings;
				if (distortionSettings != null)
				{
					logger.Warn("Not yet calibrated for TubeScan 7.x using 6.x calibration data for pdf");
					Settings = distortionSettings;
				}
				else
				{
					NotCalibratedReasons += "6.x distortion settings not found" + Environment.NewLine;
				}
			}

			// A 6.x object that loaded but reports Calibrated false is also replaced here, after
			// its reasons are logged.
			if (!Settings.Calibrated)
			{
				logger.Warn(NotCalibratedReasons);
				Settings = new UndistortedSettings(false);
			}
		}

		// store the load path for the film calibration data
		string loadPath = "";

		string DistortionSettings6xFileName
		{
			get
			{
				// Serials are kept in CameraSerialNumbers order. For example, stripe cameras "A1"
				// and "B2" give
				// "PDFValidation_DistortionCalibration_A1_B2_DistortionSettings.xml".
				var cameraSerialNumbers = m_serialNumberService.CameraSerialNumbers.Where(s => m_serialNumberService.IsStripeCamera(s)).ToArray();
				var t                   = "PDFValidation_DistortionCalibration_" + string.Join("_", cameraSerialNumbers) + "_DistortionSettings.xml";
				return t;
			}
		}

		/// <summary>Apply the Distortion to a distortion free bitmap. </summary>
		public Bitmap Distort(Bitmap bitmap, bool pixelsAveraged, bool handleRotation = true)
		{
			// Pixel mapping works backwards from the destination: for each output column the table
			// gives a source position. That is why distorting a bitmap uses UndistortionVectors
			// and DistortedWidth. Without averaging, MaxColor keeps the source pixel with the
			// largest coverage; with averaging, WeightedColor blends all of them.
			if (!Initialized)
				throw new InvalidOperationException("HorizontalDistortionService not initialized");

			if (handleRotation && m_WebViewingSetting.RotateLiveImage)
			{
				// Rotates a clone, so the caller's bitmap is left unchanged. Rotation happens
				// before distortion, the reverse of Undistort.
				bitmap = bitmap.Clone() as Bitmap;
				bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
			}

			Bitmap src       = bitmap;
			int    destWidth = Settings.DistortedWidth;
			var    arr       = Settings.UndistortionVectors;
			IColorMerger merger;
			if (pixelsAveraged == false)
				merger = new MaxColor();
			else
				merger = new WeightedColor();
			return DistortRotate(src, destWidth, arr, merger);
		}

		public double Distort(double x)
		{
			if (!Initialized)
				throw new InvalidOperationException("HorizontalDistortionService not initialized");

			// A single coordinate maps forward, so Distort(double) reads DistortionVectors, while
			// the bitmap overload reads the inverse table.
			var distortionArray = Settings.DistortionVectors;
			if (m_WebViewingSetting.MirrorLeftRight)
				distortionArray = MirrorLeftRight(distortionArray);

			double result       = LinearInterpolation.LinearInterpolate(x, distortionArray);
			return result;
		}

		/// <see cref="Distort"/>
		public Bitmap Undistort(Bitmap bitmap, bool pixelsAveraged, bool handleRotation = true)
		{
			// Mirrors the bitmap Distort: it uses DistortionVectors and UndistortedWidth, and
			// rotates afterwards. Rotating the new result in place needs no clone.
			if (!Initialized)
				throw new InvalidOperationException("HorizontalDistortionService not initialized");

			Bitmap src       = bitmap;
			int    destWidth = Settings.UndistortedWidth;
			var    arr       = Settings.DistortionVectors;

			IColorMerger merger;
			if (pixelsAveraged == false)
				merger = new MaxColor();
			else
				merger = new WeightedColor();

			var result = DistortRotate(src, destWidth, arr, merger);
			if (handleRotation && m_WebViewingSetting.RotateLiveImage)
				result.RotateFlip(RotateFlipType.Rotate180FlipNone); // performance penalty only if the image rotation is enabled
			return result;
		}

		public double Undistort(double x)
		{
			if (!Initialized)
				throw new InvalidOperationException("HorizontalDistortionService not initialized");

			// Reads UndistortionVectors, the inverse of the table used by Distort(double).
			var distortionArray = Settings.UndistortionVectors;
			if (m_WebViewingSetting.MirrorLeftRight)
				distortionArray = MirrorLeftRight(distortionArray);

			double result = LinearInterpolation.LinearInterpolate(x, distortionArray);
			return result;
		}

		/// <summary>Distorrt a bitmap indepedent of its size. </summary>
		/// <param name="bitmap">The bitmap which should be distorted. </param>
		/// <param name="destWidth">The width of the destination image. </param>
		/// <param name="arr">An array with the corresponding vectors. </param>
		/// <param name="merger">The merger for interpolating two or more pixels into one. </param>
		/// <returns>The distorted bitmap. </returns>
		Bitmap DistortRotate(Bitmap bitmap, int destWidth, System.Windows.Vector[] arr, IColorMerger merger)
		{
			// A width of zero or less keeps the source width.
			if (destWidth <= 0)
				destWidth = bitmap.Width;

			// calibration data ok?
			if (Settings is DistortionCalibration6Settings distortionSettings
				&& (int) distortionSettings.CalibrationBitmapWidth != bitmap.Width)
			{
				logger.Warn("Reference bitmap width was changed since calibration. Invalidate PDF calibration.");
				distortionSettings.CalibrationDate = DateTime.MaxValue;
			}

			// Mirroring performed on webviewing
			if (m_WebViewingSetting.MirrorLeftRight)
				arr = MirrorLeftRight(arr);

			return Distort(bitmap, destWidth, arr, merger);
		}
		#endregion

		#region ILaneInspectionDistrotion Members

		public Bitmap MultiplyMask(Bitmap bitmap, IWebLane[] lanes)
		{
			if (!Initialized)
			{
				throw new InvalidOperationException("HorizontalDistortionService not initialized");
			}

			// The mask is first undistorted with lane repetition, then distorted back with
			// MaxColor. Neither step rotates the image.
			Bitmap result = MultiplyMask(bitmap, Settings.UndistortedWidth, Settings.DistortionVectors, lanes);
			return DistortRotate(result, Settings.DistortedWidth, Settings.UndistortionVectors, new MaxColor());
		}

		Bitmap MultiplyMask(Bitmap bitmap, int destWidth, System.Windows.Vector[] arr, IWebLane[] lanes)
		{

			// Lane multiplication always uses MaxColor, whatever merger the caller of the bitmap
			// methods chose.
			MaxColor merger = new MaxColor();

			if (destWidth <= 0)
				destWidth = bitmap.Width;

			// calibration data ok?
			if (Settings is DistortionCalibration6Settings distortionSettings
				&& (int) distortionSettings.CalibrationBitmapWidth != bitmap.Width)
			{
				logger.Warn("Reference bitmap width was changed since calibration. Invalidate PDF calibration.");
				distortionSettings.CalibrationDate = DateTime.MaxValue;
			}

			// Mirroring performed on webviewing
			if (m_WebViewingSetting.MirrorLeftRight)
				arr = MirrorLeftRight(arr);

			return DistortedLaneMultiplication(bitmap, destWidth, arr, merger, lanes);
		}

		/// <summary>
		/// Returns width + 1 entries so that destination column x covers the source span from entry
		/// x to entry x + 1. Values are clamped to [0, width] of the destination. For example,
		/// width 4 with a table mapping i to 2i gives 0, 2, 4, 4, 4.
		/// </summary>
		static double[] GetInterpolatedValues(int width, Vector[] table)
		{
			// Each entry (i-th item) in the array contains the float value representing 
			// the coordinate of the symlog pixels position; the arry index (i-th item)
			// represents the coordinate of distorted pixel position.
			var undistortedCenteresF = new double[width + 1];
			for (int i = 0; i <= width; ++i)
			{
				undistortedCenteresF[i] = Math.Max(0, Math.Min(LinearInterpolation.LinearInterpolate(i, table), width));
			}

			return undistortedCenteresF;
		}

		/// <summary>Distort a bitmap into a new bitmap of the destination width. </summary>
		Bitmap Distort(Bitmap bitmap, int destWidth, System.Windows.Vector[] unDistortionArray, IColorMerger merger)
		{
			// A 32-bit format lets the pixel loop write each pixel as one int. If distortion
			// fails, the partly written result is still returned after the warning.
			var result      = new Bitmap(destWidth, bitmap.Height, PixelFormat.Format32bppRgb);
			var destImage   = new Brilato.Core.ImageProcessing.Image(result, "temp");
			var sourceImage = new Brilato.Core.ImageProcessing.Image(bitmap, "temp");
			using (var src = new ImagePointer(sourceImage))
			using (var dest = new ImagePointer(destImage))
			{
				if (!Distort(src, dest, bitmap.Size, destWidth, unDistortionArray, merger))
					logger.Warn("Error distorting {0} to {1}", sourceImage, destImage);
				return result;
			}
		}

		/// <summary>Distort a bitmap and repeat its content over all lanes on a white background. </summary>
		Bitmap DistortedLaneMultiplication(Bitmap bitmap, int destWidth, System.Windows.Vector[] unDistortionArray, IColorMerger merger, IWebLane[] lanes)
		{
			// Uses the source width rather than destWidth and is filled with white, so pixels
			// outside the written lane range stay white.
			var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
			using (var graphics = Graphics.FromImage(result))
			using (var brush = new SolidBrush(Color.White))
			{
				graphics.FillRectangle(brush, 0, 0, result.Width, result.Height);
			}

			var destImage   = new Brilato.Core.ImageProcessing.Image(result, "temp");
			var sourceImage = new Brilato.Core.ImageProcessing.Image(bitmap, "temp");
			using (var src = new ImagePointer(sourceImage))
			using (var dest = new ImagePointer(destImage))
			{
				if (!DistortLaneMultiplied(src, dest, bitmap.Size, destWidth, unDistortionArray, merger, lanes))
					logger.Warn("Error distorting {0} to {1}", sourceImage, destImage);
				return result;
			}
		}

		/// <summary>Mirror the distortion.
		/// Mirroring is required to present the image mirrored. </summary>
		/// <param name="distortionArray">A distortion vector array. </param>
		/// <returns>The mirrored vector array. </returns>
		System.Windows.Vector[] MirrorLeftRight(System.Windows.Vector[] distortionArray)
		{
			// Each entry becomes last minus the entry at the reversed index, in both X and Y. For
			// example, X values 0, 3, 10 become 10, 7, 0 taken from the reversed order: 0, 7, 10.
			// An empty array returns an empty array.
			var mirrored = new System.Windows.Vector[distortionArray.Length];
			for (int i = 0; i < mirrored.Length; ++i)
			{
				mirrored[i].X = distortionArray[mirrored.Length - 1].X - distortionArray[mirrored.Length - 1 - i].X;
				mirrored[i].Y = distortionArray[mirrored.Length - 1].Y - distortionArray[mirrored.Length - 1 - i].Y;
			}
			return mirrored;
		}

		System.Windows.Vector[] GetRotatationCorrectedPositions()
		{
			// Used only by the millimetre conversions.
			var arr = Settings.PositionVectors;
			if (m_WebViewingSetting.MirrorLeftRight)
			{
				var mirrored = new System.Windows.Vector[arr.Length];
				for (int i = 0; i < mirrored.Length; ++i)
				{
					// Only X is reflected. Y is taken from the same reversed index, so each
					// millimetre value stays paired with its reflected pixel.
					mirrored[i].X = arr[arr.Length - 1].X - arr[mirrored.Length - 1 - i].X;
					mirrored[i].Y = Settings.PositionVectors[mirrored.Length - 1 - i].Y;
				}

				return mirrored;
			}

			return Settings.PositionVectors;
		}

		#region IDistortionService
		public double GetAbsolutePositionInsideMM(double posPX)
		{
			var arr = GetRotatationCorrectedPositions();
			// Shifts by HShift, interpolates pixel to millimetre, then scales by
			// CompensationFactor. With MeasureFromFront, the value is measured from the other
			// side; for example, width 1000, wall 5 and res 200 give 1000 − 10 − 200 = 790.
			var res = LinearInterpolation.LinearInterpolate(posPX + m_distortionOffsetSettings.HShift, arr) * m_distortionOffsetSettings.CompensationFactor;
			return m_distortionOffsetSettings.MeasureFromFront ? m_distortionOffsetSettings.TubeScanWidthMM - 2 * m_distortionOffsetSettings.SledWallThicknessMM - res : res;
		}

		public double GetAbsolutePositionInsidePX(double posMM)
		{
			// Undoes the compensation scaling first, then the front measurement, before
			// interpolating.
			posMM /= m_distortionOffsetSettings.CompensationFactor;

			// Swaps X and Y and sorts by millimetre value, so millimetre positions can be
			// interpolated into pixels.
			var arr = GetRotatationCorrectedPositions().Select(v => new Vector(v.Y, v.X)).OrderBy(v => v.X).ToArray();

			if (m_distortionOffsetSettings.MeasureFromFront)
				posMM = m_distortionOffsetSettings.TubeScanWidthMM - 2 * m_distortionOffsetSettings.SledWallThicknessMM - posMM;

			var result = LinearInterpolation.LinearInterpolate(posMM, arr);

			// Clamps to [0, DistortedWidth − 1]. For example, with DistortedWidth 4096 a result of
			// 5000 returns 4095.
			if (result < 0)
				return 0;
			if (result >= Settings.DistortedWidth)
				return Settings.DistortedWidth - 1;
			return result;
		}

		public double GetAbsolutePositionOutsideMM(double posPX)
		{
			// Adds the wall thickness plus the installation and web offsets to the inside
			// position.
			return GetAbsolutePositionInsideMM(posPX) + m_distortionOffsetSettings.SledWallThicknessMM + m_distortionOffsetSettings.InstallationOffsetMM + m_distortionOffsetSettings.WebOffsetMM;
		}

		public double GetAbsolutePositionOutsidePX(double posMM)
		{
			// Subtracts the same three offsets that GetAbsolutePositionOutsideMM adds, then
			// converts as an inside position.
			posMM -= m_distortionOffsetSettings.SledWallThicknessMM + m_distortionOffsetSettings.InstallationOffsetMM + m_distortionOffsetSettings.WebOffsetMM;
			return GetAbsolutePositionInsidePX(posMM);
		}

		public double DeviceMiddlePX => GetAbsolutePositionOutsidePX(m_distortionOffsetSettings.TubeScanWidthMM /2);
		public double DeviceMiddleMM => m_distortionOffsetSettings.TubeScanWidthMM / 2;

		/// <summary>
		/// Half the used pixel count as a double. For example, 4096 used pixels give 2048.0.
		/// </summary>
		public double CameraMiddlePX => m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels / 2.0;
		public double CameraMiddleMM => GetAbsolutePositionOutsideMM(CameraMiddlePX);

		/// <summary>
		/// True when millimetre values increase from pixel 0 to the last used pixel.
		/// </summary>
		public bool EquallyOriented => GetAbsolutePositionOutsideMM(0) < GetAbsolutePositionOutsideMM(m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels);

		#endregion

		public interface IColorMerger
		{
			/// <summary>
			/// A merger is Reset once per destination pixel, fed each covered source pixel with its
			/// coverage weight, then read with ToColor.
			/// </summary>
			Color ToColor();
			void Add(Color c, double weight);
			void Reset();
		}

		#endregion

		class WeightedColor : IColorMerger
		{
			/// <summary>
			/// Running weighted channel sums, plus the total weight W used to divide them.
			/// </summary>
			double A, R, G, B, W;
			int count;

			public void Reset()
			{
				A = R = G = B = W = 0.0;
				count = 0;
			}

			public Color ToColor()
			{
				// Computes the weighted mean with +0.5 rounding. For example, R=200 at weight 0.25
				// and R=100 at weight 1.0 give 150 / 1.25 = 120. The callers wrap this call in a
				// try and write a fallback pixel when it throws.
				return Color.FromArgb((int)(A / W + 0.5), (int)(R / W + 0.5), (int)(G / W + 0.5), (int)(B / W + 0.5));
			}

			public void Add(Color c, double weight)
			{
				++count;
				W += weight;

				A += weight * c.A;
				R += weight * c.R;
				G += weight * c.G;
				B += weight * c.B;
			}

			public override string ToString()
			{
				return $"Components={count}, Weight={W}, A={A}, R={R}, G={G}, B={B}";
			}
		}

		class MaxColor : IColorMerger
		{
			/// <summary>
			/// Starting at −1 lets the first Add win even when its weight is 0. Equal weights keep
			/// the earlier color.
			/// </summary>
			double W = -1.0;
			byte   A, R, G, B;
			int    count;

			public void Add(Color c, double weight)
			{
				++count;
				if (weight > W)
				{
					W = weight;
					A = c.A;
					R = c.R;
					G = c.G;
					B = c.B;
				}
			}

			public Color ToColor()
			{
				// Without any Add call, this returns the all-zero color.
				return Color.FromArgb(A, R, G, B);
			}

			public void Reset()
			{
				W = -1.0;
				A = R = G = B = 0;
				count = 0;
			}

			public override string ToString()
			{
				return $"Components={count}, Weight={W}, A={A}, R={R}, G={G}, B={B}";
			}
		}

		/// <summary>Distort via undistortion matrix. </summary>
		/// <param name="src">The src. </param>
		/// <param name="dest">The dest. </param>
		[HandleProcessCorruptedStateExceptions]
		public static unsafe bool Distort(ImagePointer src, ImagePointer dest, Size sourceSize, int destWidth, System.Windows.Vector[] undistortionArray, IColorMerger merger)
		{
			// For each destination column, the span runs from pos0 to pos1. The first source pixel
			// gets weight 1 − frac(pos0), inner pixels get 1 and the last gets frac(pos1). For
			// example, pos0 2.3 and pos1 4.6 give pixel 2 at 0.7, pixel 3 at 1 and pixel 4 at 0.6.
			int height      = sourceSize.Height;
			int sourceWidth = sourceSize.Width;
			// cast for efficiency
			byte* destAddress        = dest.GetLocationPointer(new Point(0, 0));
			// The number of bytes between the last written pixel of a row and the start of the
			// next row.
			int   destLineIncrement  = dest.ImageStride - destWidth * dest.BytesPerPixel;

			// interpolate undistortion vectors in for full image width
			double[] distortionCenteres = GetInterpolatedValues(destWidth, undistortionArray); // undistortionCenteresF[x] hold source X position corresponding to destination X position x.

			// Limits warnings to the first row that fails, while still logging every failure
			// within that row.
			int errorLine = -1;

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < destWidth; ++x)
				{
					try
					{
						var    pos0 = distortionCenteres[x];
						var    pos1 = distortionCenteres[x + 1];
						int    From = (int)Math.Truncate(pos0);
						double WFrom = 1.0 - (pos0 - From);
						int    Til = (int)Math.Truncate(pos1);
						double WTil = pos1 - Til;
						// The source pointer is computed once per destination pixel, then advanced
						// one pixel at a time through the span.
						byte* sourceAddress = src.GetLocationPointer(new Point(From, y));

						// When the whole span lies inside a single source pixel, that pixel is
						// copied directly without going through the merger. A span clamped onto
						// the right edge copies the last pixel of the row.
						if (From == Til)
							*(int*)destAddress = *(int*)src.GetLocationPointer(new Point(Math.Min(From, sourceWidth - 1), y));
						else
						{
							merger.Reset();
							for (int xx = From; xx <= Til; ++xx)
							{
								if (xx == From)
									merger.Add(Color.FromArgb(*(int*)sourceAddress), WFrom);
								else if (xx == Til)
								{
									// Skips the end pixel when the span was clamped onto the right
									// edge, where Til equals the source width.
									if (Til < sourceWidth)
										merger.Add(Color.FromArgb(*(int*)sourceAddress), WTil);
								}
								else
									merger.Add(Color.FromArgb(*(int*)sourceAddress), 1.0);

								sourceAddress += src.BytesPerPixel;
							}

							try
							{
								*(int*)destAddress = merger.ToColor().ToArgb();
							}
							catch (Exception ex)
							{
								// The fallback pixel is white with alpha 0.
								if (errorLine < 0 || errorLine == y)
								{
									errorLine = y;
									logger.Warn(ex, "Error interpolating color {0}: dest(x,y)=({1},{2}), srcXfrom={3}, srcXto={4}", merger.ToString(), x, y, pos0, pos1);
								}
								*(int*)destAddress = Color.FromArgb(0, Color.White).ToArgb();
							}
						}
					}
					catch (AccessViolationException ex)
					{
						// something not calculated properly when ga;oping is enabled
						logger.Warn(ex, "Error distorting image: x: {0}, y: {1}, width: {2}, height {3}, destWidth: {4}", x, y, sourceSize.Width, sourceSize.Height, destWidth);
						// HandleProcessCorruptedStateExceptions lets this catch receive
						// AccessViolationException on .NET Framework. Returning false leaves the
						// rest of the destination unwritten.
						return false;
					}

					destAddress += dest.BytesPerPixel;
				}

				destAddress += destLineIncrement;
			}

			return true;
		}

		/// <summary>Distort via undistortion matrix. </summary>
		/// <param name="src">The src. </param>
		/// <param name="dest">The dest. </param>
		[HandleProcessCorruptedStateExceptions]
		public static unsafe bool DistortLaneMultiplied(ImagePointer src, ImagePointer dest, Size sourceSize, int destWidth, System.Windows.Vector[] undistortionArray, IColorMerger merger, IWebLane[] lanes)
		{
			// The same span merging as Distort, but each merged color is repeated across every
			// lane instead of being written once.
			int height      = sourceSize.Height;
			int sourceWidth = sourceSize.Width;
			// cast for efficiency
			byte* byteAddress = dest.GetLocationPointer(new Point(0, 0));
			int* destAddress = (int*)byteAddress;
			// The destination is addressed as int pixels, so this is the stride in pixels. It
			// serves both as the row step and as the row length in multiplyColorInLane.
			int   destLineIncrement  = dest.ImageStride / dest.BytesPerPixel;

			// interpolate undistortion vectors in for full image width
			double[] distortionCenteres = GetInterpolatedValues(destWidth, undistortionArray); // undistortionCenteresF[x] hold source X position corresponding to destination X position x.

			// Lane boundaries are mapped into source space and swapped if needed so that minLeft ≤
			// maxRight.
			double minLeft = distortionCenteres[lanes.GetLeftInspectionLaneBoundary()];
			double maxRight = distortionCenteres[lanes.GetRightInspectionLaneBoundary()];
			if (maxRight < minLeft)
			{
				double init = minLeft;
				minLeft = maxRight;
				maxRight = init;
			}

			// The lane period in source pixels comes from lane 0, or from lane 1 when there are
			// three or more lanes.
			int laneWidth = (int)Math.Round(Math.Abs((distortionCenteres[lanes[0].LeftCam]) - (distortionCenteres[lanes[0].RightCam])));
			if (lanes.Length >= 3)
				laneWidth = (int)Math.Round(Math.Abs((distortionCenteres[lanes[1].LeftCam]) - (distortionCenteres[lanes[1].RightCam])));

			int errorLine = -1;
			for (int y = 0; y < height; y++)
			{
				for (int destX = 0, camX = 0; destX < destWidth; ++destX, camX++)
				{
					try
					{
						// camX always equals destX, so a destination column is compared with
						// source-space bounds.
						if (camX < minLeft || camX > maxRight)
							continue;

						var pos0 = distortionCenteres[destX];
						var pos1 = distortionCenteres[destX + 1];
						int From = (int)Math.Truncate(pos0);
						double WFrom = 1.0 - (pos0 - From);
						int Til = (int)Math.Truncate(pos1);
						double WTil = pos1 - Til;
						byte* sourceAddress = src.GetLocationPointer(new Point(From, y));

						if (From == Til)
							multiplyColorInLane(camX, *(int*)src.GetLocationPointer(new Point(Math.Min(From, sourceWidth - 1), y)));
						else
						{
							merger.Reset();
							for (int xx = From; xx <= Til; ++xx)                                     // Each Pixel resulting from the Undistortion of the current Pixel is aggregated into one value.
							{
								if (xx == From)
									merger.Add(Color.FromArgb(*(int*)sourceAddress), WFrom);
								else if (xx == Til)
								{
									if (Til < sourceWidth)
										merger.Add(Color.FromArgb(*(int*)sourceAddress), WTil);
								}
								else
									merger.Add(Color.FromArgb(*(int*)sourceAddress), 1.0);

								sourceAddress += src.BytesPerPixel;
							}

							try
							{
								multiplyColorInLane(camX, merger.ToColor().ToArgb());
							}
							catch (Exception ex)
							{
								if (errorLine < 0 || errorLine == y)
								{
									errorLine = y;
									logger.Warn(ex, "Error interpolating color {0}: dest(x,y)=({1},{2}), srcXfrom={3}, srcXto={4}", merger.ToString(), destX, y, pos0, pos1);
								}
								// -1 is opaque white, the background colour, so the fallback
								// writes nothing.
								multiplyColorInLane(camX, -1);
							}
						}
					}
					catch (AccessViolationException ex)
					{
						// something not calculated properly when ga;oping is enabled
						logger.Warn(ex, "Error distorting image: x: {0}, y: {1}, width: {2}, height {3}, destWidth: {4}", destX, y, sourceSize.Width, sourceSize.Height, destWidth);
						return false;
					}
				}
				destAddress += destLineIncrement;
			}
			return true;

			// Reduces x to its remainder modulo laneWidth by repeated subtraction, then writes the
			// color every laneWidth pixels inside [minLeft, maxRight]. For example, laneWidth 100
			// and x 250 write at 50, 150, 250 and so on. A merged opaque white (-1) is skipped
			// because the background is already white.
			void multiplyColorInLane(int destX, int color)
			{
				if (color == -1)
					return;

				int realX = destX;
				while (realX - laneWidth >= 0)
					realX -= laneWidth;

				while (realX < destLineIncrement)
				{
					if (realX >= minLeft && realX <= maxRight)
					{ 
						destAddress[realX] = color;
					}
					realX += laneWidth;
				}
			}
		}
	}
}
