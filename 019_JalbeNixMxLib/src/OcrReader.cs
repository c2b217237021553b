/*
 * Wraps a MIL OCR context to read one text string from a single-band 8-bit image held in caller
 * memory. The constructor allocates a result, a graphics list and a font context, either generic
 * or restored from a file, then applies speed, polarity and rotation, preprocessing the context
 * after each. SetDecodingImageInfo builds an image buffer over the caller's pointer and sets a
 * rectangular region whose corner and size follow the rotation. Process reads the string into the
 * caller's result, along with a score. Calls go constructor, SetDecodingImageInfo, Process
 * (repeatable), and finally Release, which frees the MIL handles.
 */
using Matrox.MatroxImagingLibrary;
using NLog;
using System;
using System.Drawing;
using System.Text;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;
using static Matrox.MatroxImagingLibrary.MIL;

namespace JalbeNix.MxLib
{ 
    /// <summary>
    /// MxLib specific number recognition
    /// </summary>
    public class OcrReader : INumberRecognition
    {
        /// <summary>
        /// Capacity of StringResult, which is sized one larger than this.
        /// </summary>
        const int STRING_MAX_SIZE = 100;
        public int StringCharNumber = 0;

        #region Private members 

        /// <summary>
        /// Geometry of the last image passed to SetDecodingImageInfo.
        /// </summary>
        private int m_imgWidth;
        private int m_imgHeight;
        private int m_imgStride;

        private IntPtr m_imgPtr;

        /// <summary>
        /// MIL handles start as M_NULL and are allocated in the constructor or
        /// SetDecodingImageInfo, then freed in Release.
        /// </summary>
        private MIL_ID MilImage = M_NULL;
        private MIL_ID MilOcrContext = M_NULL;
        private MIL_ID MilOcrResult = M_NULL;
        private MIL_ID MilRegionList = M_NULL;
        /// <summary>
        /// Every allocation in this class is made on the system held by the LibraryLoader
        /// singleton.
        /// </summary>
        private MIL_ID m_MilSystem = LibraryLoader.Instance.MilSystem;

        /// <summary>
        /// MocrGetResult writes the recognized text into this builder during Process.
        /// </summary>
        public StringBuilder StringResult = new StringBuilder(STRING_MAX_SIZE + 1);
        /// <summary>
        /// Reset to 0 on each Process and set only when a string was read, so a miss reports 0.
        /// </summary>
        private double m_score = 0;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Allocates the result and region list first, then applies speed, polarity and rotation.
        /// When a config file is given, the font is restored before these settings so they act on
        /// the loaded context; without one, a generic font context is allocated for them.
        /// </summary>
        public OcrReader(bool foregroundColorBlack = true, NumberRecognitionSpeed recognitionSpeed = NumberRecognitionSpeed.Medium, double rotation = 0, string configFile = null)
        {
            // Must be set before the branch below, which reads it to choose between a generic and
            // a restored font.
            ConfigFile = configFile;
            MocrAllocResult(m_MilSystem, 0x10000000L, ref MilOcrResult);
            MilRegionList = MgraAllocList(m_MilSystem, M_DEFAULT, M_NULL);

            // Null and empty paths are treated alike: a generic font context is allocated instead
            // of reading a file.
            if (ConfigFile == null || ConfigFile == "")
            {
                MocrAllocFont(m_MilSystem, M_GENERIC, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, M_DEFAULT, ref MilOcrContext);
                RecognitionSpeed = recognitionSpeed;
                IsForegroundDarkOnBright = foregroundColorBlack;
                RotationDegrees = rotation;
                MocrPreprocess(MilOcrContext, 0x10000000L);
                return;
            }

            // The font context is restored from the file before the setters below run, so they
            // modify the loaded context.
            MocrRestoreFont(ConfigFile, 0x10L, m_MilSystem, ref MilOcrContext);

            RecognitionSpeed = recognitionSpeed;
            IsForegroundDarkOnBright = foregroundColorBlack;
            RotationDegrees = rotation;

            MocrPreprocess(MilOcrContext, M_DEFAULT);
        }

        /// <summary>
        /// Sets image info.
        /// </summary>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="stride">Image stride.</param>
        /// <param name="imgPtr">Image pointer.</param>
        /// <param name="doApplyRotation180"> Do additional +180 deg rotation if true.</param>
        public void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr, bool doApplyRotation180)
        {
            m_imgWidth = width;
            m_imgHeight = height;
            m_imgStride = stride;
            m_imgPtr = imgPtr;

            // Any buffer from an earlier call is freed before the new one is created, so calling
            // this repeatedly keeps only one image handle.
            if (MilImage != M_NULL)
            {
                MbufFree(MilImage);
                MilImage = M_NULL;
            }

            // Creates a single-band 8-bit buffer of width by height over imgPtr, using the
            // caller's stride.
            MbufCreateColor(m_MilSystem, 1, width, height, 8, 20L, 65536L, stride, ref imgPtr, ref MilImage); 

            // RotationDegrees itself is not changed; the extra half turn applies only to this
            // image, e.g. 270 becomes (270+180)%360 = 90.
            var rot = RotationDegrees;
            if (doApplyRotation180)
            {
                rot = (rot + 180) % 360;
            }

            // Clearing first leaves at most one rectangle in the list; an angle other than 0, 90,
            // 180 or 270 (e.g. 45) adds none.
            MgraClear(M_DEFAULT, MilRegionList);

            if (rot == 0)
            {
                // Each branch places the rectangle's corner and swaps width and height for quarter
                // turns; e.g. a 640x480 image at 90 starts at (0,479) with size 480x640.
                MgraRectAngle(M_DEFAULT, MilRegionList, 0, 0, width, height, rot, 128L);                
            }
            else if (rot == 90)
            {
                MgraRectAngle(M_DEFAULT, MilRegionList, 0, height-1, height, width, rot, 128L);
            }
            else if (rot == 180)
            {
                 MgraRectAngle(M_DEFAULT, MilRegionList, width-1, height-1, width, height, rot, 128L);
            }
            else if (rot == 270)
            {
                MgraRectAngle(M_DEFAULT, MilRegionList, width-1, 0, height, width, rot, 128L); 
            }

            // Sets the rectangle drawn above as the buffer's region.
            MbufSetRegion(MilImage, MilRegionList, M_DEFAULT, M_DEFAULT, M_DEFAULT);
            
            // The context is preprocessed again after the control change, before the next read.
            MocrControl(MilOcrContext, 87L, 1073741824L);
            MocrPreprocess(MilOcrContext, M_DEFAULT);
        }

        /// <summary>
        /// Gets or sets the clockwise rotation of the image in degrees.
        /// Yes this is +ccw from image/sensor frame.
        /// +cw for the user/printed "RD" side.
        /// This works since the sensor is upside down.
        /// </summary>
        /// <value>The rotation.</value>
        public double RotationDegrees
        {
            get;
            set;
        }

        /// <summary>
        /// Whether foreground is dark on bright background or not, and vice-versa
        /// </summary>
        public bool IsForegroundDarkOnBright
        {
            get
            {
                // Reports true only when the inquired value equals 256.
                return (MocrInquire(MilOcrContext, 549755813892L, M_NULL) == 256L) ? true : false;
            }
            set
            {
                // The font is modified only when the requested value differs from the current one,
                // so assigning the same value twice does not apply the change twice.
                if (value != IsForegroundDarkOnBright)
                {
                    MocrModifyFont(MilOcrContext, 2L, M_DEFAULT);
                }
                MocrPreprocess(MilOcrContext, M_DEFAULT);
            }
        }

        /// <summary>
        /// Gets or sets reading speed (only two options: M_MEDIUM and M_HIGH).
        /// </summary>
        public NumberRecognitionSpeed RecognitionSpeed
        {
            get
            {
                // The inquired value is cast straight to the enum, so it only maps back if the
                // enum values match the MIL speed values.
                return (NumberRecognitionSpeed)(int)MocrInquire(MilOcrContext, 549755813896L, M_NULL);
            }
            set
            {
                // Medium maps to medium speed, and every other value maps to high speed.
                MocrControl(MilOcrContext, MIL.M_SPEED, value == NumberRecognitionSpeed.Medium ? M_MEDIUM : M_HIGH);
                MocrPreprocess(MilOcrContext, M_DEFAULT);
            }
        }

        /// <summary>
        /// Font model file
        /// </summary>
        public string ConfigFile
        {
            get;
            set;
        }

        /// <summary>
        /// Whether result is constrained by model or not, and vice-versa
        /// </summary>
        public bool IsContextConstrained
        {
            get
            {
                return (MocrInquire(MilOcrContext, 549890031616L, M_NULL) == 1073741824L) ? true : false;
            }
            set
            {
                // True and false each select one of two fixed control values, then the context is
                // preprocessed.
                MocrControl(MilOcrContext, 535L, value ? 1073741824L : 536870912L);
                MocrPreprocess(MilOcrContext, M_DEFAULT);
            }
        }
        /// <summary>
        /// Score for result
        /// </summary>
        public double Score
        {
            // Score of the most recent Process call.
            get { return m_score; }
        }

        /// <summary>
        /// Accessing these members throws NotSupportedException; only the aspect ratio min/max
        /// factors are plain stored properties.
        /// </summary>
        public string Font { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int FontSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string FontCharacters { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int ReadTimeout_ms { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public double StringScale { get { throw new NotSupportedException(); } }
        public double StringAspectRatio { get { throw new NotSupportedException(); } }
        public double StringAspectRatioMinFactor { get; set; }
        public double StringAspectRatioMaxFactor { get; set; }
        public int StringSizeMin { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int StringSizeMax { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Error printing is switched off while handles are freed and restored in finally. An
        /// exception is logged rather than rethrown, so Release does not throw.
        /// </summary>
        public void Release()
        {
            try
            {
                MappControl(M_DEFAULT, M_ERROR, M_PRINT_DISABLE);

                if (MilImage != M_NULL)
                {
                    MbufFree(MilImage);
                    MilImage = M_NULL;
                }

                // The list, result and context are freed without M_NULL checks, unlike the image
                // buffer above.
                MgraFree(MilRegionList);
                MocrFree(MilOcrResult);
                MocrFree(MilOcrContext);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failure during release of ocr object!");
            }
            finally
            {
                MappControl(M_DEFAULT, M_ERROR, M_PRINT_ENABLE);
            }
        }

        /// <summary>
        /// SetDecodingImageInfo must have run first, since the read uses MilImage and its region.
        /// DefectCode is cleared first so a successful read reports 0.
        /// </summary>
        public void Process(ref INumberRecognitionResult result)
        {
            result.DefectCode = 0;

            MocrReadString(MilImage, MilOcrContext, MilOcrResult);
            StringResult.Append("");
            m_score = 0;

            MIL_INT fullResult = 0;
            // The result is queried for a count; a value of at least 1 means a string was read.
            MocrGetResult(MilOcrResult, 549755813962L, ref fullResult);

            if (fullResult >= 1)
            {
                MocrGetResult(MilOcrResult, 3L, StringResult);
                MocrGetResult(MilOcrResult, 5120L, ref m_score);
                // Line breaks in the text become single spaces, e.g. "12\r\n34" becomes "12 34".
                result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString());
            }
            else if (fullResult < 1)
            {
                // With no string read, Data is left untouched and only the defect code is set.
                result.DefectCode = NumberRecognitionErrorId.NotFound;
            }
            else
            {
                result.DefectCode = NumberRecognitionErrorId.Unknown;
            }
        }

        /// <summary>
        /// Empty body; calling it has no effect.
        /// </summary>
        public void DrawString(IntPtr imgPtr, int width, int height, Color color)
        {

        }

        /// <summary>
        /// Empty body; calling it has no effect.
        /// </summary>
        public void FindSetBestFontSize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0)
        {

        }


        /// <summary>
        /// Empty body; calling it has no effect.
        /// </summary>
        public void ProcessAndInitilize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0)
        {

        }

    }
}
