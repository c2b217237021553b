namespace ImageProcessingTool {
    public partial class FormMain : System.Windows.Forms.Form {
        public const string DebugImagesDir = "DebugImages";
        private const int EditControlDist = 140;
        private const int VerticalControlDistance = 12;
        private const int DefaultSimpleControlHeight = 20;
        private const string InitialImageDirectory = "C:\\samples\\Gouda\\single";
        private const string DialogImageFormatString = "Image files (*.bmp, *.png, *.gif, *.jpeg, *.jpg, *.tiff, *.wmf, *.raw)|*.bmp;*.png;*.gif;*.jpeg;*.jpg;*.tiff;*.wmf;*.raw";
        private ImageUI.DrawingContextImageProcessingTool drawingContext;
        private ImageUI.ImageSelector imageSelector;
        private bool waitForImagePoint;
        private System.Action<System.Drawing.Point> imagePointAction;
        private ImagingCore.Contracts.IRegistration nqRegistration;
        private Brilato.Core.ImageProcessing.Image referenceUpsampleImage;
        private Brilato.Core.ImageProcessing.Image liveUpsampleImage;
        private const int timeMeasurementLoop = 10;
        private int selectedImageCounter;
        private FormHistogram histoWindow;
        private Form1DGrayValueDistribution grayValueProfileWindow;
        private Camera currentCamera;
        private bool cameraStarted;
        private FormZoneEditor zoneEditor;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem imageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.PictureBox pictureBoxMain;
        private System.Windows.Forms.Panel panelThumbs;
        private System.Windows.Forms.Panel panelInfo;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cropToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cloneToolStripMenuItem;
        private System.Windows.Forms.ComboBox comboBoxAlgorithms;
        private System.Windows.Forms.Panel panelMethods;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox comboBoxIterations;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.Button buttonRun;
        private System.Windows.Forms.Label labelIterations;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem histogramToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem grayValueProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fullViewToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelWidth;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelHeight;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel10;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelX;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel12;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelY;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelR;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel6;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelG;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel8;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelB;
        private System.Windows.Forms.ToolStripMenuItem fromCameraToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelSelected;
        private System.Windows.Forms.ToolStripMenuItem transformToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuRotate32bpp90;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuRotate32bpp180;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuRotate32bpp270;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelElapsed;
        private System.Windows.Forms.ToolStripMenuItem imageProcessingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem edgesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sobelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smoothToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem meanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rankToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem medianToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minimumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem maximumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem adaptiveLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem adaptiveComplexToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxRankKernelSize;
        private System.Windows.Forms.ToolStripMenuItem colorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toGrayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem averageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem medianToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem minimumToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem maximumToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem perceptiveToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem kernelSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxSmoothKernelSize;
        private System.Windows.Forms.ToolStripMenuItem binaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem boundaryTracingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contourizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thinningToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stentifordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem structuringElementsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem briviViaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fillToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem simpleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kernelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem invertToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem labelExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runLabelExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem intermediateImagesLabelExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem edgeExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runEdgeExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem intermediateImagesEdgeExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem thresholdEdgeExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox thresholdValueEdgeExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fillOuterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem floodFillToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem byMouseFillToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem morphologyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem erosionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dilationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closingToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem kernelSizeMorphologyToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox kernelSizeValueMorphologyToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelProcessingTime;
        private System.Windows.Forms.ToolStripMenuItem matrixExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runMatrixExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem intermediateImagesMatrixExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem thresholdMatrixExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox thresholdValueMatrixExtractionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getBiggestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getBoundaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getSeparatedToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox comboBoxSEMorphologyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem presentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contourEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem areaDetectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem averagingRunToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem averagingGridSizeXToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxAveragingGridSizeX;
        private System.Windows.Forms.ToolStripMenuItem gridSizeYToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxAveragingGridSizeY;
        private System.Windows.Forms.ToolStripMenuItem averagingMarginToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxAveragingMargin;
        private System.Windows.Forms.ToolStripMenuItem averagingImproveXPositionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem qualityLossPercentageToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox qualityLossPercentageToolStripComboBox;
        private System.Windows.Forms.ToolStripMenuItem similarityThresholdToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox similarityThresholdToolStripComboBox;
        private System.Windows.Forms.ToolStripMenuItem lineDetectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eigenValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem transformToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem downscaleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem downScaleDividerTtoolStripMenuItem2;
        private System.Windows.Forms.ToolStripComboBox downScaleDividerTtoolStripComboBox1;
        private System.Windows.Forms.ToolStripMenuItem miscToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem squarePatternCornersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem arithmeticalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem subtractToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Add;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Subtract;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Multiply;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Divide;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_And;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Or;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Xor;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Complement;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox_ArithmeticalBias;
        private System.Windows.Forms.ToolStripMenuItem segmentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem floodFillToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem floodFillRunToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_FloodFillThreshold;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxFloodFillThreshold;
        private System.Windows.Forms.ToolStripMenuItem matchingToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripTextBox matchingSADSearchWidthTtoolStripTextBox;
        private System.Windows.Forms.ToolStripTextBox matchingSADSearchHeightToolStripTextBox;
        private System.Windows.Forms.ToolStripMenuItem unmanagedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blurToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fastBlur3x3BGRAToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem centroidToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem horizontalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem verticalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem featuresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem distanceMonitoringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem processToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox2;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox2;
        private System.Windows.Forms.ToolStripMenuItem MatchingToolStripMenuItem7;
        private System.Windows.Forms.ToolStripComboBox SearchMethodtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem roiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxRoiX;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxRoiY;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxRoiWidth;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxRoiHeight;
        private System.Windows.Forms.ToolStripMenuItem upsampleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem12;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem13;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox4;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelRoi;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelRoiValue;
        private System.Windows.Forms.ToolStripMenuItem SubPixelParametersToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox SubPixelDisabletoolStripComboBox4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem16;
        private System.Windows.Forms.ToolStripTextBox SubPixelRegSearchWidthtoolStripTextBox7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem17;
        private System.Windows.Forms.ToolStripTextBox SubPixelRegSearchHeighttoolStripTextBox8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem14;
        private System.Windows.Forms.ToolStripTextBox SubPixelXtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15;
        private System.Windows.Forms.ToolStripTextBox SubPixelYtoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem absoluteDifferenceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem edgesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem sobelEdgesUnmanagedToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem gaussianBlurUnmanagedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thresholdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem otsuThresholdUnmanagedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem featureMapToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cannyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem featureMapCannyPprocessToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem maxHysteresisThresholdtoolStripMenuItem18;
        private System.Windows.Forms.ToolStripTextBox maxHysteresisThresholdtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem minHysteresisThresholdtoolStripMenuItem19;
        private System.Windows.Forms.ToolStripTextBox minHysteresisThresholdtoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem18;
        private System.Windows.Forms.ToolStripTextBox gaussianMaskSizetoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem19;
        private System.Windows.Forms.ToolStripTextBox sigmaForGaussianKerneltoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem20;
        private System.Windows.Forms.ToolStripTextBox performEdgeDilationTwicetoolStripTextBox5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator18;
        private System.Windows.Forms.ToolStripMenuItem biasToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox BiasOtsuThresholdUnmannagedtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem unmanagedToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cannyUnmanagedtoolStripMenuItem21;
        private System.Windows.Forms.ToolStripMenuItem featureMapCannyUnmanagedProcesstoolStripMenuItem22;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator19;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem23;
        private System.Windows.Forms.ToolStripTextBox maxHysteresisThresholdCannyUnmanagedtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem24;
        private System.Windows.Forms.ToolStripTextBox minHysteresisThresholdCannyUnmanagedtoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem25;
        private System.Windows.Forms.ToolStripTextBox gaussianMaskSizeCannyUnmanagedtoolStripTextBox7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem26;
        private System.Windows.Forms.ToolStripTextBox sigmaCannyUnmanagedtoolStripTextBox8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem27;
        private System.Windows.Forms.ToolStripTextBox performEdgeDilationTwiceCannyUnmanagedtoolStripTextBox9;
        private System.Windows.Forms.ToolStripMenuItem gaussianSobelOtsuToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem GaussianSobelOtsuProcessToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator20;
        private System.Windows.Forms.ToolStripMenuItem thresholdBiasToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox ThresholdBiasGSOUnmanagedtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem edgeDilationToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox EdgeDilationGSOUnmanagedtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem processToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripComboBox deltaEtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem concatenateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cropToEndToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem barcodeDecoderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BarcodeDecoderPprocessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator22;
        private System.Windows.Forms.ToolStripComboBox BarcodeDecoderMethodtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem ocrToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OCRprocessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator23;
        private System.Windows.Forms.ToolStripComboBox OCRtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem redChannelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem greenChannelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blueChannelToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox ocrForegroundtoolStripComboBox3;
        private System.Windows.Forms.ToolStripComboBox obrForegroundtoolStripComboBox3;
        private System.Windows.Forms.ToolStripComboBox obrTypetoolStripComboBox3;
        private System.Windows.Forms.ToolStripComboBox obrGradingtoolStripComboBox3;
        private System.Windows.Forms.ToolStripTextBox obrRotationtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem fontToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fontNametoolStripMenuItem21;
        private System.Windows.Forms.ToolStripTextBox fontNametoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem fontSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox fontSizetoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem fontCharsToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox fontCharstoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem rotationdegreesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem21;
        private System.Windows.Forms.ToolStripTextBox ocrRotationtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem obrtimeoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox obrTimeouttoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem ocrTimeouttoolStripMenuItem22;
        private System.Windows.Forms.ToolStripTextBox ocrTimeouttoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem colorToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toGrayToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem UnmanagedColorToGrayAaverageToolStripMenuItem1;
        private System.Windows.Forms.ToolStripComboBox checkQuietZoneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem speedToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox obrSpeedtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem speedToolStripMenuItem1;
        private System.Windows.Forms.ToolStripTextBox ocrSpeedtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem UnmanagedColorToGrayAaverageprocessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator24;
        private System.Windows.Forms.ToolStripMenuItem rotationToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox UnmanagedColorToGrayAaverageRotationDegreetoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem compareToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox enableDetectBarcodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem briviViaToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem briviviaProcessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem performanceMeasuresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromGrayToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox obrGrayConversionTypetoolStripComboBox3;
        private System.Windows.Forms.ToolStripComboBox ocrGrayConversionTypetoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem combineImagesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator25;
        private System.Windows.Forms.ToolStripMenuItem numberOfThreadsToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox briviviaNoThreadstoolStripTextBox5;
        private System.Windows.Forms.ToolStripComboBox ocrAutoDetecttoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem textDetectionGridSizeHeighttextDetectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textDetectionprocessToolStripMenuItem2P;
        private System.Windows.Forms.ToolStripMenuItem perspectiveRegisterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem perspectiveRegistrationPprocessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem downSampleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downSampleProcessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripComboBox matchingEnableDownSamplingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem morphologyToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem morphologyPprocessToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator26;
        private System.Windows.Forms.ToolStripComboBox morphologyToolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem radiusToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator27;
        private System.Windows.Forms.ToolStripMenuItem gridSizeWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionGridSizeWidth;
        private System.Windows.Forms.ToolStripMenuItem gridSizeHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem frameHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionFrameHeight;
        private System.Windows.Forms.ToolStripTextBox textDetectionGridSizeHeight;
        private System.Windows.Forms.ToolStripMenuItem textZoneToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionZoneRoiX;
        private System.Windows.Forms.ToolStripTextBox textDetectionZoneRoiY;
        private System.Windows.Forms.ToolStripTextBox textDetectionZoneRoiWidth;
        private System.Windows.Forms.ToolStripTextBox textDetectionZoneRoiHeight;
        private System.Windows.Forms.ToolStripComboBox obrGradesReprotingMethod;
        private System.Windows.Forms.ToolStripMenuItem minMaxToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem processToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator28;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemMinMaxErosion;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxMinMaxErosion;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemMinMaxDilation;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxMinMaxDilation;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLightToleranceGray;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxLightToleranceGray;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLightToleranceGreen;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxLightToleranceGreen;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemColorToleranceGray;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxColorToleranceGray;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemColorToleranceGreen;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxColorToleranceGreen;
        private System.Windows.Forms.ToolStripMenuItem absoluteDifference128ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mirrorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem horizontalToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem verticalToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem reigstrationBoxSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionRegBoxWidthtoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox textDetectionRegBoxHeighttoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionRegBoxSearchtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem eNBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem grRGBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyRectangleToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox textDetectionUseSSDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cornersToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersMaxNotoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersQualityLeveltoolStripMenuItem28;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersDistancetoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersBlockSizetoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersUseHarristoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox textDetectionCornersHarrisParamtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem obrSearchAngleTolerancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox obrSearchAngleTolerancetoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem calibrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem distortToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undistortToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem demosaicingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DemosaicingPprocessToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator29;
        private System.Windows.Forms.ToolStripMenuItem firstRedToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox DemosaicingFristRedXtoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox DemosaicingFristRedYtoolStripTextBox5;
        private System.Windows.Forms.ToolStripComboBox DemosaicingMethodtoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem numberOfThreadsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripTextBox DemosaicingNumThreadstoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem gainToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox DemosaicingGaintoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem colorCorrectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox ColorCorrectionBtoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox ColorCorrectionGtoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox ColorCorrectionRtoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem kToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox DemosaicingSaturationMatixKtoolStripTextBox5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator31;
        private System.Windows.Forms.ToolStripComboBox DemosaicingEnableMODEtoolStripComboBox3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator30;
        private System.Windows.Forms.ToolStripMenuItem ocrReaderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OcrReaderprocessToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator32;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem22;
        private System.Windows.Forms.ToolStripTextBox OcrReaderRotationtoolStripTextBox5;
        private System.Windows.Forms.ToolStripComboBox OcrReaderGrayConversiontoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem configurationFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox OcrReaderConfigFile;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem28;
        private System.Windows.Forms.ToolStripTextBox OcrReaderSpeed;
        private System.Windows.Forms.ToolStripComboBox OcrReaderForeground;
        private System.Windows.Forms.ToolStripMenuItem enableIndividualGrade1DToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox OBREnableIndividualGrade1D;
        private System.Windows.Forms.ToolStripMenuItem enableIndividualGrade2DToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox OBREnableIndividualGrade2D;
        private System.Windows.Forms.ToolStripMenuItem aspectRatioToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox ocrAspectRatioMintoolStripTextBox5;
        private System.Windows.Forms.ToolStripTextBox ocrAspectRatioMaxtoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem numberOfCharactersToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox ocrNumberOfCharactersMintoolStripTextBox6;
        private System.Windows.Forms.ToolStripTextBox ocrNumberOfCharactersMaxtoolStripTextBox6;
        private System.Windows.Forms.ToolStripMenuItem minimumQualityScoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox ocrMinimumQualityScoretoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem toBGRAToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem30;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator33;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem29;
        private System.Windows.Forms.ToolStripTextBox toBGRAnoThreadstoolStripTextBox5;
        private System.Windows.Forms.ToolStripMenuItem whiteBalanceToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox ToBgraWbEnabletoolStripComboBox3;
        private System.Windows.Forms.ToolStripTextBox ToBgraWbShiftDividertoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem31;
        private System.Windows.Forms.ToolStripMenuItem TextureInspectiontoolStripMenuItem32;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator34;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem33;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionGridSizeWidth;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem34;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionGridSizeHeight;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem35;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionFrameHeight;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem36;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionZoneRoiX;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionZoneRoiY;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionZoneRoiWidth;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionZoneRoiHeight;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem37;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem38;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionRegistrationBoxWidth;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionRegistrationBoxHeight;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem39;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionRegistrationSearch;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem40;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersMaxNo;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersQualityLevel;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersDistance;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersBlockSize;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersUseHarris;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionCornersHarrisParam;
        private System.Windows.Forms.ToolStripComboBox TextureInspectionUseSSD;
        private System.Windows.Forms.ToolStripComboBox TextureInspectionMethod;
        private System.Windows.Forms.ToolStripMenuItem TextureInspectionBblobs;
        private System.Windows.Forms.ToolStripComboBox TextureInspectionBlobsForegourndBlack;
        private System.Windows.Forms.ToolStripMenuItem lightToleranceToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsLionLightTolerance;
        private System.Windows.Forms.ToolStripMenuItem subsamplingToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionSubsamplingHorizontal;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionSubsamplingVertical;
        private System.Windows.Forms.ToolStripMenuItem TextureInspectionBlobsMenu;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsErosionDilationRadius;
        private System.Windows.Forms.ToolStripMenuItem blurRadiusToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlurRadius;
        private System.Windows.Forms.ToolStripMenuItem minimumSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMinSizeWidth;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMinSizeHeight;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMinPixelPercentage;
        private System.Windows.Forms.ToolStripComboBox TextureInspectionApplyRegistrationAfterPreprocessing;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem32;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMaxSizeWidth;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMaxSizeHeight;
        private System.Windows.Forms.ToolStripTextBox TextureInspectionBlobsMaxPixelPercentage;
        private System.Windows.Forms.ToolStripComboBox TextureInspectionSuppressBackgroundDefects;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator35;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem41;
        private System.Windows.Forms.ToolStripTextBox downSamplingSizeX;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem42;
        private System.Windows.Forms.ToolStripTextBox downSamplingSizeY;
        private System.Windows.Forms.ToolStripComboBox downSamplingFormat;
        private System.Windows.Forms.ToolStripMenuItem findRegistrationCornerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fiindWebBoundaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox positionAccurayLowToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox checkPositiontoolStripComboBox3;
        private System.Windows.Forms.ToolStripMenuItem maximumPixelToolStripMenuItem2;
        private System.Windows.Forms.ToolStripTextBox morphologyRadusX;
        private System.Windows.Forms.ToolStripTextBox morphologyRadusY;
    
        private System.Windows.Forms.ToolStripMenuItem algorithmsToolStripMenuItem;

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the menus, the status bar and the panels, and wires the handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ToolStripMenuItem M(string text, System.EventHandler click = null)
            {
                var item = new System.Windows.Forms.ToolStripMenuItem(text);
                if (click != null)
                    item.Click += click;
                return item;
            }

            System.Windows.Forms.ToolStripMenuItem P(string text, params System.Windows.Forms.ToolStripItem[] items)
            {
                var item = new System.Windows.Forms.ToolStripMenuItem(text);
                item.DropDownItems.AddRange(items);
                return item;
            }

            System.Windows.Forms.ToolStripComboBox C(string text, params string[] items)
            {
                var combo = new System.Windows.Forms.ToolStripComboBox();
                combo.Items.AddRange(items);
                combo.Text = text;
                return combo;
            }

            System.Windows.Forms.ToolStripTextBox T(string text)
            {
                return new System.Windows.Forms.ToolStripTextBox { Text = text };
            }

            System.Windows.Forms.ToolStripSeparator S()
            {
                return new System.Windows.Forms.ToolStripSeparator();
            }

            System.Windows.Forms.ToolStripStatusLabel L(string text)
            {
                return new System.Windows.Forms.ToolStripStatusLabel(text);
            }

            var kernelSizes = new[] { "3", "5", "7", "9", "11" };
            var foregrounds = new[] { "ForegroundBlack", "ForegroundWhite" };
            var grayConversions = new[] { "BlueChannel", "GreenChannel", "RedChannel", "Average" };
            var corners = new[] { "100", "0.01", "10", "3", "0", "0.04" };

            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.pictureBoxMain = new System.Windows.Forms.PictureBox();
            this.panelThumbs = new System.Windows.Forms.Panel();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.comboBoxAlgorithms = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelIterations = new System.Windows.Forms.Label();
            this.comboBoxIterations = new System.Windows.Forms.ComboBox();
            this.buttonRun = new System.Windows.Forms.Button();
            this.panelMethods = new System.Windows.Forms.Panel();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            // Image
            this.imageToolStripMenuItem = P("Image",
                this.loadToolStripMenuItem = M("Load...", this.loadToolStripMenuItem_Click),
                this.saveToolStripMenuItem = M("Save...", this.saveToolStripMenuItem_Click),
                this.saveAllToolStripMenuItem = M("Save all...", this.saveAllToolStripMenuItem_Click),
                this.fromCameraToolStripMenuItem = M("From camera", this.fromCameraToolStripMenuItem_Click),
                this.concatenateToolStripMenuItem = M("Concatenate", this.concatenateToolStripMenuItem_Click),
                this.compareToolStripMenuItem = M("Compare with previous", this.compareToolStripMenuItem_Click),
                this.combineImagesToolStripMenuItem = M("Combine with previous", this.combineImagesToolStripMenuItem_Click),
                this.fromGrayToolStripMenuItem = M("Gray to color", this.fromGrayToolStripMenuItem_Click),
                this.deleteToolStripMenuItem = M("Delete", this.deleteToolStripMenuItem_Click));

            // Edit
            this.editToolStripMenuItem = P("Edit",
                this.cropToolStripMenuItem = M("Crop", this.cropToolStripMenuItem_Click),
                this.cropToEndToolStripMenuItem = M("Crop to end", this.cropToEndToolStripMenuItem_Click),
                this.cloneToolStripMenuItem = M("Clone", this.cloneToolStripMenuItem_Click),
                this.copyRectangleToolStripMenuItem = M("Copy rectangle", this.copyRectangleToolStripMenuItem_Click),
                this.mirrorToolStripMenuItem = P("Mirror",
                    this.horizontalToolStripMenuItem1 = M("Horizontal", this.horizontalToolStripMenuItem1_Click),
                    this.verticalToolStripMenuItem1 = M("Vertical", this.verticalToolStripMenuItem1_Click)));

            // Tools
            this.toolsToolStripMenuItem = P("Tools",
                this.histogramToolStripMenuItem = M("Histogram", this.histogramToolStripMenuItem_Click),
                this.grayValueProfileToolStripMenuItem = M("Gray value profile", this.grayValueProfileToolStripMenuItem_Click),
                this.zoomToolStripMenuItem = P("Zoom",
                    this.zoomInToolStripMenuItem = M("Zoom in", this.zoomInToolStripMenuItem_Click),
                    this.zoomOutToolStripMenuItem = M("Zoom out", this.zoomOutToolStripMenuItem_Click),
                    this.fullViewToolStripMenuItem = M("Full view", this.fullViewToolStripMenuItem_Click)),
                this.roiToolStripMenuItem = P("ROI",
                    this.applyToolStripMenuItem = M("Apply", this.applyToolStripMenuItem_Click),
                    this.toolStripSeparator15 = S(),
                    this.toolStripMenuItem7 = P("X", this.toolStripTextBoxRoiX = T("0")),
                    this.toolStripMenuItem8 = P("Y", this.toolStripTextBoxRoiY = T("0")),
                    this.toolStripMenuItem9 = P("Width", this.toolStripTextBoxRoiWidth = T("100")),
                    this.toolStripMenuItem10 = P("Height", this.toolStripTextBoxRoiHeight = T("100"))),
                this.algorithmsToolStripMenuItem = M("Algorithms panel", this.algorithmsToolStripMenuItem_Click),
                this.presentationToolStripMenuItem = P("Presentation",
                    this.contourEditorToolStripMenuItem = M("Contour editor", this.contourEditorToolStripMenuItem_Click)));

            // Transform
            this.transformToolStripMenuItem = P("Transform",
                this.rotateToolStripMenuItem = P("Rotate",
                    this.toolStripMenuRotate32bpp90 = M("90°", this.toolStripMenuRotate32bpp90_Click),
                    this.toolStripMenuRotate32bpp180 = M("180°", this.toolStripMenuRotate32bpp180_Click),
                    this.toolStripMenuRotate32bpp270 = M("270°", this.toolStripMenuRotate32bpp270_Click)),
                this.transformToolStripMenuItem1 = P("Scale",
                    this.downscaleToolStripMenuItem = M("Downscale", this.downscaleToolStripMenuItem_Click),
                    this.toolStripSeparator10 = S(),
                    this.downScaleDividerTtoolStripMenuItem2 = P("Divider", this.downScaleDividerTtoolStripComboBox1 = C("2", "2", "4", "8"))),
                this.upsampleToolStripMenuItem = P("Upsample",
                    this.toolStripMenuItem11 = M("Process", this.toolStripMenuItem11_Click),
                    this.toolStripSeparator16 = S(),
                    this.toolStripMenuItem12 = P("Scale X", this.toolStripTextBox3 = T("8")),
                    this.toolStripMenuItem13 = P("Scale Y", this.toolStripTextBox4 = T("8"))),
                this.downSampleToolStripMenuItem = P("Downsample",
                    this.downSampleProcessToolStripMenuItem2 = M("Process", this.downSampleProcessToolStripMenuItem2_Click),
                    this.toolStripSeparator35 = S(),
                    this.toolStripMenuItem41 = P("Size X", this.downSamplingSizeX = T("2")),
                    this.toolStripMenuItem42 = P("Size Y", this.downSamplingSizeY = T("2")),
                    this.downSamplingFormat = C("BGRA", "BGRA", "Gray")));

            // Image processing
            this.imageProcessingToolStripMenuItem = P("Image processing",
                this.edgesToolStripMenuItem = P("Edges",
                    this.sobelToolStripMenuItem = M("Sobel", this.sobelToolStripMenuItem_Click)),
                this.smoothToolStripMenuItem = P("Smooth",
                    this.meanToolStripMenuItem = M("Mean", this.meanToolStripMenuItem_Click),
                    this.toolStripSeparator2 = S(),
                    this.kernelSizeToolStripMenuItem = P("Kernel size", this.toolStripComboBoxSmoothKernelSize = C("3", kernelSizes))),
                this.rankToolStripMenuItem = P("Rank",
                    this.medianToolStripMenuItem = M("Median", this.medianToolStripMenuItem_Click),
                    this.minimumToolStripMenuItem = M("Minimum", this.minimumToolStripMenuItem_Click),
                    this.maximumToolStripMenuItem = M("Maximum", this.maximumToolStripMenuItem_Click),
                    this.adaptiveLogToolStripMenuItem = M("Adaptive (log)", this.adaptiveLogToolStripMenuItem_Click),
                    this.adaptiveComplexToolStripMenuItem = M("Adaptive (complex)", this.adaptiveComplexToolStripMenuItem_Click),
                    this.toolStripSeparator1 = S(),
                    this.toolStripMenuItem1 = P("Kernel size", this.toolStripComboBoxRankKernelSize = C("3", kernelSizes))),
                this.colorToolStripMenuItem = P("Color",
                    this.toGrayToolStripMenuItem = P("To gray",
                        this.averageToolStripMenuItem = M("Average", this.averageToolStripMenuItem_Click),
                        this.medianToolStripMenuItem1 = M("Median", this.medianToolStripMenuItem1_Click),
                        this.minimumToolStripMenuItem1 = M("Minimum", this.minimumToolStripMenuItem1_Click),
                        this.maximumToolStripMenuItem1 = M("Maximum", this.maximumToolStripMenuItem1_Click),
                        this.perceptiveToolStripMenuItem = M("Perceptive", this.perceptiveToolStripMenuItem_Click),
                        this.redChannelToolStripMenuItem = M("Red channel", this.redChannelToolStripMenuItem_Click),
                        this.greenChannelToolStripMenuItem = M("Green channel", this.greenChannelToolStripMenuItem_Click),
                        this.blueChannelToolStripMenuItem = M("Blue channel", this.blueChannelToolStripMenuItem_Click))),
                this.binaryToolStripMenuItem = P("Binary",
                    this.boundaryTracingToolStripMenuItem = M("Boundary tracing", this.boundaryTracingToolStripMenuItem_Click),
                    this.contourizeToolStripMenuItem = P("Contour",
                        this.simpleToolStripMenuItem = M("Simple", this.simpleToolStripMenuItem_Click),
                        this.kernelToolStripMenuItem = M("Kernel", this.kernelToolStripMenuItem_Click)),
                    this.thinningToolStripMenuItem = P("Thinning",
                        this.stentifordToolStripMenuItem = M("Stentiford", this.stentifordToolStripMenuItem_Click),
                        this.structuringElementsToolStripMenuItem = M("Structuring elements", this.structuringElementsToolStripMenuItem_Click)),
                    this.fillToolStripMenuItem = P("Fill",
                        this.fillOuterToolStripMenuItem = M("Outer", this.fillOuterToolStripMenuItem_Click),
                        this.floodFillToolStripMenuItem = M("Flood fill (click)", this.floodFillToolStripMenuItem_Click),
                        this.byMouseFillToolStripMenuItem = M("Fill (click)", this.byMouseFillToolStripMenuItem_Click)),
                    this.invertToolStripMenuItem = M("Invert", this.invertToolStripMenuItem_Click),
                    this.morphologyToolStripMenuItem = P("Morphology",
                        this.erosionToolStripMenuItem = M("Erosion", this.erosionToolStripMenuItem_Click),
                        this.dilationToolStripMenuItem = M("Dilation", this.dilationToolStripMenuItem_Click),
                        this.openingToolStripMenuItem = M("Opening", this.openingToolStripMenuItem_Click),
                        this.closingToolStripMenuItem = M("Closing", this.closingToolStripMenuItem_Click),
                        this.toolStripSeparator6 = S(),
                        this.kernelSizeMorphologyToolStripMenuItem = P("Kernel size", this.kernelSizeValueMorphologyToolStripMenuItem = C("3", kernelSizes)),
                        this.comboBoxSEMorphologyToolStripMenuItem = C("Square", "Square", "Circular")),
                    this.briviViaToolStripMenuItem = P("Components",
                        this.getBiggestToolStripMenuItem = M("Biggest", this.getBiggestToolStripMenuItem_Click),
                        this.getBoundaryToolStripMenuItem = M("Boundary", this.getBoundaryToolStripMenuItem_Click),
                        this.getSeparatedToolStripMenuItem = M("Separated", this.getSeparatedToolStripMenuItem_Click))),
                this.commandToolStripMenuItem = P("Command",
                    this.labelExtractionToolStripMenuItem = P("Label extraction",
                        this.runLabelExtractionToolStripMenuItem = M("Run", this.runLabelExtractionToolStripMenuItem_Click),
                        this.toolStripSeparator3 = S(),
                        this.intermediateImagesLabelExtractionToolStripMenuItem = M("Intermediate images", this.ToggleCheckedState)),
                    this.edgeExtractionToolStripMenuItem = P("Edge extraction",
                        this.runEdgeExtractionToolStripMenuItem = M("Run", this.runEdgeExtractionToolStripMenuItem_Click),
                        this.toolStripSeparator4 = S(),
                        this.intermediateImagesEdgeExtractionToolStripMenuItem = M("Intermediate images", this.ToggleCheckedState),
                        this.toolStripSeparator5 = S(),
                        this.thresholdEdgeExtractionToolStripMenuItem = P("Threshold", this.thresholdValueEdgeExtractionToolStripMenuItem = C("64", "32", "64", "128"))),
                    this.matrixExtractionToolStripMenuItem = P("Matrix extraction",
                        this.runMatrixExtractionToolStripMenuItem = M("Run", this.runMatrixExtractionToolStripMenuItem_Click),
                        this.toolStripSeparator7 = S(),
                        this.intermediateImagesMatrixExtractionToolStripMenuItem = M("Intermediate images", this.ToggleCheckedState),
                        this.toolStripSeparator8 = S(),
                        this.thresholdMatrixExtractionToolStripMenuItem = P("Threshold", this.thresholdValueMatrixExtractionToolStripMenuItem = C("128", "64", "128", "192")))),
                this.areaDetectionToolStripMenuItem = P("Area detection",
                    this.averagingRunToolStripMenuItem = M("Averaging", this.averagingRunToolStripMenuItem_Click),
                    this.toolStripSeparator9 = S(),
                    this.averagingGridSizeXToolStripMenuItem = P("Grid size X", this.toolStripComboBoxAveragingGridSizeX = C("16", "8", "16", "32", "64")),
                    this.gridSizeYToolStripMenuItem = P("Grid size Y", this.toolStripComboBoxAveragingGridSizeY = C("16", "8", "16", "32", "64")),
                    this.averagingMarginToolStripMenuItem = P("Margin (left;top;right;bottom)", this.toolStripTextBoxAveragingMargin = T("0;0;0;0")),
                    this.averagingImproveXPositionToolStripMenuItem = M("Improve x position", this.ToggleCheckedState),
                    this.qualityLossPercentageToolStripMenuItem = P("Quality loss %", this.qualityLossPercentageToolStripComboBox = C("5", "0", "5", "10", "20")),
                    this.similarityThresholdToolStripMenuItem = P("Similarity threshold %", this.similarityThresholdToolStripComboBox = C("None", "None", "50", "80", "90"))),
                this.lineDetectionToolStripMenuItem = P("Line detection",
                    this.eigenValueToolStripMenuItem = M("Eigenvalue", this.eigenValueToolStripMenuItem_Click)),
                this.miscToolStripMenuItem = P("Misc",
                    this.squarePatternCornersToolStripMenuItem = M("Square pattern corners", this.squarePatternCornersToolStripMenuItem_Click),
                    this.subtractToolStripMenuItem = M("Subtract previous", this.subtractToolStripMenuItem_Click)),
                this.arithmeticalToolStripMenuItem = P("Arithmetical",
                    this.toolStripMenuItem_Add = M("Add", this.toolStripMenuItem_Add_Click),
                    this.toolStripMenuItem_Subtract = M("Subtract", this.toolStripMenuItem_Subtract_Click),
                    this.toolStripMenuItem_Multiply = M("Multiply", this.toolStripMenuItem_Multiply_Click),
                    this.toolStripMenuItem_Divide = M("Divide", this.toolStripMenuItem_Divide_Click),
                    this.toolStripMenuItem_And = M("And", this.toolStripMenuItem_And_Click),
                    this.toolStripMenuItem_Or = M("Or", this.toolStripMenuItem_Or_Click),
                    this.toolStripMenuItem_Xor = M("Xor", this.toolStripMenuItem_Xor_Click),
                    this.toolStripMenuItem_Complement = M("Complement", this.toolStripMenuItem_Complement_Click),
                    this.absoluteDifferenceToolStripMenuItem = M("Absolute difference", this.absoluteDifferenceToolStripMenuItem_Click),
                    this.absoluteDifference128ToolStripMenuItem = M("Difference around 128", this.absoluteDifference128ToolStripMenuItem_Click),
                    this.toolStripSeparator11 = S(),
                    this.toolStripTextBox_ArithmeticalBias = T("0")),
                this.segmentationToolStripMenuItem = P("Segmentation",
                    this.floodFillToolStripMenuItem1 = P("Flood fill",
                        this.floodFillRunToolStripMenuItem = M("Run", this.floodFillRunToolStripMenuItem_Click),
                        this.toolStripSeparator12 = S(),
                        this.toolStripMenuItem_FloodFillThreshold = P("Threshold", this.toolStripTextBoxFloodFillThreshold = T("10")))),
                this.matchingToolStripMenuItem = P("Matching",
                    this.MatchingToolStripMenuItem7 = M("Process", this.MatchingToolStripMenuItem7_Click),
                    this.SearchMethodtoolStripComboBox3 = C("SAD", "FastNcc64x64", "SSD", "SSD_AVX2", "SAD", "SAD_AVX2"),
                    this.matchingEnableDownSamplingToolStripMenuItem = C("Disable DownSampling", "ConvertRGB2Gray_and_DownSampling", "ConvertRGB2Gray_and_no_DownSampling", "Disable DownSampling"),
                    this.toolStripSeparator13 = S(),
                    this.toolStripMenuItem2 = P("Search width", this.matchingSADSearchWidthTtoolStripTextBox = T("10")),
                    this.toolStripMenuItem3 = P("Search height", this.matchingSADSearchHeightToolStripTextBox = T("10")),
                    this.SubPixelParametersToolStripMenuItem = P("Subpixel",
                        this.SubPixelDisabletoolStripComboBox4 = C("Disable", "Disable", "Enable 1 Step", "Enable 2 Steps"),
                        this.toolStripMenuItem16 = P("Search width", this.SubPixelRegSearchWidthtoolStripTextBox7 = T("2")),
                        this.toolStripMenuItem17 = P("Search height", this.SubPixelRegSearchHeighttoolStripTextBox8 = T("2")),
                        this.toolStripMenuItem14 = P("Upsample X", this.SubPixelXtoolStripTextBox5 = T("8")),
                        this.toolStripMenuItem15 = P("Upsample Y", this.SubPixelYtoolStripTextBox6 = T("8")))));

            // Unmanaged (ImagingCore and speed algorithm benchmarks)
            this.unmanagedToolStripMenuItem = P("Unmanaged",
                this.blurToolStripMenuItem = P("Blur",
                    this.fastBlur3x3BGRAToolStripMenuItem = M("Fast blur 3x3 BGRA", this.fastBlur3x3BGRAToolStripMenuItem_Click),
                    this.gaussianBlurUnmanagedToolStripMenuItem = M("Gaussian", this.gaussianBlurUnmanagedToolStripMenuItem_Click)),
                this.toolStripMenuItem4 = P("Measure",
                    this.centroidToolStripMenuItem = P("Centroid",
                        this.horizontalToolStripMenuItem = M("Horizontal", this.horizontalToolStripMenuItem_Click),
                        this.verticalToolStripMenuItem = M("Vertical", this.verticalToolStripMenuItem_Click))),
                this.edgesToolStripMenuItem1 = P("Edges",
                    this.sobelEdgesUnmanagedToolStripMenuItem1 = M("Sobel", this.sobelEdgesUnmanagedToolStripMenuItem1_Click)),
                this.thresholdToolStripMenuItem = P("Threshold",
                    this.otsuThresholdUnmanagedToolStripMenuItem = M("Otsu", this.otsuThresholdUnmanagedToolStripMenuItem_Click),
                    this.toolStripSeparator18 = S(),
                    this.biasToolStripMenuItem = P("Bias", this.BiasOtsuThresholdUnmannagedtoolStripTextBox5 = T("0"))),
                this.featureMapToolStripMenuItem = P("Feature map",
                    this.cannyToolStripMenuItem = P("Canny",
                        this.featureMapCannyPprocessToolStripMenuItem1 = M("Process", this.featureMapCannyPprocessToolStripMenuItem1_Click),
                        this.toolStripSeparator17 = S(),
                        this.maxHysteresisThresholdtoolStripMenuItem18 = P("Max. hysteresis", this.maxHysteresisThresholdtoolStripTextBox5 = T("100")),
                        this.minHysteresisThresholdtoolStripMenuItem19 = P("Min. hysteresis", this.minHysteresisThresholdtoolStripTextBox6 = T("50")),
                        this.toolStripMenuItem18 = P("Gaussian mask size", this.gaussianMaskSizetoolStripTextBox6 = T("5")),
                        this.toolStripMenuItem19 = P("Gaussian sigma", this.sigmaForGaussianKerneltoolStripTextBox5 = T("1")),
                        this.toolStripMenuItem20 = P("Edge dilation twice (1/0)", this.performEdgeDilationTwicetoolStripTextBox5 = T("0"))),
                    this.gaussianSobelOtsuToolStripMenuItem = P("Gaussian Sobel Otsu",
                        this.GaussianSobelOtsuProcessToolStripMenuItem1 = M("Process", this.GaussianSobelOtsuProcessToolStripMenuItem1_Click),
                        this.toolStripSeparator20 = S(),
                        this.thresholdBiasToolStripMenuItem = P("Threshold bias", this.ThresholdBiasGSOUnmanagedtoolStripTextBox5 = T("0")),
                        this.edgeDilationToolStripMenuItem = P("Edge dilation", this.EdgeDilationGSOUnmanagedtoolStripTextBox5 = T("1")))),
                this.unmanagedToolStripMenuItem1 = P("Native",
                    this.cannyUnmanagedtoolStripMenuItem21 = P("Canny",
                        this.featureMapCannyUnmanagedProcesstoolStripMenuItem22 = M("Process"),
                        this.toolStripSeparator19 = S(),
                        this.toolStripMenuItem23 = P("Max. hysteresis", this.maxHysteresisThresholdCannyUnmanagedtoolStripTextBox5 = T("100")),
                        this.toolStripMenuItem24 = P("Min. hysteresis", this.minHysteresisThresholdCannyUnmanagedtoolStripTextBox6 = T("50")),
                        this.toolStripMenuItem25 = P("Gaussian mask size", this.gaussianMaskSizeCannyUnmanagedtoolStripTextBox7 = T("5")),
                        this.toolStripMenuItem26 = P("Gaussian sigma", this.sigmaCannyUnmanagedtoolStripTextBox8 = T("1")),
                        this.toolStripMenuItem27 = P("Edge dilation twice (1/0)", this.performEdgeDilationTwiceCannyUnmanagedtoolStripTextBox9 = T("0")))),
                this.processToolStripMenuItem1 = M("DeltaE", this.deltaEprocessToolStripMenuItem1_Click),
                this.toolStripSeparator21 = S(),
                this.deltaEtoolStripComboBox3 = C("CPU", "CPU", "AVX2"),
                this.colorToolStripMenuItem1 = P("Color",
                    this.toGrayToolStripMenuItem1 = P("To gray",
                        this.UnmanagedColorToGrayAaverageToolStripMenuItem1 = P("Average",
                            this.UnmanagedColorToGrayAaverageprocessToolStripMenuItem2 = M("Process", this.UnmanagedColorToGrayAaverageprocessToolStripMenuItem2_Click),
                            this.toolStripSeparator24 = S(),
                            this.rotationToolStripMenuItem = P("Rotation degree", this.UnmanagedColorToGrayAaverageRotationDegreetoolStripTextBox5 = T("0"))))),
                this.demosaicingToolStripMenuItem = P("Demosaicing",
                    this.DemosaicingPprocessToolStripMenuItem3 = M("Process", this.DemosaicingPprocessToolStripMenuItem3_Click),
                    this.toolStripSeparator29 = S(),
                    this.DemosaicingMethodtoolStripComboBox3 = C("BilinearCross_CPU", "BilinearCross_AVX2", "BilinearCross_SSE", "BilinearCross_CPU", "BilinearDiagonal_CPU", "Label_CPU"),
                    this.firstRedToolStripMenuItem = P("First red X/Y", this.DemosaicingFristRedXtoolStripTextBox5 = T("0"), this.DemosaicingFristRedYtoolStripTextBox5 = T("0")),
                    this.numberOfThreadsToolStripMenuItem1 = P("Threads", this.DemosaicingNumThreadstoolStripTextBox5 = T("1")),
                    this.gainToolStripMenuItem = P("Gain", this.DemosaicingGaintoolStripTextBox5 = T("0")),
                    this.colorCorrectionToolStripMenuItem = P("Color correction B/G/R", this.ColorCorrectionBtoolStripTextBox5 = T("1"), this.ColorCorrectionGtoolStripTextBox5 = T("1"), this.ColorCorrectionRtoolStripTextBox5 = T("1")),
                    this.kToolStripMenuItem = P("Saturation k", this.DemosaicingSaturationMatixKtoolStripTextBox5 = T("1")),
                    this.toolStripSeparator31 = S(),
                    this.DemosaicingEnableMODEtoolStripComboBox3 = C("DISABLE_MODE_MV", "ENABLE_MODE_MV", "DISABLE_MODE_MV"),
                    this.toolStripSeparator30 = S()),
                this.toBGRAToolStripMenuItem = P("Gray to BGRA",
                    this.toolStripMenuItem30 = M("Process", this.ToBGRAtoolStripMenuItem30_Click),
                    this.toolStripSeparator33 = S(),
                    this.toolStripMenuItem29 = P("Threads", this.toBGRAnoThreadstoolStripTextBox5 = T("1")),
                    this.whiteBalanceToolStripMenuItem = P("White balance", this.ToBgraWbEnabletoolStripComboBox3 = C("Disable", "Enable", "Disable"), this.ToBgraWbShiftDividertoolStripComboBox3 = T("8"))),
                this.maximumPixelToolStripMenuItem2 = M("BGRA maximum pixel", this.maximumPixelToolStripMenuItem2_Click),
                this.eNBToolStripMenuItem = P("ENB",
                    this.grRGBToolStripMenuItem = P("GrRGB",
                        this.minMaxToolStripMenuItem = P("Min/max",
                            this.processToolStripMenuItem2 = M("Process", this.processToolStripMenuItem2_Click),
                            this.toolStripSeparator28 = S(),
                            this.toolStripMenuItemMinMaxErosion = P("Erosion (0..2)", this.toolStripComboBoxMinMaxErosion = C("1", "0", "1", "2")),
                            this.toolStripMenuItemMinMaxDilation = P("Dilation (0..2)", this.toolStripComboBoxMinMaxDilation = C("1", "0", "1", "2")),
                            this.toolStripMenuItemLightToleranceGray = P("Light tolerance gray %", this.toolStripTextBoxLightToleranceGray = T("10")),
                            this.toolStripMenuItemLightToleranceGreen = P("Light tolerance green %", this.toolStripTextBoxLightToleranceGreen = T("10")),
                            this.toolStripMenuItemColorToleranceGray = P("Color tolerance gray %", this.toolStripTextBoxColorToleranceGray = T("10")),
                            this.toolStripMenuItemColorToleranceGreen = P("Color tolerance green %", this.toolStripTextBoxColorToleranceGreen = T("10"))))),
                this.morphologyToolStripMenuItem1 = P("Morphology",
                    this.morphologyPprocessToolStripMenuItem2 = M("Process", this.morphologyPprocessToolStripMenuItem2_Click),
                    this.toolStripSeparator26 = S(),
                    this.morphologyToolStripComboBox3 = C("Erode", "Erode", "Dilate", "Open", "Close"),
                    this.radiusToolStripMenuItem1 = P("Radius X/Y", this.morphologyRadusX = T("1"), this.morphologyRadusY = T("1")),
                    this.toolStripSeparator27 = S()));

            // Features
            this.featuresToolStripMenuItem = P("Features",
                this.distanceMonitoringToolStripMenuItem = P("Distance monitoring",
                    this.processToolStripMenuItem = M("Process", this.processToolStripMenuItem_Click),
                    this.toolStripSeparator14 = S(),
                    this.toolStripComboBox1 = C("Icon Based SAD", "Icon Based SSD", "Icon Based SSD_AVX2", "Icon Based SAD", "Icon Based SAD_AVX2", "1DProfile"),
                    this.toolStripMenuItem5 = P("Search window X", this.toolStripTextBox1 = T("10")),
                    this.toolStripMenuItem6 = P("Search window Y", this.toolStripTextBox2 = T("10")),
                    this.toolStripComboBox2 = C("Horizontal", "Horizontal", "Vertical")),
                this.barcodeDecoderToolStripMenuItem = P("Barcode decoder",
                    this.BarcodeDecoderPprocessToolStripMenuItem2 = M("Process", this.BarcodeDecoderPprocessToolStripMenuItem2_Click),
                    this.toolStripSeparator22 = S(),
                    this.BarcodeDecoderMethodtoolStripComboBox3 = C("MIL", "MIL"),
                    this.enableDetectBarcodeToolStripMenuItem = C("Disable Detect Barcode", "Enable Detect Barcode", "Disable Detect Barcode"),
                    this.obrForegroundtoolStripComboBox3 = C("ForegroundBlack", foregrounds),
                    this.obrTypetoolStripComboBox3 = C("Code 128", "Code 128", "Code 39", "Code 93", "EAN 13", "EAN 8", "Codabar", "GS1-128"),
                    this.obrGradingtoolStripComboBox3 = C("Disable Grading", "Enable Grading", "Disable Grading"),
                    this.obrGradesReprotingMethod = C("GradesLowest", "GradesLowest", "GradesMedian", "GradesNone"),
                    this.checkQuietZoneToolStripMenuItem = C("Ignore Quiet Zone", "Check Quiet Zone", "Ignore Quiet Zone"),
                    this.checkPositiontoolStripComboBox3 = C("Ignore Position", "Check Position", "Ignore Position"),
                    this.positionAccurayLowToolStripMenuItem = C("PositionAccurayLow", "PositionAccurayLow", "PositionAccurayHigh"),
                    this.obrGrayConversionTypetoolStripComboBox3 = C("Average", grayConversions),
                    this.speedToolStripMenuItem = P("Speed (0..4)", this.obrSpeedtoolStripComboBox3 = T("2")),
                    this.obrtimeoutToolStripMenuItem = P("Timeout ms", this.obrTimeouttoolStripTextBox5 = T("1000")),
                    this.rotationdegreesToolStripMenuItem = P("Rotation degrees", this.obrRotationtoolStripTextBox5 = T("0")),
                    this.obrSearchAngleTolerancedToolStripMenuItem = P("Search angle tolerance", this.obrSearchAngleTolerancetoolStripTextBox5 = T("5")),
                    this.enableIndividualGrade1DToolStripMenuItem = P("Individual grades 1D", this.OBREnableIndividualGrade1D = T("11111111")),
                    this.enableIndividualGrade2DToolStripMenuItem = P("Individual grades 2D", this.OBREnableIndividualGrade2D = T("111111111"))),
                this.ocrToolStripMenuItem = P("OCR",
                    this.OCRprocessToolStripMenuItem2 = M("Process", this.OCRprocessToolStripMenuItem2_Click),
                    this.toolStripSeparator23 = S(),
                    this.OCRtoolStripComboBox3 = C("MIL", "MIL"),
                    this.ocrAutoDetecttoolStripComboBox3 = C("Disable Auto Detect", "Enable Auto Detect", "Disable Auto Detect"),
                    this.ocrForegroundtoolStripComboBox3 = C("ForegroundBlack", foregrounds),
                    this.ocrGrayConversionTypetoolStripComboBox3 = C("Average", grayConversions),
                    this.speedToolStripMenuItem1 = P("Speed (2..3)", this.ocrSpeedtoolStripComboBox3 = T("2")),
                    this.fontToolStripMenuItem = P("Font",
                        this.fontNametoolStripMenuItem21 = P("Name", this.fontNametoolStripTextBox5 = T("Arial")),
                        this.fontSizeToolStripMenuItem = P("Size", this.fontSizetoolStripTextBox5 = T("12")),
                        this.fontCharsToolStripMenuItem = P("Characters", this.fontCharstoolStripTextBox5 = T("0123456789"))),
                    this.toolStripMenuItem21 = P("Rotation degrees", this.ocrRotationtoolStripTextBox5 = T("0")),
                    this.ocrTimeouttoolStripMenuItem22 = P("Timeout ms", this.ocrTimeouttoolStripTextBox5 = T("1000")),
                    this.aspectRatioToolStripMenuItem = P("Aspect ratio min/max", this.ocrAspectRatioMintoolStripTextBox5 = T("0.9"), this.ocrAspectRatioMaxtoolStripTextBox6 = T("1.1")),
                    this.numberOfCharactersToolStripMenuItem = P("Characters min/max", this.ocrNumberOfCharactersMintoolStripTextBox6 = T("-1"), this.ocrNumberOfCharactersMaxtoolStripTextBox6 = T("-1")),
                    this.minimumQualityScoreToolStripMenuItem = P("Minimum quality score", this.ocrMinimumQualityScoretoolStripTextBox5 = T("50"))),
                this.ocrReaderToolStripMenuItem = P("OCR reader",
                    this.OcrReaderprocessToolStripMenuItem3 = M("Process", this.OcrReaderprocessToolStripMenuItem3_Click),
                    this.toolStripSeparator32 = S(),
                    this.OcrReaderForeground = C("ForegroundBlack", foregrounds),
                    this.OcrReaderGrayConversiontoolStripComboBox3 = C("Average", grayConversions),
                    this.toolStripMenuItem22 = P("Rotation degrees", this.OcrReaderRotationtoolStripTextBox5 = T("0")),
                    this.configurationFileToolStripMenuItem = P("Configuration file", this.OcrReaderConfigFile = T("")),
                    this.toolStripMenuItem28 = P("Speed (2..3)", this.OcrReaderSpeed = T("2"))),
                this.briviViaToolStripMenuItem1 = P("Blob filter",
                    this.briviviaProcessToolStripMenuItem2 = M("Process", this.briviviaProcessToolStripMenuItem2_Click),
                    this.toolStripSeparator25 = S(),
                    this.numberOfThreadsToolStripMenuItem = P("Threads", this.briviviaNoThreadstoolStripTextBox5 = T("1"))),
                this.performanceMeasuresToolStripMenuItem = M("Performance measures", this.performanceMeasuresToolStripMenuItem_Click),
                this.textDetectionGridSizeHeighttextDetectionToolStripMenuItem = P("Text detection",
                    this.textDetectionprocessToolStripMenuItem2P = M("Process", this.textDetectionprocessToolStripMenuItem2P_Click),
                    this.gridSizeWidthToolStripMenuItem = P("Grid width", this.textDetectionGridSizeWidth = T("64")),
                    this.gridSizeHeightToolStripMenuItem = P("Grid height", this.textDetectionGridSizeHeight = T("64")),
                    this.frameHeightToolStripMenuItem = P("Frame height", this.textDetectionFrameHeight = T("1000")),
                    this.textZoneToolStripMenuItem = P("Zone X/Y/W/H (X -1: whole image)", this.textDetectionZoneRoiX = T("-1"), this.textDetectionZoneRoiY = T("0"), this.textDetectionZoneRoiWidth = T("0"), this.textDetectionZoneRoiHeight = T("0")),
                    this.reigstrationBoxSizeToolStripMenuItem = P("Registration box",
                        this.sizeToolStripMenuItem = P("Size W/H", this.textDetectionRegBoxWidthtoolStripTextBox5 = T("32"), this.textDetectionRegBoxHeighttoolStripTextBox6 = T("32")),
                        this.searchToolStripMenuItem = P("Search radius", this.textDetectionRegBoxSearchtoolStripTextBox5 = T("8")),
                        this.textDetectionUseSSDToolStripMenuItem = C("useSAD", "useSSD", "useSAD")),
                    this.cornersToolStripMenuItem = P("Corners: number, quality, distance, block, Harris (1/0), k",
                        this.textDetectionCornersMaxNotoolStripTextBox5 = T(corners[0]),
                        this.textDetectionCornersQualityLeveltoolStripMenuItem28 = T(corners[1]),
                        this.textDetectionCornersDistancetoolStripTextBox5 = T(corners[2]),
                        this.textDetectionCornersBlockSizetoolStripTextBox5 = T(corners[3]),
                        this.textDetectionCornersUseHarristoolStripTextBox5 = T(corners[4]),
                        this.textDetectionCornersHarrisParamtoolStripTextBox5 = T(corners[5]))),
                this.toolStripMenuItem31 = P("Texture inspection",
                    this.TextureInspectiontoolStripMenuItem32 = M("Process", this.TextureInspectiontoolStripMenuItem32_Click),
                    this.toolStripSeparator34 = S(),
                    this.TextureInspectionMethod = C("Blob Detection", "Blob Detection", "Text Detection"),
                    this.toolStripMenuItem33 = P("Grid width", this.TextureInspectionGridSizeWidth = T("64")),
                    this.toolStripMenuItem34 = P("Grid height", this.TextureInspectionGridSizeHeight = T("64")),
                    this.toolStripMenuItem35 = P("Frame height", this.TextureInspectionFrameHeight = T("1000")),
                    this.toolStripMenuItem36 = P("Zone X/Y/W/H (X -1: whole image)", this.TextureInspectionZoneRoiX = T("-1"), this.TextureInspectionZoneRoiY = T("0"), this.TextureInspectionZoneRoiWidth = T("0"), this.TextureInspectionZoneRoiHeight = T("0")),
                    this.toolStripMenuItem37 = P("Registration box",
                        this.toolStripMenuItem38 = P("Size W/H", this.TextureInspectionRegistrationBoxWidth = T("32"), this.TextureInspectionRegistrationBoxHeight = T("32")),
                        this.toolStripMenuItem39 = P("Search radius", this.TextureInspectionRegistrationSearch = T("8")),
                        this.TextureInspectionUseSSD = C("useSAD", "useSSD", "useSAD")),
                    this.toolStripMenuItem40 = P("Corners: number, quality, distance, block, Harris (1/0), k",
                        this.TextureInspectionCornersMaxNo = T(corners[0]),
                        this.TextureInspectionCornersQualityLevel = T(corners[1]),
                        this.TextureInspectionCornersDistance = T(corners[2]),
                        this.TextureInspectionCornersBlockSize = T(corners[3]),
                        this.TextureInspectionCornersUseHarris = T(corners[4]),
                        this.TextureInspectionCornersHarrisParam = T(corners[5])),
                    this.TextureInspectionBblobs = P("Blobs",
                        this.TextureInspectionBlobsForegourndBlack = C("ForegroundBlack", foregrounds),
                        this.lightToleranceToolStripMenuItem = P("Light tolerance", this.TextureInspectionBlobsLionLightTolerance = T("30")),
                        this.TextureInspectionBlobsMenu = P("Erosion/dilation radius", this.TextureInspectionBlobsErosionDilationRadius = T("1")),
                        this.blurRadiusToolStripMenuItem = P("Blur radius", this.TextureInspectionBlurRadius = T("1")),
                        this.minimumSizeToolStripMenuItem = P("Minimum W/H, pixel %", this.TextureInspectionBlobsMinSizeWidth = T("3"), this.TextureInspectionBlobsMinSizeHeight = T("3"), this.TextureInspectionBlobsMinPixelPercentage = T("10")),
                        this.toolStripMenuItem32 = P("Maximum W/H, pixel %", this.TextureInspectionBlobsMaxSizeWidth = T("1000"), this.TextureInspectionBlobsMaxSizeHeight = T("1000"), this.TextureInspectionBlobsMaxPixelPercentage = T("100")),
                        this.TextureInspectionApplyRegistrationAfterPreprocessing = C("ApplyRegistrationAfterPreprocessing", "ApplyRegistrationAfterPreprocessing", "ApplyRegistrationBeforePreprocessing"),
                        this.TextureInspectionSuppressBackgroundDefects = C("KeepBackgroundDefects", "SuppressBackgroundDefects", "KeepBackgroundDefects")),
                    this.subsamplingToolStripMenuItem = P("Subsampling H/V", this.TextureInspectionSubsamplingHorizontal = T("1"), this.TextureInspectionSubsamplingVertical = T("1"))),
                this.perspectiveRegisterToolStripMenuItem = P("Perspective registration",
                    this.perspectiveRegistrationPprocessToolStripMenuItem2 = M("Process", this.perspectiveRegistrationPprocessToolStripMenuItem2_Click)),
                this.findRegistrationCornerToolStripMenuItem = M("Find registration corner", this.findRegistrationCornerToolStripMenuItem_Click),
                this.fiindWebBoundaryToolStripMenuItem = M("Find web boundary", this.fiindWebBoundaryToolStripMenuItem_Click));

            // Calibration
            this.calibrationToolStripMenuItem = P("Calibration",
                this.distortToolStripMenuItem = M("Distort", this.distortToolStripMenuItem_Click),
                this.undistortToolStripMenuItem = M("Undistort", this.undistortToolStripMenuItem_Click));

            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                this.imageToolStripMenuItem, this.editToolStripMenuItem, this.toolsToolStripMenuItem, this.transformToolStripMenuItem,
                this.imageProcessingToolStripMenuItem, this.unmanagedToolStripMenuItem, this.featuresToolStripMenuItem, this.calibrationToolStripMenuItem
            });

            this.toolStripTextBoxRoiX.TextChanged += this.toolStripTextBoxRoiX_TextChanged;
            this.toolStripTextBoxRoiY.TextChanged += this.toolStripTextBoxRoiY_TextChanged;
            this.toolStripTextBoxRoiWidth.TextChanged += this.toolStripTextBoxRoiWidth_TextChanged;
            this.toolStripTextBoxRoiHeight.TextChanged += this.toolStripTextBoxRoiHeight_TextChanged;
            this.toolStripTextBox_ArithmeticalBias.TextChanged += this.toolStripTextBox_ArithmeticalBias_TextChanged;
            this.toolStripTextBoxFloodFillThreshold.TextChanged += this.toolStripTextBoxFloodFillThreshold_TextChanged;

            // Status bar
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                this.toolStripStatusLabelSelected = L(string.Empty),
                this.toolStripStatusLabel2 = L("W:"), this.toolStripStatusLabelWidth = L("0"),
                this.toolStripStatusLabel1 = L("H:"), this.toolStripStatusLabelHeight = L("0"),
                this.toolStripStatusLabel10 = L("X:"), this.toolStripStatusLabelX = L("0"),
                this.toolStripStatusLabel12 = L("Y:"), this.toolStripStatusLabelY = L("0"),
                this.toolStripStatusLabel4 = L("R:"), this.toolStripStatusLabelR = L("0"),
                this.toolStripStatusLabel6 = L("G:"), this.toolStripStatusLabelG = L("0"),
                this.toolStripStatusLabel8 = L("B:"), this.toolStripStatusLabelB = L("0"),
                this.toolStripStatusLabel3 = L("|"), this.toolStripStatusLabelRoi = L("ROI:"), this.toolStripStatusLabelRoiValue = L(string.Empty),
                this.toolStripStatusLabelElapsed = L(string.Empty),
                this.toolStripStatusLabelProcessingTime = L(string.Empty)
            });

            // Algorithm panel
            this.comboBoxAlgorithms.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxAlgorithms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAlgorithms.DisplayMember = "DisplayName";
            this.comboBoxAlgorithms.SelectedIndexChanged += this.comboBoxAlgorithms_SelectedIndexChanged;
            this.labelIterations.Text = "Iterations";
            this.labelIterations.Location = new System.Drawing.Point(6, 9);
            this.labelIterations.AutoSize = true;
            this.comboBoxIterations.Items.AddRange(new object[] { "1", "10", "100", "1000" });
            this.comboBoxIterations.Location = new System.Drawing.Point(70, 6);
            this.comboBoxIterations.Width = 80;
            this.comboBoxIterations.Text = "1";
            this.comboBoxIterations.TextChanged += this.comboBoxIterations_TextChanged;
            this.buttonRun.Text = "Run";
            this.buttonRun.Location = new System.Drawing.Point(170, 4);
            this.buttonRun.Enabled = false;
            this.buttonRun.Click += this.buttonRun_Click;
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelIterations, this.comboBoxIterations, this.buttonRun });
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Height = 34;
            this.textBoxLog.Multiline = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBoxLog.Height = 200;
            this.textBoxLog.ReadOnly = true;
            this.panelMethods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMethods.AutoScroll = true;
            this.panelMethods.Paint += this.panelMethods_Paint;
            this.panelInfo.Controls.AddRange(new System.Windows.Forms.Control[] { this.panelMethods, this.textBoxLog, this.panel1, this.comboBoxAlgorithms });
            this.panelInfo.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelInfo.Width = 360;
            this.panelInfo.Visible = false;

            this.panelThumbs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelThumbs.Height = 96;
            this.pictureBoxMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxMain.BackColor = System.Drawing.Color.DimGray;

            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 800);
            this.Controls.Add(this.pictureBoxMain);
            this.Controls.Add(this.panelInfo);
            this.Controls.Add(this.panelThumbs);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.KeyPreview = true;
            this.Name = "FormMain";
            this.Text = "Image Processing Tool";
            this.FormClosing += this.FormMain_FormClosing;
            this.KeyDown += this.FormMain_KeyDown;
            this.Shown += this.FormMain_Shown;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
