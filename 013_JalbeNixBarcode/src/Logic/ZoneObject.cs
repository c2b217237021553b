/*
 * Ties one barcode zone on the reference image to a reader and an evaluation strategy. A reference
 * pass crops the zone into a grayscale image, builds a new reader and decodes the crop. It writes
 * the detected data, grading, sizes and angle back to ZoneData, and initialises the strategy with
 * the reference text. ProcessLive converts the matching region of a live frame into the same
 * grayscale buffer, decodes it with the stored reader and lets the strategy judge it. Changes to
 * ZoneData or to the global settings update the reader and mostly rerun the reference pass, and
 * Release unhooks those handlers.
 */
using AuxiliaryFunctions.UI;
using Brilato.Core.ImageProcessing;
using Brilato.Core.VDPEmulation;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Data;
using JalbeNix.Barcode.UI;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using JalbeNix.Lanes;
using JalbeNix.MxLib;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Windows;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.VariableData;
using ImageUI.WpfControls;
using System.Drawing;
using Brilato.Core;
using System.Drawing.Imaging;
using Image = Brilato.Core.ImageProcessing.Image;
using Size = System.Drawing.Size;

namespace JalbeNix.Barcode.Logic {
	public class ZoneObject : ZoneObjectBase {
		/// <summary>
		/// Null until the first reference pass; while it is null, both change handlers return at
		/// once.
		/// </summary>
		private IBarcodeReader m_reader;

		/// <summary>
		/// Grayscale crop of the roi, shared by reference and live decoding.
		/// </summary>
		private Image m_referenceImageGray;

		/// <summary>
		/// Set while CreateImageProcessingObject writes BarcodeType and RotationDegrees back to
		/// ZoneData, so those change events don't start another reference pass.
		/// </summary>
		private bool m_suppressProcessOnZoneDataChanged;

		internal IBarcodeZoneData ZoneData { get; } = new BarcodeZoneDataViewModel();

		/// <summary>
		/// UIZone must be assigned before NewFromReference, because that method reads its bounding
		/// box. Auto-detection stays suppressed here.
		/// </summary>
		public ZoneObject(BarcodeZone zone, BarcodeZoneData zoneData, WpfImage reference) {
			Initialize(reference, null, zoneData);
			UIZone = zone;
			UIZone.SideMarkerOrientation = FromDegrees(zoneData.RotationDegrees);
			NewFromReference();
		}

		/// <summary>
		/// Without a UIZone, the stored rectangle is processed with auto-detection suppressed, and
		/// label updates are skipped.
		/// </summary>
		public ZoneObject(WpfImage reference, WpfImage referenceCalibrated, BarcodeZoneData zoneData) {
			Initialize(reference, referenceCalibrated, zoneData);
			ProcessReference(ZoneData.ZoneRectangle.ToGdiRectangle(), true);
		}

		public IBarcodeInspectionResult ReferenceResult { get; private set; }

		public BarcodeService Service => ServiceRegistry.ServiceAccess.BarcodeService as BarcodeService;

		internal BarcodeZone UIZone { get; set; }

		private static BarcodeSystemSettings Settings => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Barcode] as BarcodeSystemSettings;

		public TubeContracts.Inspection.LaneImageMask LanesMask { get; internal set; }

		/// <summary>
		/// When the service is rotated, the roi is mirrored by 180 degrees within the reference
		/// image bounds.
		/// </summary>
		public Rectangle InspectionRect {
			get {
				if (Service.Rotated && m_referenceImage != null) {
					return m_roi.RotateInImage180(m_referenceImage.Width, m_referenceImage.Height);
				}

				return m_roi;
			}
		}

		public void NewFromReference(bool suppressAutoDetect = true) {
			ProcessReference(UIZone.BoundingBox.Value.ToGdiRectangle(), suppressAutoDetect);
		}

		public void UpdateZoneData() {
			ZoneData.ZoneRectangleCalibrated = UIZone.BoundingBox.Value;
			ZoneData.ZoneDataString = string.IsNullOrEmpty(UIZone.LabelData) ? "" : UIZone.LabelData;
		}

		/// <summary>
		/// Releases the old reader first, then decodes the locked grayscale crop with a new one.
		/// Auto-detection runs only when the setting is on and not suppressed. If it fails,
		/// BarcodeType becomes "Unknown" and the detected data and grading are cleared.
		/// </summary>
		public void CreateImageProcessingObject(bool suppressAutoDetect = false) {
			ReleaseReader();
			IBarcodeReader newReader = CreateReader();
			IBarcodeInspectionResult result = new BarcodeInspectionResult();
			result.InspectedRect = InspectionRect;
			result.LaneMask = MaskExtensions.ImageMaskFromRectangle(InspectionRect);
			BitmapData dataPointer = m_referenceImageGray.Lock();
			bool autoDetectFailed = false;
			newReader.SetDecodingImageInfo(dataPointer.Width, dataPointer.Height, dataPointer.Stride, dataPointer.Scan0);
			if (Settings.AutoDetectBarcodeType && !suppressAutoDetect) {
				autoDetectFailed = !newReader.DetectSetBarcodeInfo(ref result);
			}
			newReader.Process(ref result);
			m_referenceImageGray.Unlock(dataPointer);
			// Runs after decoding and may switch grading off for later passes.
			CheckAngle(result.Angle);
			DetectionLogicError delError = new DetectionLogicError();
			if (UIZone != null) {
				string dataString = result.Data;
				// The label shows grading in brackets only when data was read and grading is
				// enabled.
				if (!string.IsNullOrEmpty(dataString) && ZoneData.IsGradingEnabled) {
					dataString += " [" + result.GradingResult + "]";
				}

				UIZone.LabelData = dataString;
				ZoneData.DetectedAngle = result.Angle;
				ZoneData.DetectedData = result.Data;
				ZoneData.DetectedGrading = result.GradingResult;
				ZoneData.CellSize = result.CellSize;
				ZoneData.ApertureSize = result.ApertureSize;
				ZoneData.GridSize = new System.Windows.Size(result.GridSizeX, result.GridSizeY);
				ZoneData.BarcodeSize = new System.Windows.Size(result.BarcodeWidth, result.BarcodeHeight);
				ZoneData.Is1DBarcode = result.Is1DBarcode;
			}

			// The strategy is created once from the factory entry for EvaluationLogic. Later
			// passes reuse it and only reinitialise it.
			if (CurrentEvaluationStrategy == null) {
				CurrentEvaluationStrategy = s_evaluatorFactory[ZoneData.EvaluationLogic]();
			}

			CurrentEvaluationStrategy.Initialize(result.Data, Settings.NumberOfRepeatsToSkipAfterResume, out delError);
			// Initialisation errors are ORed into the reference defect code, so they appear beside
			// the reader's errors.
			result.DefectCode |= (BarcodeDetectionErrorId)delError;
			ReferenceResult = result;
			m_reader = newReader;
			m_suppressProcessOnZoneDataChanged = true;
			if (autoDetectFailed) {
				ZoneData.BarcodeType = "Unknown";
				ZoneData.DetectedGrading = "";
				ZoneData.DetectedData = "";
			} else {
				ZoneData.BarcodeType = newReader.BarcodeType;
			}

			ZoneData.RotationDegrees = (int)newReader.RotationDegrees;
			m_suppressProcessOnZoneDataChanged = false;
		}

		/// <summary>
		/// The remainder measures how far the angle lies from a multiple of 90. With a maximum of
		/// 5, an angle of 92 gives remainder 2 and is kept, while 45 gives 45 and 45, which
		/// disables grading and sets Tilted. A negative remainder never passes the second test.
		/// Grading is never turned back on here.
		/// </summary>
		private void CheckAngle(double angle) {
			var maxAngleObservation = Settings.MaximumAngleToAllowGrading;
			var remainder = angle % 90;
			if (90 - remainder > maxAngleObservation && remainder > maxAngleObservation) {
				ZoneData.IsGradingEnabled = false;
				ZoneData.Tilted = true;
			}
		}

		public bool ProcessLive(IntPtr liveImagePointer, int regX, bool rotate, int numberOfUnusedPixelsPerLine,
			Size imageSize, long topLine, long rowMask, int repeat, IBarcodeInspectionResult result) {
			m_stopWatch.Restart();
			IResultEvaluationStrategy currentEvaluationStrategy = CurrentEvaluationStrategy;
			// Until the strategy is initialised, the result gets the reference geometry and
			// NoResultAvailable, and the method reports no defect.
			if (!currentEvaluationStrategy.IsInitialized) {
				result.LaneMask = ReferenceResult.LaneMask;
				result.InspectedRect = ReferenceResult.InspectedRect;
				result.ProcessingTime_ms = 0;
				result.DefectCode = BarcodeDetectionErrorId.NoResultAvailable;
				result.Data = string.Empty;
				return false;
			}

			Rectangle roi = m_roi;
			int angle = 0;
			// Padding pixels are excluded, so a rotated roi is mirrored within the used width
			// only.
			int width = imageSize.Width - numberOfUnusedPixelsPerLine;
			if (rotate) {
				roi = m_roi.RotateInImage180(width, imageSize.Height);
				angle = 180;
				// Adds 180 to the zone rotation, wrapping at 360: 270 becomes 90.
				m_reader.RotationDegrees = (ZoneData.RotationDegrees + 180) % 360;
			} else {
				m_reader.RotationDegrees = ZoneData.RotationDegrees;
			}

			result.LaneMask = LanesMask;
			result.InspectedRect = roi;
			// Shifts the roi horizontally by regX and clamps it to the frame width. Top and bottom
			// are not shifted.
			var rect = Rectangle.FromLTRB(Math.Max(0, roi.Left + regX), roi.Top, Math.Min(imageSize.Width, roi.Right + regX), roi.Bottom);
			var bitmapDataGray = m_referenceImageGray.Lock();
			m_fastToGrayConverter.Process(liveImagePointer, new Size(imageSize.Width, imageSize.Height), rect, bitmapDataGray.Scan0,
				bitmapDataGray.Stride, topLine, rowMask, GetConverterChannel(ZoneData.ColorChannel), angle);
			m_reader.Process(ref result);
			m_referenceImageGray.Unlock(bitmapDataGray);
			result.ProcessingTime_ms = m_stopWatch.Elapsed.TotalMilliseconds;
			// The cast requires result to implement IViewableVariableDataInspectionResult,
			// otherwise it throws InvalidCastException.
			bool isDefect = currentEvaluationStrategy.Evaluate(ZoneData, (IViewableVariableDataInspectionResult)result);
			SaveDebugImage("Live", repeat);
			return isDefect;
		}

		/// <summary>
		/// Saving happens only while the saver's DoSave is set, under its lock. The file name ends
		/// with this zone's index.
		/// </summary>
		public void SaveDebugImage(string prefix) {
			DebugImageStorage debugImageControl = Service.DebugImageControl;
			lock (debugImageControl.LockObject) {
				if (!debugImageControl.Saver.DoSave) {
					return;
				}

				debugImageControl.Saver.SaveFromImage(m_referenceImageGray,
					string.Format("{0}GrayScale_{1}.png", prefix, ShapeControl.Instance.GetIndexOfZone(this)));
			}
		}

		/// <summary>
		/// Same as the overload above, with the repeat number placed before the zone index.
		/// </summary>
		public void SaveDebugImage(string prefix, int repeat) {
			DebugImageStorage debugImageControl = Service.DebugImageControl;
			lock (debugImageControl.LockObject) {
				if (!debugImageControl.Saver.DoSave) {
					return;
				}

				debugImageControl.Saver.SaveFromImage(m_referenceImageGray,
					string.Format("{0}GrayScale_{1}_{2}.png", prefix, repeat, ShapeControl.Instance.GetIndexOfZone(this)));
			}
		}

		/// <summary>
		/// A null rect reruns the pass on the current roi.
		/// </summary>
		public void ProcessReference(Rectangle? rect = null, bool suppressAutoDetect = false) {
			var roi = rect ?? m_roi;
			HandleNewRoi(roi);
			CreateImageProcessingObject(suppressAutoDetect);
		}

		public void Release() {
			ZoneData.PropertyChanged -= OnZoneDataPropertyChanged;
			Settings.PropertyChanged -= OnSettingsPropertyChanged;
			ReleaseReader();
		}

		/// <summary>
		/// Release removes exactly the two handlers added here.
		/// </summary>
		protected override void HandleZoneData<T>(T zoneData) {
			ZoneData.Assign(zoneData as BarcodeZoneData);
			ZoneData.PropertyChanged += OnZoneDataPropertyChanged;
			Settings.PropertyChanged += OnSettingsPropertyChanged;
		}

		/// <summary>
		/// Timeout, speed and reporting-method changes update the reader and then reprocess. The
		/// four grading and tilt flags only reprocess, and all other names are ignored. Unlike the
		/// zone handler, this one does not check the suppression flag.
		/// </summary>
		void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (m_reader == null) {
				return;
			}

			var settings = Settings;
			bool processReference = true;
			switch (e.PropertyName) {
				case "ReadTimeout_ms":
					m_reader.ReadTimeout_ms = settings.ReadTimeout_ms;
					break;
				case "DetectionSpeed":
					m_reader.DetectionSpeed = settings.DetectionSpeed;
					break;
				case nameof(BarcodeSystemSettings.BarcodeGradingResultsReportingMethod):
					m_reader.GradingResultsReportingMethod = settings.BarcodeGradingResultsReportingMethod;
					break;
				case nameof(BarcodeSystemSettings.ShowAngle):
				case nameof(BarcodeSystemSettings.EnableIndividualGrade1D):
				case nameof(BarcodeSystemSettings.EnableIndividualGrade2D):
				case nameof(BarcodeSystemSettings.AutoDetectTiltedCodes):
					break;
				default:
					processReference = false;
					break;
			}
			if (processReference) {
				ProcessReference();
			}
		}

		void OnZoneDataPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (m_reader == null) {
				return;
			}

			var zoneData = ZoneData;
			bool processReference = true;
			bool suppressAutoDetect = false;
			switch (e.PropertyName) {
				case "BarcodeType":
					m_reader.BarcodeType = zoneData.BarcodeType;
					suppressAutoDetect = true; // Since we request a specific code, do not perform the auto detection.
					break;
				case "CheckQuietZone":
					m_reader.CheckQuietZone = zoneData.CheckQuietZone;
					break;
				case "IsForegroundDarkOnBright":
					m_reader.IsForegroundDarkOnBright = zoneData.IsForegroundDarkOnBright;
					break;
				case "IsGradingEnabled":
					m_reader.IsGradingEnabled = zoneData.IsGradingEnabled;
					break;
				case "RotationDegrees":
					m_reader.RotationDegrees = zoneData.RotationDegrees;
					if (UIZone != null) {
						UIZone.SideMarkerOrientation = FromDegrees(zoneData.RotationDegrees);
					}

					break;
				case "EvaluationLogic":
					SetCurrentEvaluationStrategy(zoneData);
					break;
				case "IncrementStep":
					var increment = CurrentEvaluationStrategy as IncrementStrategy;
					if (increment != null) {
						increment.Step = zoneData.IncrementStep;
					}

					var incrementAlphaNumeric = CurrentEvaluationStrategy as IncrementAlphaNumericStrategy;
					if (incrementAlphaNumeric != null) {
						incrementAlphaNumeric.Step = zoneData.IncrementStep;
					}

					break;
				case "DecrementStep":
					var decrement = CurrentEvaluationStrategy as DecrementStrategy;
					if (decrement != null) {
						decrement.Step = zoneData.DecrementStep;
					}

					var decrementAlphaNumeric = CurrentEvaluationStrategy as DecrementAlphaNumericStrategy;
					if (decrementAlphaNumeric != null) {
						decrementAlphaNumeric.Step = zoneData.DecrementStep;
					}

					break;
				// Setting Tilted disables grading, and that change triggers its own reprocess, so
				// this case skips one. Clearing Tilted reprocesses.
				case "Tilted":
					if (!zoneData.Tilted) {
						break;
					}

					zoneData.IsGradingEnabled = false;

					processReference = false;
					break;
				case "Alphabet":
					var decrementStrategy = CurrentEvaluationStrategy as DecrementAlphaNumericStrategy;
					if (decrementStrategy != null) {
						decrementStrategy.Alphabet = zoneData.Alphabet;
					}

					var incrementStrategy = CurrentEvaluationStrategy as IncrementAlphaNumericStrategy;
					if (incrementStrategy != null) {
						incrementStrategy.Alphabet = zoneData.Alphabet;
					}

					break;
				// These values are read when the reader or the gray image is rebuilt, so this case
				// only reprocesses.
				case nameof(IBarcodeZoneData.ColorChannel):
				case nameof(IBarcodeZoneData.GradingAcceptanceLevel):
					break;
				default:
					processReference = false;
					break;
			}
			if (processReference && !m_suppressProcessOnZoneDataChanged) {
				ProcessReference(suppressAutoDetect: suppressAutoDetect);
			}
		}

		/// <summary>
		/// s_UseMIL picks OBR, built from the zone and settings values, or else CSVBarcodeReader.
		/// </summary>
		private IBarcodeReader CreateReader() {
			var zoneData = ZoneData;
			var settings = Settings;

			return s_UseMIL ? new OBR(
									settings.ReadTimeout_ms,
									zoneData.IsForegroundDarkOnBright,
									settings.DetectionSpeed,
									zoneData.IsGradingEnabled,
									zoneData.CheckQuietZone,
									zoneData.BarcodeType,
									zoneData.RotationDegrees,
									zoneData.GradingAcceptanceLevel,
									settings.BarcodeGradingResultsReportingMethod,
									settings.SearchAngleToleranceDegrees,
									settings.EnableIndividualGrade1D,
									settings.EnableIndividualGrade2D,
									settings.EnableCheckPosition,
									settings.EnableImprovedRecognition,
									settings.EnableImprovedRecognition,
									false,
									null)
								: new CSVBarcodeReader() as IBarcodeReader;
		}

		/// <summary>
		/// Whether a new gray image is needed is decided before SetValidRoi runs. An existing image
		/// is disposed and reallocated when its size differs from roi.
		/// </summary>
		private void HandleNewRoi(Rectangle roi) {
			bool createGray = m_referenceImageGray == null;
			SetValidRoi(roi);
			if (m_referenceImageGray != null) {
				if (m_referenceImageGray.Width != roi.Width ||
				    m_referenceImageGray.Height != roi.Height) {
					m_referenceImageGray.Dispose();
					createGray = true;
				}
			}

			if (createGray) {
				m_referenceImageGray = new Image(roi.Width, roi.Height, true, "barcode", false, true);
			}

			RoiToGrayScale();
		}

		void RoiToGrayScale() {
			m_referenceImage.Lock();
			var bitmapDataGray = m_referenceImageGray.Lock();
			m_fastToGrayConverter.Process(m_referenceImage.Writeable.BackBuffer, new Size(m_referenceImage.Width, m_referenceImage.Height),
				m_roi, bitmapDataGray.Scan0, bitmapDataGray.Stride, 0, 0xffffffff, GetConverterChannel(ZoneData.ColorChannel), 0);
			m_referenceImage.Unlock();
			m_referenceImageGray.Unlock(bitmapDataGray);
		}

		/// <summary>
		/// Sets the field to null so a later release or handler call sees no reader.
		/// </summary>
		private void ReleaseReader() {
			if (m_reader != null) {
				m_reader.Release();
				m_reader = null;
			}
		}
	}
}
