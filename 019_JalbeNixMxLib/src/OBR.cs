/*
 * Decodes and optionally grades barcodes in an 8-bit grayscale frame through a MIL code context
 * that holds one code model. The constructor allocates a results buffer and either configures a
 * new context for one symbology or restores a context from a file. SetDecodingImageInfo must then
 * create MIL buffers for the caller's pixel memory, plus rotated copies when MIL rotation is off,
 * before Process, ProcessRead or DetectSetBarcodeInfo run. Process either grades, reducing
 * per-scan 1D grades or reading 2D grades into a letter string and error flags, or only reads.
 * DetectSetBarcodeInfo swaps the model through a fixed list of symbologies via ProcessRead, which
 * tries quarter-turn orientations for 1D types. Release frees the MIL buffers, results and
 * context.
 */
using System;
using NLog;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Barcode;
using Brilato.Core.ImageProcessing;
using Matrox.MatroxImagingLibrary;
using JalbeNix.LibraryLoader;

namespace JalbeNix.MxLib
{
	public class OBR : IBarcodeReader
	{
		private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Caps decoded string length in the context for all types except Planet and Pharmacode,
		/// and sizes both StringBuilders one character larger.
		/// </summary>
		const int STRING_MAX_SIZE = 1000;
        /// <summary>
        /// Passed to M_CODE_LINE_MAX and used as the length of every Grades1D array. The two must
        /// stay equal for the median path, which writes one array entry per reported scan.
        /// </summary>
        const int noScanlines = 10;

        /// <summary>
        /// When true, orientation is handed to the code model and the rotated buffers are never
        /// created. When false, the default, the class rotates pixels itself for grading and keeps
        /// the angle in tempRotationDegrees. Being a plain field, it is still false while the
        /// constructor runs, even when an object initializer sets it.
        /// </summary>
        public bool isMILRotationUsed = false;
        public double tempRotationDegrees = 0;
        /// <summary>
        /// Destination images for RotateImage8bpp. The 90/270 image has width and height swapped
        /// because both quarter turns produce a transposed frame.
        /// </summary>
        public Image grayImageLive_180;
        public Image grayImageLive_90_270;
        /// <summary>
        /// Scan0 addresses read while the images were locked in SetDecodingImageInfo and handed to
        /// MIL when the rotated buffers were created.
        /// </summary>
        private nint m_imgPtr_180;
        private nint m_imgPtr_90_270;

        /// <summary>
        /// Per-scan-line grades of a 1D code, one array per measure. Only MEDIAN reporting fills
        /// them, so GetMedian can sort them; HIGHEST and LOWEST fold scans into single values
        /// instead.
        /// </summary>
        private struct Grades1D
		{
			public MIL_INT[] DecodeGrade;
			public MIL_INT[] SymbolContrastGrade;
			public MIL_INT[] ReflectanceMinimumGrade;
			public MIL_INT[] EdgeContrastMinimumGrade;
			public MIL_INT[] ModulationGrade;
			public MIL_INT[] DefectsGrade;
			public MIL_INT[] DecodabilityGrade;
			public MIL_INT[]  EdgeDeterminationGrade;
		}


		/// <summary>
		/// MIL handles where M_NULL means not allocated; the free paths test for it before calling
		/// MbufFree.
		/// </summary>
		private MIL_ID MilImageRotated_180 = MIL.M_NULL;
		private MIL_ID MilImageRotated_90_270 = MIL.M_NULL;
        /// <summary>
        /// Read from the shared loader when the object is built; every buffer, result and context
        /// here is allocated on this system.
        /// </summary>
        private MIL_ID m_MilSystem = LibraryLoader.Instance.MilSystem;
        private MIL_ID MilImage = MIL.M_NULL;
		private MIL_ID MilCodeContext = MIL.M_NULL;
		/// <summary>
		/// Allocated once in the constructor and reused by every read and grade, so the previous
		/// call's results stay queryable until the next McodeRead or McodeGrade.
		/// </summary>
		private MIL_ID MilCodeResults = MIL.M_NULL;
		/// <summary>
		/// The context's single model. ProcessRead replaces its type, and every model-level
		/// property writes to it.
		/// </summary>
		private MIL_ID CodeModelId = MIL.M_NULL;

		/// <summary>
		/// Receives decoded text from McodeGetResult before it is copied into the result;
		/// BarcodeGrade holds the letter string that Process builds.
		/// </summary>
		public StringBuilder BarcodeString = new StringBuilder(STRING_MAX_SIZE + 1);
		public StringBuilder BarcodeGrade = new StringBuilder(STRING_MAX_SIZE + 1);
        private int m_searchAngleToleranceDegrees = 5;

		private  bool m_enableImprovedRecognition=true;
		private  bool m_enableImprovedRecognitionDeformed=true;

		/// <summary>
		/// Grades on the 0 to 4 scale that GetGradeString prints as F to A, kept from the last
		/// graded code between calls.
		/// </summary>
		private double OverallGrade = 0;
		private MIL_INT DecodeGrade = 0;
		private MIL_INT SymbolContrastGrade = 0;
		private MIL_INT ReflectanceMinimumGrade = 0;
		private MIL_INT EdgeContrastMinimumGrade = 0;
		private MIL_INT ModulationGrade = 0;
		private MIL_INT DefectsGrade = 0;
		private MIL_INT DecodabilityGrade = 0;
		private MIL_INT EdgeDeterminationGrade = 0;
		private MIL_INT AxialNonuniformityGrade = 0;
		private MIL_INT UnusedErrorCorrectionGrade = 0;
		private MIL_INT GridNonUniformityGrade = 0;
		private MIL_INT FixedPatternDamageGrade = 0;
		private MIL_INT FormatInformationGrade = 0;
		private MIL_INT ReflectanceMarginGrade = 0;
		/// <summary>
		/// Overwritten by the constructor through ResolveMinimumGradingAcceptanceLevel. An overall
		/// grade that rounds below it adds GradingNotAccepted.
		/// </summary>
		private MIL_INT MinimumGradingAcceptanceLevel = 4;
		/// <summary>
		/// Outcome of the last read or grade. QuietZoneNotFound and GetDetectedResultsParam check
		/// it so they never query results of a failed decode.
		/// </summary>
		private bool m_decodingSucess;
		private string m_barcodeType;
		private bool m_is1DBarcode;
		private bool m_isGradingSupported;
		private bool m_isForegroundColorBlack;
		private int m_imgWidth;
		private int m_imgHeight;
		private int m_imgStride;
		private nint m_imgPtr;
		/// <summary>
		/// Strings of '0' and '1', one character per grade in the order Process reads them: 8 for
		/// 1D and 9 for 2D. A '0' keeps that grade out of the overall and prints it as "x". Process
		/// indexes every position, so a shorter string makes it throw.
		/// </summary>
		private string m_enableIndividualGrade1D;
		private string m_enableIndividualGrade2D;
		private bool m_enableCheckPosition;
		private bool m_isPositionAccuracyHigh;
		private Grades1D grades1D;

        /// <summary>
        /// Maps the acceptance letter onto the grade scale: F to 0, D to 1, C to 2, B to 3, and A
        /// or any other value to 4.
        /// </summary>
        private int ResolveMinimumGradingAcceptanceLevel(TubeContracts.Enums.BarcodeGradingAcceptanceLevel input) => input switch
        {
            TubeContracts.Enums.BarcodeGradingAcceptanceLevel.F => 0,
            TubeContracts.Enums.BarcodeGradingAcceptanceLevel.D => 1,
            TubeContracts.Enums.BarcodeGradingAcceptanceLevel.C => 2,
            TubeContracts.Enums.BarcodeGradingAcceptanceLevel.B => 3,
            _ => 4
        };

        /// <summary>
        /// Static, so one setting applies to every instance. When true, ProcessRead tries a ±5
        /// degree search window, then ±45, before giving up on a type.
        /// </summary>
        public static bool AutoDetectTiltedCodes { get; set; } = false;

        /// <summary>
        /// Sorts the first size entries in place and returns the middle one. For even counts it
        /// returns the mean of the two middle entries, adding 0.5 before conversion so halves round
        /// up. Example: {4,1,3,2} with size 4 sorts to {1,2,3,4}, mid is 2, and (3+2)/2+0.5 = 3.0
        /// gives 3. Size must be at least 1; Process only calls it when nbScans &gt; 0.
        /// </summary>
        public static MIL_INT GetMedian(MIL_INT[] sourceNumbers, int size)
		{
            //Framework way to sort
            Array.Sort(sourceNumbers, 0, size);

            //get the median
            int mid = size / 2;
            return (MIL_INT)(size % 2 != 0 ? (double)sourceNumbers[mid] : ((double)(Double)sourceNumbers[mid] + (double)(Double)sourceNumbers[mid-1]) / 2 + 0.5); 
		}
		/// <summary>
		/// Settings are stored before anything else because the property setters below read them.
		/// McodeModel must run before any model-level property is written, since those setters
		/// target CodeModelId. With a config file, the restored context supplies every setting,
		/// none of the setters run and CodeModelId is not assigned.
		/// </summary>
		public OBR(int readTimeout=50, bool foregroundColorBlack = true,
						TubeContracts.Enums. BarcodeDetectionSpeed detectionSpeed = TubeContracts.Enums.BarcodeDetectionSpeed.Medium,
						bool grading=true, bool checkQuietZone=false, string barcodeType="Code 128", double rotation=0, 
						TubeContracts.Enums.BarcodeGradingAcceptanceLevel minGradingAcceptanceLevel=TubeContracts.Enums.BarcodeGradingAcceptanceLevel.A,
						TubeContracts.Enums.BarcodeGradingResultsReportingMethod gradingResultsReportingMethod = TubeContracts.Enums.BarcodeGradingResultsReportingMethod.LOWEST,
						int searchAngleToleranceDegrees = 5,
						string enableIndividualGrade1D = "11111111", string enableIndividualGrade2D = "111111111",
						bool enableCheckPosition = false,  bool enableImprovedRecognition = true, bool enableImprovedRecognitionDeformed = true, 
						bool positionAccuracyHigh = false, string configFile = null)
		{

            BarcodeType = barcodeType;
			var barcodeTypeId = GetBarcodeTypeId(BarcodeType);
			MinimumGradingAcceptanceLevel = (MIL_INT)ResolveMinimumGradingAcceptanceLevel(minGradingAcceptanceLevel);
            IsGradingEnabled = grading;
			IsCheckQuietZoneEnabled = checkQuietZone;
			m_isForegroundColorBlack = foregroundColorBlack;
			GradingResultsReportingMethod = gradingResultsReportingMethod;
			m_searchAngleToleranceDegrees = searchAngleToleranceDegrees;
			m_enableIndividualGrade1D=enableIndividualGrade1D;
			m_enableIndividualGrade2D=enableIndividualGrade2D;
			m_enableCheckPosition=enableCheckPosition;
			m_enableImprovedRecognition=enableImprovedRecognition;
			m_enableImprovedRecognitionDeformed=enableImprovedRecognitionDeformed;
			m_isPositionAccuracyHigh=positionAccuracyHigh;

			// Grading is not attempted for these four types; Process falls back to a plain read
			// for them.
			m_isGradingSupported = barcodeTypeId != BarcodeTypeValues.M_4_STATE &&
						barcodeTypeId != BarcodeTypeValues.M_PHARMACODE &&
						barcodeTypeId != BarcodeTypeValues.M_POSTNET &&
						barcodeTypeId != BarcodeTypeValues.M_PLANET;

			// Allocated once here and reused by every later Process call.
			grades1D.DecodeGrade = new MIL_INT[noScanlines];
			grades1D.SymbolContrastGrade = new MIL_INT[noScanlines];
			grades1D.ReflectanceMinimumGrade = new MIL_INT[noScanlines];
			grades1D.EdgeContrastMinimumGrade = new MIL_INT[noScanlines];
			grades1D.ModulationGrade = new MIL_INT[noScanlines];
			grades1D.DefectsGrade = new MIL_INT[noScanlines];
			grades1D.DecodabilityGrade = new MIL_INT[noScanlines];
			grades1D.EdgeDeterminationGrade = new MIL_INT[noScanlines];
			
			// Allocated before the branch so both the new-context and restored-context paths have
			// a results buffer.
			MIL.McodeAllocResult(m_MilSystem, MIL.M_DEFAULT, ref MilCodeResults);

			if (configFile == null ||configFile == "")
			{
				MilCodeContext = MIL.McodeAlloc(m_MilSystem, MIL.M_DEFAULT, 2, MIL.M_NULL);
				MIL.McodeModel(MilCodeContext, MIL.M_ADD, barcodeTypeId, MIL.M_NULL, MIL.M_DEFAULT, ref CodeModelId);

				// Improved recognition is applied to every type except Pharmacode.
				if (barcodeTypeId != BarcodeTypeValues.M_PHARMACODE)
				{
				   EnableImprovedRecognition = m_enableImprovedRecognition;
				}

				// Deformed-code recognition is set only on QR Code, Data Matrix and Aztec models.
				if ((barcodeTypeId == BarcodeTypeValues.M_QRCODE) || (barcodeTypeId == BarcodeTypeValues.M_DATAMATRIX) || (barcodeTypeId == BarcodeTypeValues.M_AZTEC))
				{
					EnableImprovedRecognitionDeformed = m_enableImprovedRecognitionDeformed;
				}
				ReadTimeout_ms = readTimeout;
				DetectionSpeed = detectionSpeed;
				IsForegroundDarkOnBright = m_isForegroundColorBlack;
				EnableSearchAngleMode = true;
				// Composite, Pharmacode and Micro PDF417 get MIL's default search angle instead of
				// the configured tolerance.
				SearchAngleToleranceDegrees = barcodeTypeId != BarcodeTypeValues.M_COMPOSITECODE && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE
					&& barcodeTypeId != BarcodeTypeValues.M_MICRO_PDF417 ? m_searchAngleToleranceDegrees : (int)MIL.M_DEFAULT;
				// isMILRotationUsed is false here, so this only stores the angle in
				// tempRotationDegrees, and the model orientation is pinned to 0 next. Process
				// applies the stored angle later.
				RotationDegrees = rotation;
                if (!isMILRotationUsed)
                {
                    MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, 0.0);
                }
				IsCodeFlip = false;
				MIL.McodeControl(MilCodeContext, MIL.M_FOREGROUND_SOLIDITY, 1);
				// Planet and Pharmacode get M_ANY instead of the STRING_MAX_SIZE cap.
				MIL.McodeControl(MilCodeContext, MIL.M_STRING_SIZE_MAX, (barcodeTypeId != BarcodeTypeValues.M_PLANET && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE ? STRING_MAX_SIZE : (int)MIL.M_ANY));
				MIL.McodeControl(MilCodeContext, MIL.M_CODE_LINE_MAX, noScanlines);
				// Writes both the model's and the context's quiet-zone controls from the
				// constructor argument.
				CheckQuietZone = IsCheckQuietZoneEnabled;
				if (m_isPositionAccuracyHigh)
				{
					IsPositionAccuracyHigh = true;
				}

			}
			else
			{
				MIL.McodeRestore(configFile, m_MilSystem, MIL.M_DEFAULT,ref MilCodeContext);
			}
		}

		/// <summary>
		/// Must run before any decoding and again whenever the frame buffer changes. The pointer,
		/// size and stride are also kept for RotateImage8bpp, which reads the raw pixels directly.
		/// The caller's memory must therefore stay valid and hold the current frame while this
		/// object uses it.
		/// </summary>
		public void SetDecodingImageInfo(int width, int height, int stride, nint imgPtr)
		{
			m_imgWidth = width;
			m_imgHeight = height;
			m_imgStride = stride;
			m_imgPtr = imgPtr;
			// Frees the previous MIL buffer so repeated calls replace buffers rather than
			// accumulate them.
			if (MilImage != MIL.M_NULL)
			{
				MIL.MbufFree(MilImage);
				MilImage = MIL.M_NULL;

			}
			MIL.MbufCreateColor(m_MilSystem, 1, width, height, 8 + MIL.M_UNSIGNED, MIL.M_IMAGE + MIL.M_PROC, 65536L, stride, ref imgPtr, ref MilImage);
			if (!isMILRotationUsed)
			{
				// The rotated images and their MIL buffers are recreated on every call, sized from
				// the new width and height.
				grayImageLive_180 = new Image(width, height, true, "grayImageLive_180", false, true);
				if (MilImageRotated_180 != MIL.M_NULL)
				{
					MIL.MbufFree(MilImageRotated_180);
					MilImageRotated_180 = MIL.M_NULL;
				}
				var bitmapData_180 = grayImageLive_180.Lock();
				m_imgPtr_180 = bitmapData_180.Scan0;
				// The MIL buffer is created at the Scan0 address read during this lock.
				// RotateImage8bpp later fills the same Image through another lock, and grading
				// reads those pixels through this buffer.
				MIL.MbufCreateColor(m_MilSystem, 1, bitmapData_180.Width, bitmapData_180.Height, 8 + MIL.M_UNSIGNED, MIL.M_IMAGE + MIL.M_PROC, 65536L, bitmapData_180.Stride, ref m_imgPtr_180, ref MilImageRotated_180);
				grayImageLive_180.Unlock(bitmapData_180);


				// Swapped dimensions: a 640×480 frame gets a 480×640 destination.
				grayImageLive_90_270 = new Image(height, width, true, "grayImageLive_90_270", false, true);
				if (MilImageRotated_90_270 != MIL.M_NULL)
				{
					MIL.MbufFree(MilImageRotated_90_270);
					MilImageRotated_90_270 = MIL.M_NULL;
				}
				var bitmapData_90_270 = grayImageLive_90_270.Lock();
				m_imgPtr_90_270 = bitmapData_90_270.Scan0;
				MIL.MbufCreateColor(m_MilSystem, 1, bitmapData_90_270.Width, bitmapData_90_270.Height, 8 + MIL.M_UNSIGNED, MIL.M_IMAGE + MIL.M_PROC, 65536L, bitmapData_90_270.Stride, ref m_imgPtr_90_270, ref MilImageRotated_90_270);
				grayImageLive_90_270.Unlock(bitmapData_90_270);
			}
		}

		/// <summary>
		/// Setting the name also recomputes m_is1DBarcode, which decides whether Process uses
		/// per-scan 1D grades or whole-code 2D grades.
		/// </summary>
		public string BarcodeType
        {
			get
			{
				return m_barcodeType;
			}
            set
            {
				m_barcodeType = value;
				m_is1DBarcode = Is1DBarcode(m_barcodeType);
            }
        }
		/// <summary>
		/// Only the listed 2D names return false. Any other string counts as 1D, including unknown
		/// names and the empty string that BarcodeTypeIdToName returns for unknown ids.
		/// </summary>
		private bool Is1DBarcode(string barcodeName)
		{
			switch(barcodeName)
			{
				case "QRCode":
				case "Datamatrix":
				case "Maxicode":
				case "PDF417":
				case "Micro PDF417":
				case "MicroPDF417":
				case "MicroQRCode":
				case "Micro QRCode":
				case "Truncated PDF417":
				case "Truncated_PDF417":
				case "Aztec":
					return false;
				default: return true;

			}
		}

		public bool IsGradingEnabled { get; set; }

		/// <summary>
		/// Keeps no local copy: the getter inquires the context every time and the setter writes
		/// M_TIMEOUT directly.
		/// </summary>
		public int ReadTimeout_ms
		{
			get
			{
				return (int)MIL.McodeInquire(MilCodeContext, MIL.M_TIMEOUT + MIL.M_TYPE_MIL_INT, MIL.M_NULL);
			}

			set
			{
				MIL.McodeControl(MilCodeContext, MIL.M_TIMEOUT, value);
			}
		}
		/// <summary>
		/// When isMILRotationUsed is set, the angle lives in the model's M_ORIENTATION. Otherwise
		/// it lives only in tempRotationDegrees, and Process decides whether to rotate pixels or
		/// pass it to the model.
		/// </summary>
		public double RotationDegrees
		{
			get
			{
				if (isMILRotationUsed)
				{
					double orientation = 0;
					MIL.McodeInquire(CodeModelId, MIL.M_ORIENTATION, ref orientation);
					return orientation;
				}
				else
				{
					return tempRotationDegrees;
				}
			}
			set
			{
				if (isMILRotationUsed)
				{
					MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, value);
				}
				else
				{
					tempRotationDegrees = value;
				}
			}
		}
		public TubeContracts.Enums.BarcodeGradingResultsReportingMethod GradingResultsReportingMethod { get; set; }
		public bool IsCheckQuietZoneEnabled { get; set; }
		/// <summary>
		/// The setter writes the value to both the negative and positive deltas, giving a symmetric
		/// window: 5 gives −5 to +5 around the orientation. The getter reads only the negative
		/// side.
		/// </summary>
		public int SearchAngleToleranceDegrees
		{
			get
			{
				return (int)MIL.McodeInquire(CodeModelId, MIL.M_SEARCH_ANGLE_DELTA_NEG + MIL.M_TYPE_MIL_INT, MIL.M_NULL);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_SEARCH_ANGLE_DELTA_NEG, value);
				MIL.McodeControl(CodeModelId, MIL.M_SEARCH_ANGLE_DELTA_POS, value);
			}
		}
		public bool EnableSearchAngleMode
		{
			get
			{
				return (MIL.McodeInquire(MilCodeContext, MIL.M_SEARCH_ANGLE + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_ENABLE);
			}
			set
			{
				MIL.McodeControl(MilCodeContext, MIL.M_SEARCH_ANGLE, value ? MIL.M_ENABLE : MIL.M_DISABLE);
			}
		}
		/// <summary>
		/// The getter reflects only the model control. The setter writes the same enable flag to
		/// the model's M_QUIET_ZONE_MIN and the context's M_NO_QUIET_ZONE.
		/// </summary>
		public bool CheckQuietZone
		{
			get
			{
				return (MIL.McodeInquire(CodeModelId, MIL.M_QUIET_ZONE_MIN + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_ENABLE);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_QUIET_ZONE_MIN, (value ? MIL.M_ENABLE : MIL.M_DISABLE));
				MIL.McodeControl(MilCodeContext, MIL.M_NO_QUIET_ZONE, (value ? MIL.M_ENABLE : MIL.M_DISABLE));
			}
		}
		public bool IsPositionAccuracyHigh
		{
			get
			{
				return (MIL.McodeInquire(CodeModelId, MIL.M_LOCATE_QUALITY + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_HIGH);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_LOCATE_QUALITY, value ? MIL.M_HIGH : MIL.M_LOW);

			}
		}
		public bool IsForegroundDarkOnBright
		{
			get
			{
				return (MIL.McodeInquire(CodeModelId, MIL.M_FOREGROUND_VALUE + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_FOREGROUND_BLACK);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_FOREGROUND_VALUE, value ? MIL.M_FOREGROUND_BLACK : MIL.M_FOREGROUND_WHITE);
			}
		}
		/// <summary>
		/// The getter returns true only when the context holds the same value the setter writes for
		/// true.
		/// </summary>
		public bool EnableImprovedRecognition
		{
			get
			{
				return (MIL.McodeInquire(MilCodeContext, MIL.M_IMPROVED_RECOGNITION + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == 3);
			}
			set
			{
				MIL.McodeControl(MilCodeContext, MIL.M_IMPROVED_RECOGNITION, value ? 3 : 2);
			}
		}
		public bool EnableImprovedRecognitionDeformed
		{
			get
			{
				return (MIL.McodeInquire(CodeModelId, MIL.M_QROD_DEFORMED_CODE + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_YES);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_QROD_DEFORMED_CODE, value ? MIL.M_YES : MIL.M_NO);
			}
		}
		/// <summary>
		/// True maps to M_INHIBIT and false to M_ALLOW; the constructor and ProcessRead both set
		/// false.
		/// </summary>
		public bool IsCodeFlip
		{
			get
			{
				return (MIL.McodeInquire(CodeModelId, MIL.M_SEARCH_CODE_FLIP + MIL.M_TYPE_MIL_INT, MIL.M_NULL) == MIL.M_INHIBIT);
			}
			set
			{
				MIL.McodeControl(CodeModelId, MIL.M_SEARCH_CODE_FLIP, value ? MIL.M_INHIBIT : MIL.M_ALLOW);
			}
		}
		/// <summary>
		/// The setter maps the five enum members to 0–4 and any other value to 0. The getter casts
		/// the inquired number straight back to the enum without reversing that mapping.
		/// </summary>
		public TubeContracts.Enums.BarcodeDetectionSpeed DetectionSpeed
		{
			get
			{
				return (TubeContracts.Enums.BarcodeDetectionSpeed)(int)MIL.McodeInquire(MilCodeContext, MIL.M_SPEED + MIL.M_TYPE_MIL_INT, MIL.M_NULL);
			}
			set
			{
				int detectionSpeed = 0;
				switch ((int)value)
				{
					case (int)(TubeContracts.Enums.BarcodeDetectionSpeed.VeryLow): detectionSpeed = 0; break;
					case (int)(TubeContracts.Enums.BarcodeDetectionSpeed.Low): detectionSpeed = 1; break;
					case (int)(TubeContracts.Enums.BarcodeDetectionSpeed.Medium): detectionSpeed = 2; break;
					case (int)(TubeContracts.Enums.BarcodeDetectionSpeed.High): detectionSpeed = 3; break;
					case (int)(TubeContracts.Enums.BarcodeDetectionSpeed.VeryHigh): detectionSpeed = 4; break;
				}
				MIL.McodeControl(MilCodeContext, MIL.M_SPEED, detectionSpeed);
			}
		}
		/// <summary>
		/// MIL error printing is turned off while freeing and turned back on in finally, even if a
		/// free throws. Exceptions are logged, not rethrown. The results and context handles are
		/// freed without being reset to M_NULL, so the object should not be used afterwards.
		/// </summary>
		public void Release()
		{
			try
			{
				MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_DISABLE);

				// Rotated buffers exist only when SetDecodingImageInfo ran with isMILRotationUsed
				// false.
				if (!isMILRotationUsed)
				{
                    
					if (MilImageRotated_180 != MIL.M_NULL)
					{
						MIL.MbufFree(MilImageRotated_180);
						MilImageRotated_180 = MIL.M_NULL;
					}

					if (MilImageRotated_90_270 != MIL.M_NULL)
					{
						MIL.MbufFree(MilImageRotated_90_270);
						MilImageRotated_90_270 = MIL.M_NULL;
					}
				}

				if (MilImage != MIL.M_NULL)
				{
					MIL.MbufFree(MilImage);
					MilImage = MIL.M_NULL;
                    
				}

				MIL.McodeFree(MilCodeResults);
				MIL.McodeFree(MilCodeContext);
				
            }
			catch (Exception ex)
			{
				logger.Error(ex, "Failure during release of obr object!");
			}
			finally
			{
				MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_ENABLE);
			}
		}
		/// <summary>
		/// Grades when grading is enabled and the type supports it, and only reads otherwise. Both
		/// paths reset DefectCode, decode MilImage or a rotated copy, and fill the result on
		/// success. On failure they replace DefectCode with the mapped MIL status. NotFound,
		/// GradingNotAccepted and QuietZone are ORed in, so several can be set at once.
		/// </summary>
		public void Process(ref IBarcodeInspectionResult result)
		{
			result.DefectCode = BarcodeDetectionErrorId.NoError;
			BarcodeString.Append("");
			BarcodeGrade.Clear();
			MIL_INT code = 0;
			if (IsGradingEnabled && m_isGradingSupported)
			{
				// This placeholder stays in the result when the decode fails.
				result.GradingResult = "----------";
				if (isMILRotationUsed)
				{
					MIL.McodeGrade(MilCodeContext, MilImage, MIL.M_NULL, MIL.M_DEFAULT, MilCodeResults, MIL.M_DEFAULT);
				}
				else
				{
					// Pixels are rotated in software on this path, so the model orientation is
					// reset to 0 to keep the angle from being applied twice.
					MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, 0.0);
                    if (RotationDegrees != 0)
                    {
                        // Fills the matching rotated buffer from the raw frame before grading
                        // reads it.
                        RotateImage8bpp((int)RotationDegrees);
                    }

                    if (RotationDegrees == 0)
                    {
                        MIL.McodeGrade(MilCodeContext, MilImage, MIL.M_NULL, MIL.M_DEFAULT, MilCodeResults, MIL.M_DEFAULT);
                    }
                    else if (RotationDegrees == 180)
                    {
                        MIL.McodeGrade(MilCodeContext, MilImageRotated_180, MIL.M_NULL, MIL.M_DEFAULT, MilCodeResults, MIL.M_DEFAULT);

                    }
                    else
                    {
                        // 90 and 270 both grade the buffer with swapped dimensions.
                        MIL.McodeGrade(MilCodeContext, MilImageRotated_90_270, MIL.M_NULL, MIL.M_DEFAULT, MilCodeResults, MIL.M_DEFAULT);
                    }
                }
				
				// In the grading path status 7 counts as success; the read path below uses 0.
				MIL.McodeGetResult(MilCodeResults, MIL.M_STATUS + MIL.M_TYPE_MIL_INT, ref code);
				
				if (code == 7) {
					m_decodingSucess = true;
					MIL.McodeGetResult(MilCodeResults, MIL.M_STRING, BarcodeString);
					InitInspectionResult(StringUtil.ReplaceBreaks(" ", BarcodeString.ToString()),ref result);
					if (m_is1DBarcode)
					{
						Int32 nbScans = 0;
						// Number of graded scan lines for the first code, index 0. Zero adds
						// NotFound, but grading still continues with zero grades.
						MIL.McodeGetResultSingle(MilCodeResults, 0, MIL.M_SCAN_NUMBER + MIL.M_TYPE_MIL_INT, ref nbScans);

						if (nbScans == 0)
						{
							result.DefectCode |= BarcodeDetectionErrorId.NotFound;
						}

						// Example with decode grades A, B and C (4, 3, 2) over three scans: MEDIAN
						// gives 3, HIGHEST gives 4 and LOWEST gives 2.
						switch (GradingResultsReportingMethod)
						{
							case TubeContracts.Enums.BarcodeGradingResultsReportingMethod.MEDIAN:

								for (int i = 0; i < nbScans; i++)
								{
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODE_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.DecodeGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_SYMBOL_CONTRAST_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.SymbolContrastGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_REFLECTANCE_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.ReflectanceMinimumGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_CONTRAST_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.EdgeContrastMinimumGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_MODULATION_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.ModulationGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DEFECTS_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.DefectsGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODABILITY_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.DecodabilityGrade[i]);
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_DETERMINATION_GRADE + MIL.M_TYPE_MIL_INT, ref grades1D.EdgeDeterminationGrade[i]);
								}


								// This guard keeps GetMedian from being called with size 0.
								if (nbScans > 0)
								{
									DecodeGrade = GetMedian(grades1D.DecodeGrade, nbScans);
									SymbolContrastGrade = GetMedian(grades1D.SymbolContrastGrade, nbScans);
									ReflectanceMinimumGrade = GetMedian(grades1D.ReflectanceMinimumGrade, nbScans);
									EdgeContrastMinimumGrade = GetMedian(grades1D.EdgeContrastMinimumGrade, nbScans);
									ModulationGrade = GetMedian(grades1D.ModulationGrade, nbScans);
									DefectsGrade = GetMedian(grades1D.DefectsGrade, nbScans);
									DecodabilityGrade = GetMedian(grades1D.DecodabilityGrade, nbScans);
									EdgeDeterminationGrade = GetMedian(grades1D.EdgeDeterminationGrade, nbScans);
								}
								else
								{
									DecodeGrade = SymbolContrastGrade = ReflectanceMinimumGrade = EdgeContrastMinimumGrade = ModulationGrade = DefectsGrade = DecodabilityGrade = EdgeDeterminationGrade = 0; //no barcode detected
								}
								break;

							case TubeContracts.Enums.BarcodeGradingResultsReportingMethod.HIGHEST:
								DecodeGrade = SymbolContrastGrade = ReflectanceMinimumGrade = EdgeContrastMinimumGrade = ModulationGrade = DefectsGrade = DecodabilityGrade = EdgeDeterminationGrade = 0;
								for (int i = 0; i < nbScans; i++)
								{
									MIL_INT val = 0;
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODE_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DecodeGrade = (MIL_INT)Math.Max(val, DecodeGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_SYMBOL_CONTRAST_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									SymbolContrastGrade = (MIL_INT)Math.Max(val, SymbolContrastGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_REFLECTANCE_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									ReflectanceMinimumGrade = (MIL_INT)Math.Max(val, ReflectanceMinimumGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_CONTRAST_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									EdgeContrastMinimumGrade = (MIL_INT)Math.Max(val, EdgeContrastMinimumGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_MODULATION_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									ModulationGrade = (MIL_INT)Math.Max(val, ModulationGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DEFECTS_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DefectsGrade = (MIL_INT)Math.Max(val, DefectsGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODABILITY_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DecodabilityGrade = (MIL_INT)Math.Max(val, DecodabilityGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_DETERMINATION_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									EdgeDeterminationGrade = (MIL_INT)Math.Max(val, EdgeDeterminationGrade);
								}
								break;

							case TubeContracts.Enums.BarcodeGradingResultsReportingMethod.LOWEST:
							default:
								// Starting at 4 means Math.Min can only lower each grade; with no
								// scans every grade stays 0, printed as F.
								DecodeGrade = SymbolContrastGrade = ReflectanceMinimumGrade = EdgeContrastMinimumGrade = ModulationGrade = DefectsGrade = DecodabilityGrade = EdgeDeterminationGrade = (nbScans > 0 ? 4 : 0);
								for (int i = 0; i < nbScans; i++)
								{
									MIL_INT val = 4;
									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODE_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DecodeGrade = (MIL_INT)Math.Min(val, DecodeGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_SYMBOL_CONTRAST_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									SymbolContrastGrade = (MIL_INT)Math.Min(val, SymbolContrastGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_REFLECTANCE_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									ReflectanceMinimumGrade = (MIL_INT)Math.Min(val, ReflectanceMinimumGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_CONTRAST_MIN_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									EdgeContrastMinimumGrade = (MIL_INT)Math.Min(val, EdgeContrastMinimumGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_MODULATION_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									ModulationGrade = (MIL_INT)Math.Min(val, ModulationGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DEFECTS_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DefectsGrade = (MIL_INT)Math.Min(val, DefectsGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_DECODABILITY_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									DecodabilityGrade = (MIL_INT)Math.Min(val, DecodabilityGrade);

									MIL.McodeGetResultSingle(MilCodeResults, MIL.M_SCAN_RESULT_INDEX(i), MIL.M_SCAN_EDGE_DETERMINATION_GRADE + MIL.M_TYPE_MIL_INT, ref val);
									EdgeDeterminationGrade = (MIL_INT)Math.Min(val, EdgeDeterminationGrade);
								}
								break;
						}

						// A disabled grade is forced to 4 so it can never pull the overall minimum
						// down.
						DecodeGrade = m_enableIndividualGrade1D[0] == '0' ? 4 : DecodeGrade;
						SymbolContrastGrade = m_enableIndividualGrade1D[1] == '0' ? 4 : SymbolContrastGrade;
						ReflectanceMinimumGrade = m_enableIndividualGrade1D[2] == '0' ? 4 : ReflectanceMinimumGrade;
						EdgeContrastMinimumGrade = m_enableIndividualGrade1D[3] == '0' ? 4 : EdgeContrastMinimumGrade;
						ModulationGrade = m_enableIndividualGrade1D[4] == '0' ? 4 : ModulationGrade;
						DefectsGrade = m_enableIndividualGrade1D[5] == '0' ? 4 : DefectsGrade;
						DecodabilityGrade = m_enableIndividualGrade1D[6] == '0' ? 4 : DecodabilityGrade;
						EdgeDeterminationGrade = m_enableIndividualGrade1D[7] == '0' ? 4 : EdgeDeterminationGrade;

						// Example: every grade 4 except Modulation at 2 gives an overall of 2,
						// letter C. With the default minimum of 4, that also adds
						// GradingNotAccepted.
						OverallGrade = (Math.Min(DecodeGrade,Math.Min(SymbolContrastGrade,Math.Min(ReflectanceMinimumGrade,Math.Min(EdgeContrastMinimumGrade,Math.Min(ModulationGrade,Math.Min(DefectsGrade,Math.Min(DecodabilityGrade,EdgeDeterminationGrade))))))));
						BarcodeDetectionErrorId e = result.DefectCode;
						CheckGradingAcceptance(OverallGrade, ref e);
						result.DefectCode = e;
						// The overall letter comes first, then one character per grade in mask
						// order. The example above with every grade enabled prints "CAAAACAAA".
						BarcodeGrade.Append(GetGradeString(OverallGrade) + GetGradeString(DecodeGrade, m_enableIndividualGrade1D[0]) + GetGradeString(SymbolContrastGrade, m_enableIndividualGrade1D[1]) + GetGradeString(ReflectanceMinimumGrade, m_enableIndividualGrade1D[2]) + GetGradeString(EdgeContrastMinimumGrade, m_enableIndividualGrade1D[3]) +
							GetGradeString(ModulationGrade, m_enableIndividualGrade1D[4]) + GetGradeString(DefectsGrade, m_enableIndividualGrade1D[5]) + GetGradeString(DecodabilityGrade, m_enableIndividualGrade1D[6]) + GetGradeString(EdgeDeterminationGrade, m_enableIndividualGrade1D[7]));
					}
					else
					{
						// For 2D symbols, nine whole-code grades are read directly with no
						// per-scan reduction.
						MIL.McodeGetResult(MilCodeResults, MIL.M_AXIAL_NONUNIFORMITY_GRADE + MIL.M_TYPE_MIL_INT, ref AxialNonuniformityGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_DECODE_GRADE + MIL.M_TYPE_MIL_INT, ref DecodeGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_SYMBOL_CONTRAST_GRADE + MIL.M_TYPE_MIL_INT, ref SymbolContrastGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_UNUSED_ERROR_CORRECTION_GRADE + MIL.M_TYPE_MIL_INT, ref UnusedErrorCorrectionGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_GRID_NONUNIFORMITY_GRADE + MIL.M_TYPE_MIL_INT, ref GridNonUniformityGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_FIXED_PATTERN_DAMAGE_GRADE + MIL.M_TYPE_MIL_INT, ref FixedPatternDamageGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_FORMAT_INFORMATION_GRADE + MIL.M_TYPE_MIL_INT, ref FormatInformationGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_MODULATION_GRADE + MIL.M_TYPE_MIL_INT, ref ModulationGrade);
						MIL.McodeGetResult(MilCodeResults, MIL.M_REFLECTANCE_MARGIN_GRADE + MIL.M_TYPE_MIL_INT, ref ReflectanceMarginGrade);

						AxialNonuniformityGrade = m_enableIndividualGrade2D[0] == '0' ? 4 : AxialNonuniformityGrade;
						DecodeGrade = m_enableIndividualGrade2D[1] == '0' ? 4 : DecodeGrade;
						SymbolContrastGrade = m_enableIndividualGrade2D[2] == '0' ? 4 : SymbolContrastGrade;
						UnusedErrorCorrectionGrade = m_enableIndividualGrade2D[3] == '0' ? 4 : UnusedErrorCorrectionGrade;
						GridNonUniformityGrade = m_enableIndividualGrade2D[4] == '0' ? 4 : GridNonUniformityGrade;
						FixedPatternDamageGrade = m_enableIndividualGrade2D[5] == '0' ? 4 : FixedPatternDamageGrade;
						FormatInformationGrade = m_enableIndividualGrade2D[6] == '0' ? 4 : FormatInformationGrade;
						ModulationGrade = m_enableIndividualGrade2D[7] == '0' ? 4 : ModulationGrade;
						ReflectanceMarginGrade = m_enableIndividualGrade2D[8] == '0' ? 4 : ReflectanceMarginGrade;

						OverallGrade = (Math.Min(AxialNonuniformityGrade,Math.Min(DecodeGrade,Math.Min(SymbolContrastGrade,Math.Min(UnusedErrorCorrectionGrade,Math.Min(GridNonUniformityGrade,Math.Min(FixedPatternDamageGrade,Math.Min(FormatInformationGrade,Math.Min(ModulationGrade,ReflectanceMarginGrade)))))))));
                        BarcodeDetectionErrorId n = result.DefectCode;
						CheckGradingAcceptance(OverallGrade, ref n);
						result.DefectCode = n;
						// The 2D string holds the overall letter plus nine grade characters, ten
						// in all.
						BarcodeGrade.Append(GetGradeString(OverallGrade) + GetGradeString(AxialNonuniformityGrade, m_enableIndividualGrade2D[0]) + GetGradeString(DecodeGrade, m_enableIndividualGrade2D[1]) + GetGradeString(SymbolContrastGrade, m_enableIndividualGrade2D[2]) + GetGradeString(UnusedErrorCorrectionGrade, m_enableIndividualGrade2D[3])
							  + GetGradeString(GridNonUniformityGrade, m_enableIndividualGrade2D[4]) + GetGradeString(FixedPatternDamageGrade, m_enableIndividualGrade2D[5]) + GetGradeString(FormatInformationGrade, m_enableIndividualGrade2D[6]) + GetGradeString(ModulationGrade, m_enableIndividualGrade2D[7]) + GetGradeString(ReflectanceMarginGrade, m_enableIndividualGrade2D[8]));
					}

					result.GradingResult = BarcodeGrade.ToString();

					// QuietZoneNotFound would also return true after a failed decode, but here it
					// runs only after success.
					if (CheckQuietZone && QuietZoneNotFound())
					{
						result.DefectCode |= BarcodeDetectionErrorId.QuietZone;
					}
				}
				else
				{
					m_decodingSucess = false;
					// This replaces rather than ORs, so no earlier flag survives a failed decode.
					result.DefectCode = GetOBRErrorEnum((int)code);
				}
			}
			else
			{
				if (!isMILRotationUsed)
				{
					// The read path leaves pixels unrotated and gives the stored angle to the
					// model instead.
					MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, RotationDegrees);
				}
				MIL.McodeRead(MilCodeContext, MilImage, MilCodeResults);
				MIL.McodeGetResult(MilCodeResults, MIL.M_STATUS + MIL.M_TYPE_MIL_INT, ref code);
				// Plain reads count status 0 as success.
				if (code == 0)
				{
					m_decodingSucess = true;
					MIL.McodeGetResult(MilCodeResults, MIL.M_STRING, BarcodeString);
					result.Data = StringUtil.ReplaceBreaks(" ", BarcodeString.ToString());
					InitInspectionResult(StringUtil.ReplaceBreaks(" ", BarcodeString.ToString()), ref result);

					if (CheckQuietZone && QuietZoneNotFound())
					{
						result.DefectCode |= BarcodeDetectionErrorId.QuietZone;
					}
				}
				else
				{
					m_decodingSucess = false;
					result.DefectCode = GetOBRErrorEnum((int)code);
				}
			}
		}
		/// <summary>
		/// Reconfigures the single model for barcodeTypeId and reads MilImage. It returns true on
		/// the first decode of at least minNumberOfCharacters characters. Quiet-zone checking is
		/// forced on for the attempt and set back to IsCheckQuietZoneEnabled only before a true
		/// return. Each failure overwrites DefectCode, so a false return leaves the last attempt's
		/// error.
		/// </summary>
		private bool ProcessRead(int barcodeTypeId, ref IBarcodeInspectionResult result,int minNumberOfCharacters=2)
		{
			result.DefectCode = BarcodeDetectionErrorId.NoError;
			BarcodeString.Append("");
			BarcodeGrade.Clear();
			MIL_INT returnCode = 0;

			// Delete then add swaps the model type. The BarcodeType assignment that follows keeps
			// m_is1DBarcode in step with the new model.
			MIL.McodeModel(MilCodeContext, MIL.M_DELETE, MIL.M_NULL, MIL.M_NULL, MIL.M_DEFAULT, ref CodeModelId);
			MIL.McodeModel(MilCodeContext, MIL.M_ADD, barcodeTypeId, MIL.M_NULL, MIL.M_DEFAULT, ref CodeModelId);
			BarcodeType = BarcodeTypeIdToName(barcodeTypeId);
			
			// Re-applies the per-type settings from the constructor, since they belonged to the
			// model just replaced.
			m_isGradingSupported = barcodeTypeId != BarcodeTypeValues.M_4_STATE &&
						barcodeTypeId != BarcodeTypeValues.M_PHARMACODE &&
						barcodeTypeId != BarcodeTypeValues.M_POSTNET &&
						barcodeTypeId != BarcodeTypeValues.M_PLANET;

			if ((barcodeTypeId == BarcodeTypeValues.M_QRCODE) || (barcodeTypeId == BarcodeTypeValues.M_DATAMATRIX) || (barcodeTypeId == BarcodeTypeValues.M_AZTEC))
			{
				EnableImprovedRecognitionDeformed = m_enableImprovedRecognitionDeformed;
			}
			MIL.McodeControl(MilCodeContext, MIL.M_STRING_SIZE_MAX, (barcodeTypeId != BarcodeTypeValues.M_PLANET && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE ? STRING_MAX_SIZE : (int)MIL.M_ANY));
			IsForegroundDarkOnBright = m_isForegroundColorBlack;
			SearchAngleToleranceDegrees = barcodeTypeId != BarcodeTypeValues.M_COMPOSITECODE && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE
					&& barcodeTypeId != BarcodeTypeValues.M_MICRO_PDF417 ? m_searchAngleToleranceDegrees : (int)MIL.M_DEFAULT;
			IsCodeFlip = false;
			CheckQuietZone = true;

			if (AutoDetectTiltedCodes)
			{
				// Two passes: a 5 degree window, then 45. Composite, Pharmacode and Micro PDF417
				// return false before the 45 pass, after trying the first pass with the default
				// window.
				int [] toleranceArray = {5, 45};
				foreach (var singleTolerance in toleranceArray)
				{
					if (singleTolerance == 45)
					{
						if (barcodeTypeId == BarcodeTypeValues.M_COMPOSITECODE || barcodeTypeId == BarcodeTypeValues.M_PHARMACODE
							|| barcodeTypeId == BarcodeTypeValues.M_MICRO_PDF417)
						{
							return false;
						}
					}
                    SearchAngleToleranceDegrees = barcodeTypeId != BarcodeTypeValues.M_COMPOSITECODE && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE
					        && barcodeTypeId != BarcodeTypeValues.M_MICRO_PDF417 ? singleTolerance : (int)MIL.M_DEFAULT;
					// 1D types try 0, 90, 180 and 270, since maxAngle is 270; 2D types try only 0.
					for (double angle = 0.0, maxAngle = Is1DBarcode(BarcodeTypeIdToName(barcodeTypeId)) ? 360.0 - 90.0 : 0.0; angle <= maxAngle; angle += 90.0)
					{
						// With isMILRotationUsed false this only updates tempRotationDegrees, and
						// the next lines push the angle to the model. This method never rotates
						// pixels.
						RotationDegrees = angle;
						if (!isMILRotationUsed)
						{
							MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, angle);
						}

						bool decodingSuccessForAngle = false;
						// Same four-type exclusion as m_isGradingSupported: gradeable types are
						// graded and count status 7 as success, while the others are read and
						// count 0.
						if (barcodeTypeId != BarcodeTypeValues.M_4_STATE && barcodeTypeId != BarcodeTypeValues.M_PHARMACODE && barcodeTypeId != BarcodeTypeValues.M_POSTNET
							&& barcodeTypeId != BarcodeTypeValues.M_PLANET)
						{ 
							MIL.McodeGrade(MilCodeContext, MilImage, MIL.M_NULL, MIL.M_DEFAULT, MilCodeResults, MIL.M_DEFAULT);
							MIL.McodeGetResult(MilCodeResults, MIL.M_STATUS + MIL.M_TYPE_MIL_INT, ref returnCode);
							decodingSuccessForAngle = returnCode == 7;
						}
						else
						{
							MIL.McodeRead(MilCodeContext, MilImage, MilCodeResults);
							MIL.McodeGetResult(MilCodeResults, MIL.M_STATUS + MIL.M_TYPE_MIL_INT, ref returnCode);
							decodingSuccessForAngle = returnCode == 0;
						}	

						if (decodingSuccessForAngle)
						{
							m_decodingSucess = true;
							MIL.McodeGetResult(MilCodeResults, MIL.M_STRING, BarcodeString);
							// A decode shorter than minNumberOfCharacters is ignored and the next
							// angle is tried. Pharmacode passes 3 here.
							if (BarcodeString.Length >= minNumberOfCharacters)
							{
								InitInspectionResult(StringUtil.ReplaceBreaks(" ", BarcodeString.ToString()), ref result);
								if (CheckQuietZone && QuietZoneNotFound())
								{
									result.DefectCode |= BarcodeDetectionErrorId.QuietZone;
								}
								CheckQuietZone = IsCheckQuietZoneEnabled;
                                return true;
							}
						}
						else
						{
							m_decodingSucess = false;
							result.DefectCode = GetOBRErrorEnum((int)returnCode);
						}
					}
				}
			}
			else
			{
				// Without tilt detection there is a single pass, using the tolerance set above and
				// plain reads only.
				for (double angle = 0.0, maxAngle = Is1DBarcode(BarcodeTypeIdToName(barcodeTypeId)) ? 360.0 - 90.0 : 0.0; angle <= maxAngle; angle += 90.0)
				{
					RotationDegrees = angle;
					if (!isMILRotationUsed)
					{
						MIL.McodeControl(CodeModelId, MIL.M_ORIENTATION, angle);
					}
					MIL.McodeRead(MilCodeContext, MilImage, MilCodeResults);
					MIL.McodeGetResult(MilCodeResults, MIL.M_STATUS + MIL.M_TYPE_MIL_INT, ref returnCode);
					if (returnCode == 0)
					{
						m_decodingSucess = true;
						MIL.McodeGetResult(MilCodeResults, MIL.M_STRING, BarcodeString);
						if (BarcodeString.Length >= minNumberOfCharacters)
						{
							InitInspectionResult(StringUtil.ReplaceBreaks(" ", BarcodeString.ToString()), ref result);
							if (CheckQuietZone && QuietZoneNotFound())
							{
								result.DefectCode |= BarcodeDetectionErrorId.QuietZone;
							}
							CheckQuietZone = IsCheckQuietZoneEnabled;
							return true;
						}
					}
					else
					{
						result.DefectCode = GetOBRErrorEnum((int)returnCode);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false only when the last decode succeeded and MIL reports quiet-zone status 1.
		/// Any other status, or no decode, counts as not found.
		/// </summary>
		public bool QuietZoneNotFound()
		{
			if (m_decodingSucess)
			{
				MIL_INT quietZone = 0;
				MIL.McodeGetResult(MilCodeResults, MIL.M_QUIET_ZONE_STATUS + MIL.M_TYPE_MIL_INT, ref quietZone);
				if (quietZone == 1)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns 0 without querying MIL when the last decode failed, so InitInspectionResult
		/// fills in zeros.
		/// </summary>
		private double GetDetectedResultsParam(long resultType)
		{
			double value = 0;
			if (m_decodingSucess)
			{
				MIL.McodeGetResult(MilCodeResults, resultType, ref value);
			}
			return value;
		}
		/// <summary>
		/// Tries 24 types in this fixed order and stops at the first success. That leaves the
		/// model, BarcodeType and RotationDegrees set to what was found, so later Process calls
		/// reuse them. Earlier entries win when several types could decode the image. If none
		/// succeeds, RotationDegrees resets to 0 but the model stays on the last type tried.
		/// </summary>
		public bool DetectSetBarcodeInfo(ref IBarcodeInspectionResult result)
		{
			if (ProcessRead(BarcodeTypeValues.M_CODABAR, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_CODE39, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_CODE93, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_EAN_8, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_UPC_A, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_EAN_13, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_EAN_14, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_GS1_128, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_CODE128, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_GS1_DATABAR, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_INDUSTRIAL25, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_INTERLEAVED25, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_UPC_E, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_AZTEC, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_DATAMATRIX, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_MAXICODE, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_QRCODE, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_MICRO_QRCODE, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_PDF417, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_MICRO_PDF417, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_TRUNCATED_PDF417, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_4_STATE, ref result)) return true;
			if (ProcessRead(BarcodeTypeValues.M_PLANET, ref result)) return true;
			// Pharmacode needs at least 3 characters instead of the default 2.
			if (ProcessRead(BarcodeTypeValues.M_PHARMACODE, ref result, 3)) return true;

			RotationDegrees = 0;
			return false;
		}

		/// <summary>
		/// Copies geometry from the last decode's results; the four corners are copied only when
		/// position checking was enabled in the constructor.
		/// </summary>
		private void InitInspectionResult(string barcodeData,ref IBarcodeInspectionResult result)
		{
			result.Data = barcodeData;
			result.Angle = GetDetectedResultsParam(MIL.M_ORIENTATION);
			result.CellSize = GetDetectedResultsParam(MIL.M_CELL_SIZE);
			result.BarcodeWidth = GetDetectedResultsParam(MIL.M_BARCODE_WIDTH);
			result.BarcodeHeight = GetDetectedResultsParam(MIL.M_BARCODE_HEIGHT);
			result.ApertureSize = GetDetectedResultsParam(MIL.M_APERTURE_SIZE);
			result.GridSizeX = GetDetectedResultsParam(MIL.M_MODULE_SIZE_X);
			result.GridSizeY = GetDetectedResultsParam(MIL.M_MODULE_SIZE_Y);

			result.Is1DBarcode = m_is1DBarcode;

			if (m_enableCheckPosition)
			{
				result.TopLeftX = GetDetectedResultsParam(MIL.M_TOP_LEFT_X);
				result.TopLeftY = GetDetectedResultsParam(MIL.M_TOP_LEFT_Y);
				result.TopRightX = GetDetectedResultsParam(MIL.M_TOP_RIGHT_X);
				result.TopRightY = GetDetectedResultsParam(MIL.M_TOP_RIGHT_Y);
				result.BottomLeftX = GetDetectedResultsParam(MIL.M_BOTTOM_LEFT_X);
				result.BottomLeftY = GetDetectedResultsParam(MIL.M_BOTTOM_LEFT_Y);
				result.BottomRightX = GetDetectedResultsParam(MIL.M_BOTTOM_RIGHT_X);
				result.BottomRightY = GetDetectedResultsParam(MIL.M_BOTTOM_RIGHT_Y);
			}
		}
		/// <summary>
		/// Accepts spaced and unspaced spellings, and unknown names fall back to Code 128. The
		/// BarcodeType string stays as given, so Is1DBarcode judges the original name.
		/// </summary>
		private int GetBarcodeTypeId(string barcodeType)
		{
			switch (barcodeType)
			{
				case "4-State": return BarcodeTypeValues.M_4_STATE;
				case "Codabar": return BarcodeTypeValues.M_CODABAR;
				case "Code39": 
				case "Code 39": return BarcodeTypeValues.M_CODE39;
				case "Code93":
				case "Code 93": return BarcodeTypeValues.M_CODE93;
				case "Code128": 
				case "Code 128": return BarcodeTypeValues.M_CODE128;
				case "EAN8":
				case "EAN 8": return BarcodeTypeValues.M_EAN_8;
				case "EAN 13":
				case "EAN13": return BarcodeTypeValues.M_EAN_13;
				case "EAN 14":
				case "EAN14": return BarcodeTypeValues.M_EAN_14;
				case "GS1-128":
				case "GS1_128": return BarcodeTypeValues.M_GS1_128;
				case "GS1_DataBar": return BarcodeTypeValues.M_GS1_DATABAR;
				case "Industerial25":
				case "Industrial25": return BarcodeTypeValues.M_INDUSTRIAL25;
				case "Interleaved25": return BarcodeTypeValues.M_INTERLEAVED25;
				case "Pharmacode": return BarcodeTypeValues.M_PHARMACODE;
				case "Planet": return BarcodeTypeValues.M_PLANET;
				case "UPC-A":
				case "UPC_A": return BarcodeTypeValues.M_UPC_A;
				case "UPC-E":
				case "UPC_E": return BarcodeTypeValues.M_UPC_E;
				case "Aztec": return BarcodeTypeValues.M_AZTEC;
				case "Datamatrix":return BarcodeTypeValues.M_DATAMATRIX;
				case "Maxicode": return BarcodeTypeValues.M_MAXICODE;
				case "QRCode":return BarcodeTypeValues.M_QRCODE;
				case "Micro QRCode":
				case "MicroQRCode": return BarcodeTypeValues.M_MICRO_QRCODE;
				case "PDF417":return BarcodeTypeValues.M_PDF417;
				case "Micro PDF417":
				case "MicroPDF417": return BarcodeTypeValues.M_MICRO_PDF417;
				case "Truncated PDF417":
				case "Truncated_PDF417": return BarcodeTypeValues.M_TRUNCATED_PDF417;
				default:return BarcodeTypeValues.M_CODE128;
			}
		}
		/// <summary>
		/// Returns one spelling per id, and each one is accepted by both GetBarcodeTypeId and
		/// Is1DBarcode. Unknown ids give the empty string.
		/// </summary>
		private string BarcodeTypeIdToName(int barcodeTypeId)
		{
			switch (barcodeTypeId)
			{
				case BarcodeTypeValues.M_4_STATE: return "4-State";
				case BarcodeTypeValues.M_CODABAR: return "Codabar";
				case BarcodeTypeValues.M_CODE39: return "Code 39";
				case BarcodeTypeValues.M_CODE93: return "Code 93";
				case BarcodeTypeValues.M_CODE128: return "Code 128";
				case BarcodeTypeValues.M_EAN_8: return "EAN 8";
				case BarcodeTypeValues.M_EAN_13: return "EAN 13";
				case BarcodeTypeValues.M_EAN_14: return "EAN 14";
				case BarcodeTypeValues.M_GS1_128: return "GS1-128";
				case BarcodeTypeValues.M_GS1_DATABAR: return "GS1_DataBar";
				case BarcodeTypeValues.M_INDUSTRIAL25: return "Industerial25";
				case BarcodeTypeValues.M_INTERLEAVED25: return "Interleaved25";
				case BarcodeTypeValues.M_PHARMACODE: return "Pharmacode";
				case BarcodeTypeValues.M_PLANET: return "Planet";
				case BarcodeTypeValues.M_UPC_A: return "UPC-A";
				case BarcodeTypeValues.M_UPC_E: return "UPC-E";
				case BarcodeTypeValues.M_AZTEC: return "Aztec";
				case BarcodeTypeValues.M_DATAMATRIX: return "Datamatrix";
				case BarcodeTypeValues.M_MAXICODE: return "Maxicode";
				case BarcodeTypeValues.M_QRCODE: return "QRCode";
				case BarcodeTypeValues.M_MICRO_QRCODE: return "Micro QRCode";
				case BarcodeTypeValues.M_PDF417: return "PDF417";
				case BarcodeTypeValues.M_MICRO_PDF417: return "Micro PDF417";
				case BarcodeTypeValues.M_TRUNCATED_PDF417: return "Truncated PDF417";
				default: return "";
			}
		}
		/// <summary>
		/// Rounds half up by adding 0.5 and truncating: 2.6 becomes 3 and prints "B", while 2.4
		/// becomes 2 and prints "C". A value of 5, or anything else outside 0 to 4, prints "-".
		/// </summary>
		public string GetGradeString(double Grade)
		{
			switch ((int)((Grade) + 0.5))
			{
				case 4: return "A"; 
				case 3: return "B"; 
				case 2: return "C"; 
				case 1: return "D"; 
				case 0: return "F"; 
				case 5: return "-"; 
				default: return "-"; 
			}
		}
		/// <summary>
		/// Same mapping, except that a '0' mask character prints "x" whatever the grade.
		/// </summary>
		public string GetGradeString(double Grade, char flag)
		{
			if (flag == '0')
			{
				return "x";
			}
			switch ((int)((Grade) + 0.5))
			{
				case 4: return "A";
				case 3: return "B";
				case 2: return "C";
				case 1: return "D";
				case 0: return "F";
				case 5: return "-";
				default: return "-";
			}
		}
		/// <summary>
		/// Maps MIL status numbers to result errors and is called only on failure paths. Unlisted
		/// numbers give Unknown.
		/// </summary>
		public BarcodeDetectionErrorId GetOBRErrorEnum(int err)
		{
			switch (err)
			{
				case 2: return BarcodeDetectionErrorId.ErrorCorrectionUnknown;
				case 3: return BarcodeDetectionErrorId.ErrorCorrectionUnknown;
				case 11: return BarcodeDetectionErrorId.NoResult;
				case 8: return BarcodeDetectionErrorId.NoResult;
				case 9: return BarcodeDetectionErrorId.EncodingError;
				case 6: return BarcodeDetectionErrorId.Timeout;
				case 10: return BarcodeDetectionErrorId.EncodingUnknown;
				default:

					return TubeContracts.Enums.BarcodeDetectionErrorId.Unknown;
			}
		}
		/// <summary>
		/// ORs the flag into error, keeping any bits set earlier, such as NotFound.
		/// </summary>
		private void CheckGradingAcceptance(double grade, ref BarcodeDetectionErrorId error )
		{
			// Rounds half up before comparing; with the minimum at 4, an overall grade of 3 sets
			// GradingNotAccepted.
			if ((MIL_INT)(grade + 0.5) < MinimumGradingAcceptanceLevel)
			{
				error |= BarcodeDetectionErrorId.GradingNotAccepted;
			}
		}

        //Rotation: 90|180|270
        unsafe private void RotateImage8bpp(int rotationType)
        {
            // A 180 turn writes into the same-size image; 90 and 270 write into the transposed
            // one.
            BitmapData bitmapData;

            if (rotationType == 180)
            {
                 bitmapData = grayImageLive_180.Lock();
            }
            else
            {
                 bitmapData = grayImageLive_90_270.Lock();
            }

            // The source uses the caller's stride and the destination uses the locked bitmap's
            // stride; they can differ because of row padding.
            var src = (byte*)(void*)(IntPtr)m_imgPtr;
            var dst = (byte*)(void*)bitmapData.Scan0;
            var width = m_imgWidth;
            var height = m_imgHeight;
            var stride = m_imgStride;
            var stride1 = bitmapData.Stride;
            var row = height - 1;
            var col = width - 1;

            if (rotationType == 90)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        // Source pixel (x, y) lands at destination row x, column height−1−y, a
                        // clockwise quarter turn. In a 4×3 frame, top-left (0,0) goes to row 0,
                        // column 2: the top-right of the 3×4 result.
                        dst[i * stride1 + (row - j)] = src[j * stride + i];
                    }
                }
            }
            else if (rotationType == 180)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        // Pixel (x, y) moves to (width−1−x, height−1−y); in a 4×3 frame, (0,0)
                        // goes to (3,2).
                        dst[(row - j) * stride1 + (col - i)] = src[j * stride + i];
                    }
                }
            }
            else if (rotationType == 270)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        // Pixel (x, y) lands at row width−1−x, column y, a counter-clockwise
                        // quarter turn. In a 4×3 frame, (0,0) goes to row 3, column 0: the
                        // bottom-left.
                        dst[(col - i) * stride1 + j] = src[j * stride + i];
                    }
                }
            }

            // Unlocks the same image that was locked, so its bitmap is released before MIL grades
            // the buffer.
            if (rotationType == 180)
            {
                grayImageLive_180.Unlock(bitmapData);
            }
            else
            {
                grayImageLive_90_270.Unlock(bitmapData);
            }
        }
    }
}
