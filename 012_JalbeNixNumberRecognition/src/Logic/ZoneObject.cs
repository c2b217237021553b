/*
 * Runs OCR for one zone, first on the reference image and then on live images. ProcessReference
 * sets the ROI and converts it into a grayscale buffer. CreateImageProcessingObject then builds a
 * new reader, reads the reference, writes quality figures to ZoneData and initializes the
 * evaluation strategy with the string it read. ProcessLive converts the live ROI into that same
 * grayscale buffer and passes the result through the reader and the strategy. Handlers on ZoneData
 * and the settings push changed values to the reader and usually reprocess the reference; Release
 * detaches them and frees the reader.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using Brilato.Core.ImageProcessing;
using Brilato.Core.VDPEmulation;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.Lanes;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Data;
using JalbeNix.NumberRecognition.Logic;
using JalbeNix.NumberRecognition.UI;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Inspection.VariableData;
using TubeContracts.Resources;

namespace JalbeNix.NumberRecognition.Logic
{
    using MxLib;
    using System.Runtime.CompilerServices;
    using TubeContracts.Inspection.Features;
    using Image = Brilato.Core.ImageProcessing.Image;
    using Rectangle = System.Drawing.Rectangle;


    public class ZoneObject : ZoneObjectBase
    {
        /// <summary>
        /// A tuple of three NaNs used as the "no valid detection" value.
        /// </summary>
        internal static (double Score, double StringAspectRatio, double StringScale) AutoFontSizeDetectionResultInvalid => (double.NaN, double.NaN, double.NaN);
        /// <summary>
        /// Created once; HandleZoneData copies into this instance instead of replacing it, so the
        /// PropertyChanged subscription stays attached to the object in use.
        /// </summary>
        internal NumberRecognitionZoneDataViewModel ZoneData { get; } = new NumberRecognitionZoneDataViewModel();
        private readonly IWebViewingSettings m_WebViewingSetting = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
        private readonly IInspectionService m_inspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;

        /// <summary>
        /// Null until CreateImageProcessingObject finishes; the property getters then return fixed
        /// defaults, and the setters and change handlers do nothing.
        /// </summary>
        private INumberRecognition m_reader;
        /// <summary>
        /// A grayscale copy of the ROI only, sized to m_roi; the reader reads its memory through
        /// the pointer given in SetDecodingImageInfo.
        /// </summary>
        private Image m_referenceImageGray;

        public ZoneObject(
            NumberRecognitionZone zone
            , NumberRecognitionZoneData zoneData
            , WpfImage reference)
        {
            // Zone data is loaded before UIZone is set, and UIZone must be set before
            // NewFromReference, which reads its bounding box.
            this.Initialize(reference, null, zoneData);
            UIZone = zone;
            UIZone.SideMarkerOrientation = FromDegrees(zoneData.RotationDegrees);
            NewFromReference();
        }   // ZoneObject

        public ZoneObject(WpfImage reference, WpfImage referenceCalibrated, NumberRecognitionZoneData zoneData)
        {
            this.Initialize(reference, referenceCalibrated, zoneData);
            // Used when there is no UI zone; the ROI comes from the stored ZoneRectangle.
            ProcessReference(ZoneData.ZoneRectangle.ToGdiRectangle());
        }   // ZoneObject

        public NumberRecognitionService Service => ServiceAccess.NumberRecognitionService as NumberRecognitionService;
        public NumberRecognitionResult ReferenceResult { get; private set; }
        internal NumberRecognitionZone UIZone { get; set; }
        internal bool ForceAutoFontSizeDetection { get; set; }

        private NumberRecognitionSystemSettings Settings => ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
        /// <summary>
        /// A custom setup counts only while its configuration file exists on disk.
        /// </summary>
        private bool IsCustomSetup => ZoneData.UseCustomSetup && File.Exists(ZoneData.CustomConfigurationFile);
        /// <summary>
        /// A custom file with the ".mfo" extension makes CreateReader choose OcrReader.
        /// </summary>
        private bool IsOcrReaderConfig => IsCustomSetup && Path.GetExtension(ZoneData.CustomConfigurationFile) == ".mfo";

        public LaneImageMask LanesMask { get; internal set; } = default;
        public double AspectRatioMinFactor
        {
            // Without a reader this reports 0.9, and the setter below drops the value.
            get => m_reader is null ? 0.9 : m_reader.StringAspectRatioMinFactor;
            set { if (m_reader != null) m_reader.StringAspectRatioMinFactor = value; }
        }   // AspectRatioMinFactor

        public double AspectRatioMaxFactor
        {
            get => m_reader is null ? 1.1 : m_reader.StringAspectRatioMaxFactor;
            set { if (m_reader != null) m_reader.StringAspectRatioMaxFactor = value; }
        }   // AspectRatioMaxFactor

        public int NumberOfCharacters
        {
            // The getter reports StringSizeMax, or 100 without a reader; the setter puts the same
            // value in min and max, which asks for an exact length.
            get => m_reader is null ? 100 : m_reader.StringSizeMax;
            set
            {
                if (m_reader != null)
                {
                    m_reader.StringSizeMin = value;
                    m_reader.StringSizeMax = value;
                }
            }
        }   // NumberOfCharacters

        public Rectangle InspectionRect
        {
            get
            {
                // When the service is rotated, the ROI is mirrored by 180 degrees within the
                // reference image size.
                return (Service.Rotated && m_referenceImage != null) ? m_roi.RotateInImage180(m_referenceImage.Width, m_referenceImage.Height) : m_roi;
            }
        }   // InspectionRect

        public void NewFromReference()
        {
            ProcessReference(UIZone.BoundingBox.Value.ToGdiRectangle());
        }   // NewFromReference

        public void UpdateZoneData()
        {
            ZoneData.ZoneRectangleCalibrated = UIZone.BoundingBox.Value;
            ZoneData.ZoneDataString = string.IsNullOrEmpty(UIZone.LabelData) ? "" : UIZone.LabelData;
            // The custom setup is switched off when its file has gone missing.
            if (ZoneData.UseCustomSetup && !File.Exists(ZoneData.CustomConfigurationFile))
                ZoneData.UseCustomSetup = false;
        }   // UpdateZoneData

        /// <summary>
        /// While this is set, ProcessReference does nothing; it is raised only around the FontSize
        /// write-back in CreateImageProcessingObject.
        /// </summary>
        private bool m_suppressProcessReference;

        public void CreateImageProcessingObject()
        {
            // The old reader is released before a new one is created; m_reader stays null
            // until the final assignment below.
            ReleaseReader();

            // force factory to create new reader since it also sets FontSize
            var reader = CreateReader();

            // InspectionRect is used, so the reference result carries rotated coordinates when the
            // service is rotated.
            var result = new NumberRecognitionResult()
            {
                InspectedRect = InspectionRect,
                LaneMask = MaskExtensions.ImageMaskFromRectangle(InspectionRect)
            };

            var resultIfce = (INumberRecognitionResult)result;

            // The gray buffer stays locked during the whole read, because the reader works
            // directly on its memory.
            var bd = m_referenceImageGray.Lock();
            var sz = new Size(m_referenceImageGray.Width, m_referenceImageGray.Height);
            SetDecodingImageInfo(reader, bd);

            if (IsCustomSetup)
            {
                // A custom setup is only read; no quality figures are written back to ZoneData.
                reader.Process(ref resultIfce);
            }
            else
            {   // normal reader parameterization
                if (ForceAutoFontSizeDetection)
                {
                    // Auto detection is a one-shot request: the flag is cleared before use, and
                    // the font size that was found is written back to ZoneData.
                    ForceAutoFontSizeDetection = false;
                    reader.FindSetBestFontSize(ref resultIfce);
                    this.m_suppressProcessReference = true;
                    ZoneData.FontSize = reader.FontSize;
                    this.m_suppressProcessReference = false;
                    reader.Process(ref resultIfce);
                }
                else
                    reader.ProcessAndInitilize(ref resultIfce, ZoneData.FontSize);
                ZoneData.QualityScore = reader.Score;
                ZoneData.StringAspectRatio = reader.StringAspectRatio;
                ZoneData.StringScaling = reader.StringScale;
                ZoneData.Score = (reader.Score, reader.StringAspectRatio, reader.StringScale);
                // A null Data records a length of 1, and an empty string records 0.
                ZoneData.DetectedLength = resultIfce.Data == null ? 1 : resultIfce.Data.Length;
                ZoneData.DetectedData = resultIfce.Data;
            }

            m_referenceImageGray.Unlock(bd);

            if (this.UIZone != null)
                this.UIZone.LabelData = resultIfce.Data;

            // The strategy is created from the factory only when none exists yet; later changes go
            // through SetCurrentEvaluationStrategy in the ZoneData handler.
            if (CurrentEvaluationStrategy == null)
                CurrentEvaluationStrategy = s_evaluatorFactory[ZoneData.EvaluationLogic].Invoke();

            DetectionLogicError dle = default;
            CurrentEvaluationStrategy.Initialize(resultIfce.Data, Settings.NumberOfRepeatsToSkipAfterResume, out dle);
            // The strategy's initialization error is merged into the same code; ResolveOcrError
            // and DefectDescription read it back from there as a DetectionLogicError.
            resultIfce.DefectCode |= (NumberRecognitionErrorId)dle;
            ReferenceResult = result;

            // The new reader is published last, so the change handlers see null and return early
            // while it is being built.
            m_reader = reader;
        }   // CreateImageProcessingObject

        private bool m_doUpdateDecodingImageInfo;
        public void UpdateDecodingImageInfo()
        {
            // This only sets a flag; the reader is updated on the next ProcessLive, while the gray
            // buffer is locked.
            m_doUpdateDecodingImageInfo = true;
        }   // UpdateDecodingImageInfo

        private void SetDecodingImageInfo(INumberRecognition reader, BitmapData bd)
        {
            // The rotation flag is true only when inspection is enabled and the web-viewing
            // live-image rotation is set.
            reader.SetDecodingImageInfo(bd.Width, bd.Height, bd.Stride, bd.Scan0,
                m_inspectionService.InspectionEnabled && m_WebViewingSetting.RotateLiveImage);
        }   // SetDecodingImageInfo

        private WpfImage CreateResultStringImage()
        {
            // Returns null when any input is missing, when the ROI has zero size, or when the
            // reference result is a read failure.
            if (m_referenceImage == null || m_reader == null || ReferenceResult == null || CanNotShowResultString(ReferenceResult) || m_roi.Width == 0 || m_roi.Height == 0)
                return null;
            // The color reference is cropped to the ROI, the reader draws its string into that
            // crop's back buffer, and alpha is then forced to opaque.
            var result = m_referenceImage.Crop(m_roi.X, m_roi.Y, m_roi.Width, m_roi.Height);
            result.Lock();
            m_reader.DrawString(result.Writeable.BackBuffer, result.Width, result.Height, Settings.ResultStringColor.ToGdiColor());
            result.Unlock();
            result.SetAlpha(255);
            return result;
        }   // CreateResultStringImage

        /// <summary>
        /// Codes above NoError up to Unknown are taken as failures to read, so no
        /// recognized string is drawn; larger codes still show it.
        /// </summary>
        private bool CanNotShowResultString(NumberRecognitionResult result)
        {
            return result.DefectCode > NumberRecognitionErrorId.NoError && result.DefectCode <= NumberRecognitionErrorId.Unknown;
        }   // CanNotShowResultString

        public void DrawResultStringToOverlay(WpfImage overlay)
        {
            try
            {
                if (Settings.ShowResultString)
                {
                    var resultName = CreateResultStringImage();
                    if (resultName != null)
                        overlay.DrawImage(resultName, m_roi);
                }
            }
            catch
            {
                // Any drawing exception turns ShowResultString off in the shared settings, so
                // later calls skip drawing until it is switched on again.
                Settings.ShowResultString = false;
            }
        }   // DrawResultStringToOverlay

        /// <summary>
        /// Returns the evaluation strategy's verdict, and returns false without reading when the
        /// strategy is not initialized.
        /// </summary>
        public bool ProcessLive(IntPtr liveImagePointer, int regX, bool rotate, int numberOfUnusedPixelsPerLine, System.Drawing.Size imageSize, long topLine, long rowMask, int repeat, INumberRecognitionResult result)
        {
            m_stopWatch.Restart();

            var eval = CurrentEvaluationStrategy;
            if (!eval.IsInitialized)
            {
                // The reference rectangle and mask are reused and the not-configured code is set,
                // so the caller still gets a complete result.
                result.InspectedRect = ReferenceResult.InspectedRect;
                result.LaneMask = ReferenceResult.LaneMask;
                result.DefectCode = NumberRecognitionErrorId.OCRProcessNotConfigured;
                result.ProcessingTime_ms = 0;
                result.Data = string.Empty;
                return false;
            }

            var lroi = m_roi;

            var dtheta = (int)m_reader.RotationDegrees;
            // The rotation uses the width without the unused pixels at the end of each line, while
            // the clamp further below uses the full width.
            var iWidth = imageSize.Width - numberOfUnusedPixelsPerLine;

            if (rotate)
            {
                lroi = m_roi.RotateInImage180(iWidth, imageSize.Height);
                // The reader angle flips with the image; for example, 90 becomes 270 and 270
                // becomes 90.
                dtheta = (dtheta + 180) % 360;
            }
            result.LaneMask = this.LanesMask;
            result.InspectedRect = lroi;

            // The ROI is shifted by regX and clamped to the image; for example, Left 10, Right 110
            // and regX -20 give Left 0 and Right 90.
            var rc = Rectangle.FromLTRB(Math.Max(0, lroi.Left + regX), lroi.Top, Math.Min(imageSize.Width, lroi.Right + regX), lroi.Bottom);

            // The live ROI overwrites the same gray buffer the reference used, so the debug image
            // saved below shows the live content.
            var bd = m_referenceImageGray.Lock();
            if (m_doUpdateDecodingImageInfo)
            {
                SetDecodingImageInfo(m_reader, bd);
                m_doUpdateDecodingImageInfo = false;
            }
            // The reference conversion passes 0 and 0xFFFFFFFF for topLine and rowMask; here the
            // caller's values pass through.
            m_fastToGrayConverter.Process(liveImagePointer, new Size(imageSize.Width, imageSize.Height), rc, bd.Scan0, bd.Stride, topLine, rowMask, GetConverterChannel(ZoneData.ColorChannel), dtheta);
            m_reader.Process(ref result);
            m_referenceImageGray.Unlock(bd);

            result.ProcessingTime_ms = m_stopWatch.Elapsed.TotalMilliseconds;
            // The cast throws unless the caller passed a result that also implements
            // IViewableVariableDataInspectionResult, such as ViewableInspectionResult.
            bool isAccepted = eval.Evaluate(ZoneData, (IViewableVariableDataInspectionResult)result);

            SaveDebugImage("Live", repeat);
            return isAccepted;
        }   // ProcessLive

        public void SaveDebugImage(string prefix)
        {
            var dbg = Service.DebugImageControl;
            // DoSave is checked under the debug lock, so the check and the save happen together;
            // the file name carries the zone index.
            lock (dbg.LockObject)
            {
                if (!dbg.Saver.DoSave)
                    return;
                dbg.Saver.SaveFromImage(m_referenceImageGray, $"{prefix}GrayScale_{ShapeControl.Instance.GetIndexOfZone(this)}.png");
            }
        }   // SaveDebugImage

        public void SaveDebugImage(string prefix, int repeat)
        {
            var dbg = Service.DebugImageControl;
            lock (dbg.LockObject)
            {
                if (!dbg.Saver.DoSave)
                    return;
                // This overload also puts the repeat number in the file name.
                dbg.Saver.SaveFromImage(m_referenceImageGray, $"{prefix}GrayScale_{repeat}_{ShapeControl.Instance.GetIndexOfZone(this)}.png");
            }
        }   // SaveDebugImage

        public void ProcessReference(Rectangle? rect = null)
        {
            // When the suppress flag is off, the steps run in order: new ROI and gray buffer, then
            // a rebuilt reader, then a redraw of every zone's result string.
            if (m_suppressProcessReference == false)
            {
                var roi = rect.HasValue ? rect.Value : m_roi;
                HandleNewRoi(roi);
                CreateImageProcessingObject();
                ShapeControl.Instance.DrawResultStrings();
            }
        }   // ProcessReference

        public void Release()
        {
            // Detaches the handlers attached in HandleZoneData, then frees the reader.
            ZoneData.PropertyChanged -= OnZoneDataPropertyChanged;
            Settings.PropertyChanged -= OnSettingsPropertyChanged;
            ReleaseReader();
        }   // Release

        public void ApplyChangedFontCharacters()
        {
			// The reference is reprocessed only when the characters really differ; the
			// FontCharacters change handler deliberately does not reprocess.
			if (m_reader.FontCharacters == ZoneData.FontCharacters)
				return;
			m_reader.FontCharacters = ZoneData.FontCharacters;
			ProcessReference();
		}   // ApplyChangedFontCharacters

		protected override void HandleZoneData<T>(T zoneData)
		{
			// The data is copied into the existing ZoneData before the handlers are attached, so
			// the copy itself triggers no reprocessing.
			ZoneData.Assign(zoneData as NumberRecognitionZoneData);
			ZoneData.PropertyChanged += OnZoneDataPropertyChanged;
			Settings.PropertyChanged += OnSettingsPropertyChanged;
		}   // HandleZoneData

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_reader == null)
                return;
            var settings = Settings;
            var process = true;
            // Only changes to timeout and recognition speed reach the reader and reprocess the
            // reference.
            switch (e.PropertyName)
            {
                case nameof(Settings.ReadTimeout_ms): m_reader.ReadTimeout_ms = settings.ReadTimeout_ms; break;
                case nameof(Settings.RecognitionSpeed): m_reader.RecognitionSpeed = settings.RecognitionSpeed; break;
                default: process = false; break;
            }
            if (process)
                ProcessReference();
        }   // OnSettingsPropertyChanged

        private void OnZoneDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_reader == null)
                return;
            var zoneData = ZoneData;
            var process = true;
            // Most cases push the value to the reader and leave process true; FontCharacters, the
            // aspect ratios and DetectedLength skip reprocessing.
            switch (e.PropertyName)
            {
                case nameof(zoneData.Font): m_reader.Font = zoneData.Font;
                    break;
                case nameof(zoneData.FontSize): m_reader.FontSize = zoneData.FontSize;
                    break;
                case nameof(zoneData.IsForegroundDarkOnBright): m_reader.IsForegroundDarkOnBright = zoneData.IsForegroundDarkOnBright;
                    break;
                case nameof(zoneData.FontCharacters): process = false;
                    break;
                case nameof(zoneData.RotationDegrees): m_reader.RotationDegrees = zoneData.RotationDegrees;
                    if (this.UIZone != null) UIZone.SideMarkerOrientation = FromDegrees(zoneData.RotationDegrees);
                    break;
                case nameof(zoneData.EvaluationLogic): SetCurrentEvaluationStrategy(zoneData);
                    break;
                case nameof(zoneData.IncrementStep):
                    if (CurrentEvaluationStrategy is IncrementStrategy incrementStrategy)
                        incrementStrategy.Step = zoneData.IncrementStep;
                    if (CurrentEvaluationStrategy is IncrementAlphaNumericStrategy incrementAlphaNumericStrategy)
                        incrementAlphaNumericStrategy.Step = zoneData.IncrementStep;
                    break;
                case nameof(zoneData.DecrementStep):
                    if (CurrentEvaluationStrategy is DecrementStrategy decrementStrategy)
                        decrementStrategy.Step = zoneData.DecrementStep;
                    if (CurrentEvaluationStrategy is DecrementAlphaNumericStrategy decrementAlphaNumericStrategy)
                        decrementAlphaNumericStrategy.Step = zoneData.DecrementStep;
                    break;
                case nameof(zoneData.Alphabet):
                    if (CurrentEvaluationStrategy is DecrementAlphaNumericStrategy decrementAlphaStrategy)
                        decrementAlphaStrategy.Alphabet = zoneData.Alphabet;
                    if (CurrentEvaluationStrategy is IncrementAlphaNumericStrategy incrementAlphaStrategy)
                        incrementAlphaStrategy.Alphabet = zoneData.Alphabet;
                    break;
                case nameof(zoneData.UseCustomSetup):
                // The reader is rebuilt here, and because process stays true, ProcessReference
                // rebuilds it once more afterwards.
                case nameof(zoneData.CustomConfigurationFile):
                    CreateImageProcessingObject();
                    break;
                case nameof(zoneData.AspectRatioMinimum):
                    AspectRatioMinFactor = zoneData.AspectRatioMinimum;
                    process = false;
                    break;
                case nameof(zoneData.AspectRatioMaximum):
                    AspectRatioMaxFactor = zoneData.AspectRatioMaximum;
                    process = false;
                    break;
                case nameof(zoneData.DetectedLength):
                    process = false;
                    break;
                // No reader change is needed; reprocessing alone redoes the gray conversion with
                // the new channel.
                case nameof(zoneData.ColorChannel):
                    break;
                default: process = false; break;
            }
            if (process)
            {
                ProcessReference();
                // A FontSize change also notifies ShapeControl after the reprocess.
                if (e.PropertyName == nameof(zoneData.FontSize))
                    ShapeControl.Instance.OnNewFontSizeProcessed();
            }
        }   // OnZoneDataPropertyChanged

        private INumberRecognition CreateReader()
        {
            var zoneData = ZoneData;
            var settings = Settings;
            // When s_UseMIL is off, the CSVNumberRecognition reader is always used, whatever the
            // zone setup.
            if (s_UseMIL)
            {
                if (IsOcrReaderConfig)
                    return new OcrReader(zoneData.IsForegroundDarkOnBright, settings.RecognitionSpeed, zoneData.RotationDegrees, zoneData.CustomConfigurationFile);
                // The custom file is passed only while IsCustomSetup holds; otherwise null is
                // passed.
                return new OCR(settings.ReadTimeout_ms, zoneData.IsForegroundDarkOnBright, settings.RecognitionSpeed, zoneData.Font, zoneData.FontSize, zoneData.FontCharacters, zoneData.RotationDegrees, IsCustomSetup ? zoneData.CustomConfigurationFile : null, zoneData.AspectRatioMinimum, zoneData.AspectRatioMaximum, -1, -1);
            }
            else
                return new CSVNumberRecognition();
        }   // CreateReader

        private void HandleNewRoi(Rectangle roi)
        {
            // SetValidRoi may change the ROI, so everything after this uses m_roi and not the
            // argument.
            SetValidRoi(roi);
            var sz = m_roi.Size;
            if (m_referenceImageGray != null)
            {
                // The buffer is reused when its size matches the ROI and is otherwise disposed and
                // reallocated.
                if (m_referenceImageGray.Width != sz.Width || m_referenceImageGray.Height != sz.Height)
                {
                    m_referenceImageGray.Dispose();
                    m_referenceImageGray = null;
                }
            }
            if (m_referenceImageGray == null)
                m_referenceImageGray = new Image(sz.Width, sz.Height, true, "numbering", false);

            RoiToGrayScale();
        }   // HandleNewRoi

        private void RoiToGrayScale()
        {
            m_referenceImage.Lock();
            var bd = m_referenceImageGray.Lock();
            // The reference is rotated by the zone's RotationDegrees during conversion, matching
            // the angle the reader is set to.
            m_fastToGrayConverter.Process(m_referenceImage.Writeable.BackBuffer, new Size(m_referenceImage.Width, m_referenceImage.Height), m_roi, bd.Scan0, bd.Stride, 0, 0xFFFFFFFF, GetConverterChannel(ZoneData.ColorChannel), ZoneData.RotationDegrees);
            m_referenceImage.Unlock();
            m_referenceImageGray.Unlock(bd);
        }   // RoiToGrayScale

        private void ReleaseReader()
        {
            // Safe to call repeatedly; the field is null afterwards.
            if (m_reader != null)
                m_reader.Release();
            m_reader = null;
        }   // ReleaseReader


    }   // ZoneObject
}   // namespace JalbeNix.NumberRecognition.Logic
