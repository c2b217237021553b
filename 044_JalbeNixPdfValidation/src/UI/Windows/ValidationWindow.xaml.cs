/*
 * Overlays rendered PDF pages on an undistorted, optionally rotated camera reference image so the
 * user can align them, compare them for defects, build a zone mask, or check a calibration.
 * Documents are loaded into the tree view and rendered into the shared image list `images`, then
 * moved, cropped or stretched through direct drags, a crop-area shape and buttons. Nearly every
 * change ends in UpdateOverlay, which renders the pages via CreateOverlay, turns them into a mask
 * via CreateMask in Mask mode, merges the result with the reference through MergeContext and shows
 * it in pdfValidatingControl. The ValidationMode setter reconfigures the controls and suppresses
 * redraws while it runs. The flags m_Dragging and m_Cropping stop the crop frame from being
 * replaced while the user holds it, and m_Confirmed is cleared by every change. Magic-wand clicks
 * are stored in m_FillPoints and replayed onto the mask on every redraw.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using Native;
using NLog;
using Brilato.Core;
using Brilato.Core.ImageProcessing;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.PdfValidation.PdfHandling;
using JalbeNix.PdfValidation.PdfPageImageHandling;
using JalbeNix.PdfValidation.Resources;
using JalbeNix.PdfValidation.UI.ViewControl;
using JalbeNix.PdfValidation.Validation;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using AuxiliaryFunctions.Extensions;
using JalbeNix.PdfValidation.UI.Converter;
using Color = System.Drawing.Color;
using DialogResult = System.Windows.Forms.DialogResult;
using Image = Brilato.Core.ImageProcessing.Image;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Point = System.Windows.Point;
using TreeView = JalbeNix.PdfValidation.UI.TreeView.TreeViewDocuments;
using TubeContracts.Configuration;
using Vector = System.Windows.Vector;
using TubeContracts.Infrastructure;
using TubeWpfControls.Utilities;
using System.Collections.Generic;
using TubeContracts.Imaging;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.IO;
using TubeContracts.Enums;
using System.Windows.Media.TextFormatting;
using System.Windows.Interop;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.PdfValidation.UI.Windows
{
    /// <summary>
    /// Interaction logic for ValidationWindow.xaml
    /// </summary>
    public partial class ValidationWindow : Window, INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts with an empty handler, so NotifyPropertyChange can raise the event without a null
        /// check even when nobody is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        /// <summary>
        /// Raised by buttonRef_Click after it subscribes to
        /// ReferenceImageService.ReferenceImageChanged; the new camera image arrives through
        /// OnReferenceImageChanged.
        /// </summary>
        public event Action CalibrationImageRequested = () => { };

        /// <summary>
        /// Raised at the end of the accept and cancel clicks, after accepted, DialogResult or Hide
        /// have been set; the early returns in buttonAccept_Click skip it.
        /// </summary>
        public event Action Done = () => { };

        /// <summary>
        /// Selects which of the three branches CreateMask takes. The default is Binary. Changing
        /// the mask colour-mode combo box redraws through comboBoxMaskColorMode_SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty ColoredPdfProperty = DependencyProperty.Register(
            "ColoredPdf", typeof (PdfMaskColorMode), typeof (ValidationWindow), new PropertyMetadata(PdfMaskColorMode.Binary));

        public PdfMaskColorMode ColoredPdf
        {
            get { return (PdfMaskColorMode) GetValue(ColoredPdfProperty); }
            set { SetValue(ColoredPdfProperty, value); }
        }

        /// <summary>
        /// When true and the magic-wand expansion size is greater than 0, CreateMask runs a
        /// morphological pass over the rendered composite before converting it to mask colours.
        /// </summary>
        public static readonly DependencyProperty DilateMaskProperty = DependencyProperty.Register(
            "DilateMask", typeof (bool), typeof (ValidationWindow), new PropertyMetadata(false));

        public bool DilateMask
        {
            get { return (bool) GetValue(DilateMaskProperty); }
            set { SetValue(DilateMaskProperty, value); }
        }

        /// <summary>
        /// One confirmation dialog instance is reused by every call to OpenConfirmationWindow,
        /// rather than a new one being created each time.
        /// </summary>
        private ConfirmationWindow m_confirmationWindow = new ConfirmationWindow();

        /// <summary>
        /// Holds the camera reference image, the merge result shown in the view and the last
        /// detected defects. It is created once in the constructor and never replaced.
        /// </summary>
        public BitmapMergeContext MergeContext { get; }

        /// <summary>
        /// Its TransformationSettings object is handed to the image list and to every PdfDocument
        /// this window creates, so stretch, rotation, flip and resolution changes apply to all
        /// loaded pages at once.
        /// </summary>
        public readonly LocationSettings OverlaySettings = new LocationSettings(0.111, 0, false, 1, 1, 0);

        /// <summary>
        /// File names that failed to load through AddFiles or LoadFile. Only Clear empties this
        /// list, so AddFiles also reports failures from earlier calls.
        /// </summary>
        private List<string> brokenPdfFiles = new List<string>();

        /// <summary>
        /// Toggled by each blink tick and passed to MergeContext.Merge. Dragging, changing the
        /// blink interval and taking the validated snapshot force it back to true.
        /// </summary>
        bool doShowErrors = true;
        /// <summary>
        /// Each tick calls OnBlink. SetBlinkTimerInterval enables it only when the blink combo
        /// index is above 0, and drags and the confirmation dialog suspend it temporarily.
        /// </summary>
        private DispatcherTimer blinkTimer = new DispatcherTimer();
        /// <summary>
        /// Looked up in the global settings on each access rather than cached. The constructor
        /// subscribes to the instance that is current at construction time.
        /// </summary>
        public PdfComparisonInspectionSettings DifferenceMarkerSettings
        {
            get {
                return Settings[SettingsType.DifferenceMarker] as PdfComparisonInspectionSettings;
            }
        }
        /// <summary>
        /// One slider serves two settings: in Mask mode it edits Opacity, in every other mode it
        /// edits SelectedOpacity. Changing the mode therefore changes what the slider controls.
        /// </summary>
        private double SelectedOpacity
        {
            get
            {
                return mode == ValidationMode.Mask ? DifferenceMarkerSettings.Opacity :
                    DifferenceMarkerSettings.SelectedOpacity;
            }
            set
            {
                if (mode == ValidationMode.Mask)
                {
                    DifferenceMarkerSettings.Opacity = value;
                }
                else
                {
                    DifferenceMarkerSettings.SelectedOpacity = value;
                }
            }
        }
        /// <summary>
        /// Index 0 turns blinking off; indices 1 to 4 stand for 250, 500, 750 and 1000 ms, as
        /// mapped by BlinkTimerIntervalFromIndex.
        /// </summary>
        public int BlinkTimerIndex
        {
            get
            {
                return comboBoxBlink.SelectedIndex;
            }
            set
            {
                comboBoxBlink.SelectedIndex = value;
            }
        }

        /// <summary>
        /// The overlay from the last UpdateOverlay, exposed as PdfReference. It is disposed and
        /// replaced on every redraw, so callers should not keep it beyond the next update.
        /// </summary>
        private Image lastOverlay;
        /// <summary>
        /// The Mask-mode mask in undistorted image coordinates. It is rebuilt and the old one
        /// disposed on every Mask-mode redraw; PdfMask returns a distorted copy of it.
        /// </summary>
        private Image pdfMask;
        /// <summary>
        /// The undistorted camera image before rotation. Rotation changes always start again from
        /// this bitmap, so successive rotations replace each other instead of adding up.
        /// </summary>
        private Bitmap m_referenceOriginal = null;
        /// <summary>
        /// Set when the selection is cleared or empties. The next UpdateOverlay then rebuilds the
        /// crop frame and clears the flag, and CreateOverlay shows no rendering-error box while it
        /// is set.
        /// </summary>
        private bool newOverlayPending = false;
        private IDistortionService distortion;

        private ImageContainerList images;

        /// <summary>
        /// Ordered record of the magic-wand clicks that CreateMask replays on every redraw.
        /// buttonEraser_Click removes the newest one as an undo step; any document or page change
        /// empties the list.
        /// </summary>
        private List<FillPoint> m_FillPoints = new List<FillPoint>();

        /// <summary>
        /// The mask tool armed for the next click. OnDirectStartDrag consumes it and sets it back
        /// to None, so each click has to be re-armed.
        /// </summary>
        private MaskMode m_maskMode;

        /// <summary>
        /// The die-cut path last loaded successfully; DieCut compares against it to skip reloading
        /// the same file.
        /// </summary>
        private string m_DieCut;

        /// <summary>
        /// The loaded die-cut document shared by all documents through SetDieCut. This window owns
        /// it and disposes it on replacement or Clear.
        /// </summary>
        private PdfDocument m_DieCutPdf;

        /// <summary>
        /// The directory of the last file chosen in LoadFile; it becomes the file dialog's starting
        /// folder when that folder exists.
        /// </summary>
        public string PdfPath { get; set; }


        private IUserIOConversionService conversionService;
        /// <summary>
        /// Maps each zone to its mask colour. SelectToolZone and CreateMask index it directly, so
        /// every zone they use must have an entry or the Dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<TubeContracts.Enums.ZoneType, Color> ZoneToColorMapping { get; set; } = new Dictionary<TubeContracts.Enums.ZoneType, Color>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationWindow()
        {
            // Binds the XAML to the window itself, so the dependency properties and CanUndo can be
            // bound from markup.
            DataContext = this;
            // The distortion and user I/O conversion services are resolved before
            // InitializeComponent; both are used unchecked below and later.
            distortion =
                Services[ServiceType.Distortion] as IDistortionService;
            conversionService = Services[ServiceType.UserIOConversion] as IUserIOConversionService;
            // Unit changes relabel the defect filter combo box, whose entries are shown in user
            // units.
            conversionService.UserFormatChanged += OnUserFormatChanged;

            // The resolution must be set before the image list is built from OverlaySettings, so
            // rendering starts with the current millimetre-per-pixel value.
            OverlaySettings.TransformationSettings.ResolutionX = distortion.ResolutionInMillimeterPerPixel;
            images = new ImageContainerList(OverlaySettings);
            images.PropertyChanged += OnImageListChanged;
            MergeContext = new BitmapMergeContext();
            Topmost = true;
            // The control event hookups below need the named controls, which exist only after
            // InitializeComponent.
            InitializeComponent();

            pdfValidatingControl.Drag += OnDirectDrag;
            pdfValidatingControl.StartDrag += OnDirectStartDrag;
            pdfValidatingControl.StopDrag += OnDirectStopDrag;
            pdfValidatingControl.ToggleSize += OnToggleFullScreen;

            pdfValidatingControl.MouseDown += PdfValidatingControl_MouseDown;
            pdfValidatingControl.PropertyChanged += OnValidationControlChanged;
            blinkTimer.Tick += OnBlink;

            // Persisted settings are copied into the controls before
            // DifferenceMarkerSettings.PropertyChanged is subscribed. Any control handlers that
            // write the values back therefore cause no redraws during construction.
            checkBoxIgnoreGaps.IsChecked = DifferenceMarkerSettings.IgnoreGaps;
            comboBoxColorMode.SelectedIndex = DifferenceMarkerSettings.CompareGrey ? 1 : 0;
            checkBoxOnWhite.IsChecked = DifferenceMarkerSettings.ErrorsOnWhite;
            comboBoxDefectFilter.SelectedIndex =
                PixelToSelectedIndexConverter.Instance.Convert(DifferenceMarkerSettings.ErosionSizeInPixel);
            comboBoxBlink.SelectedIndex = BlinkTimerIntervalToIndex(DifferenceMarkerSettings.BlinkTimeMS);
            colorPickerErrorMarker.SelectedColor = DifferenceMarkerSettings.DefectMaskColor.ToWpfColor();
            // If the settings do not allow inspection, it is forced off before the toggle button
            // takes its state from the setting.
            if (!DifferenceMarkerSettings.InspectionEnabledEnabled)
            {
                DifferenceMarkerSettings.InspectionEnabled = false;
            }
            toggleButtonInspection.IsChecked = DifferenceMarkerSettings.InspectionEnabled;
             
            DifferenceMarkerSettings.PropertyChanged += OnDifferenceMarkerSettingsChanged;
            OverlaySettings.TransformationSettings.PropertyChanged += OnTransformationSettingsChanged;
            treeViewPDF.SelectedItemChanged += OnTreeSelectionChanged;

            // UpdateOverlay returns at once unless the window is visible, so this call renders
            // nothing while the window is still hidden.
            UpdateOverlay();
        }

        private void OnValidationControlChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the lock state matters here. Locking clears the selection and both interaction
            // flags first, because RemoveCropArea does nothing while m_Dragging or m_Cropping is
            // set.
            switch (e.PropertyName)
            {
                case "Locked":
                    if (pdfValidatingControl.Locked)
                    {
                        images.Selected = null;
                        m_Dragging = false;
                        m_Cropping = false;
                        RemoveCropArea();
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A page is selected on its own only when it is enabled and has at least one copy;
            // otherwise the selection falls back to its whole document, if one is selected.
            var selectedPage = treeViewPDF.SelectedPage;

            if (
                selectedPage != null &&
                selectedPage.CopyCount > 0 &&
                selectedPage.Enabled)
            {
                images.SelectPage(selectedPage);
            }
            else
            {
                var selectedDocument = treeViewPDF.SelectedDocument;

                if (selectedDocument != null)
                {
                    images.SelectDocument(selectedDocument);
                }
            }
        }

        /// <summary>
        /// The selection seen on the last "Selected" notification; it lets repeated notifications
        /// for the same container leave the crop frame alone.
        /// </summary>
        private ImageContainerBase lastSelected;

        private void OnImageListChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null selection or an empty destination rectangle removes the frame and sets
                // newOverlayPending. A different selection gets a new frame around its DestRect
                // and syncs the tree; the same selection changes nothing.
                case "Selected":
                    var selected = images.Selected;

                    if (selected == null ||
                        selected.DestRect.IsEmpty)
                    {
                        RemoveCropArea();
                        lastSelected = null;
                        newOverlayPending = true;
                    }
                    else if (lastSelected != selected)
                    {
                        CreateCropArea(selected.DestRect.ToWpfRectangle());
                        treeViewPDF.TrySelectDocument(selected.Page.Document);
                        lastSelected = selected;
                    }
                    break;
            }
        }

        #region UI event handlers

        private void PdfValidatingControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on the view closes the move and stretch panels. A click outside the
            // reference image area, measured from the origin with MergeContext.Size, also clears
            // the selection.
            groupBoxMove.Visibility = Visibility.Collapsed;
            groupBoxStretch.Visibility = Visibility.Collapsed;

            var sizedImageArea = new Rect(new Point(0, 0), MergeContext.Size.ToWpfSize());
            if (!sizedImageArea.Contains(pdfValidatingControl.GetPosition(e)))
            {
                images.Selected = null;
            }
        }

        private void NotifyPropertyChange([CallerMemberName]string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnDifferenceMarkerSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any difference-marker setting change invalidates an earlier confirmation and redraws
            // with the new values.
            m_Confirmed = false;
            UpdateOverlay();
        }

        /// <summary>
        /// Returns storage built from the first document in tree order that has an enabled page
        /// with at least one copy, and null if no document qualifies. The accept click saves this
        /// storage.
        /// </summary>
        private DocumentStorage GetCurrentSeparationsAndLayers()
        {
            foreach (var doc in treeViewPDF.Documents)
            {
                foreach (var pg in doc.Pages)
                {
                    if (pg.Enabled && pg.CopyCount > 0)
                    {
                        return new DocumentStorage(doc);
                    }
                }
            }
            return null;
        }

        #endregion // UI event handlers

        #region State dependent window state change

        private void OnToggleFullScreen()
        {
            // The flag flips even in Calibration mode, where leaving full screen keeps the tree
            // and separator columns at zero width because calibration hides the tree.
            fullScreen = !fullScreen;

            if (fullScreen)
            {
                TreeColumn.Width = new GridLength(0);
                SeparatorColumn.Width = new GridLength(0);
            }
            else
            {
                switch (mode)
                {
                    case ValidationMode.Calibration:
                        return;
                    default:
                        TreeColumn.Width = new GridLength(290);
                        SeparatorColumn.Width = new GridLength(10);
                        break;
                }
            }
        }

        private void OnUserFormatChanged()
        {
            // Dispatcher.Invoke runs the refresh on the window's thread and blocks the raising
            // thread until it finishes.
            Dispatcher.Invoke(() => { 
                FillDefectFilterComboBox();
            });
        }

        #endregion

        /// <summary>Get a list of all broken PDF Files</summary>
        public string[] BrokenPdfFiles
        {
            // Returns a copy, so callers cannot change the internal list.
            get { return brokenPdfFiles.ToArray(); }
        }

        /// <summary>
        /// Gets a list of all PDF files.
        /// </summary>
        public string[] PdfFiles
        {
            get { return treeViewPDF.Documents.Select(doc => doc.FileName).ToArray(); }
        }

        /// <summary>
        /// Gets a list of all visibly PDF files
        /// </summary>
        public string[] VisiblePdfFiles
        {
            get
            {
                // Several pages of one document can be placed, so the HashSet removes duplicate
                // file names; only documents with at least one image in the list are included.
                HashSet<string> fileSet = new HashSet<string>(
                    images.Images.Select(img => img.Page.Document.FileName));
                return fileSet.ToArray();
            }
        }

        /// <summary>
        /// An empty or whitespace path removes the die cut, and setting the current path again does
        /// nothing. If the PdfDocument constructor throws, m_DieCut and m_DieCutPdf keep their old
        /// values, and the error is shown and logged.
        /// </summary>
        public string DieCut
        {
            get { return m_DieCut; }
            set
            {
                try
                {
                    if (value != m_DieCut)
                    {
                        var old = m_DieCutPdf;

                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            using (new WaitCursor())
                            {
                                m_DieCutPdf = new PdfDocument(value, OverlaySettings.TransformationSettings);
                            }
                            m_DieCutPdf.BackgroundColor = Color.Transparent;
                        }
                        else
                        {
                            m_DieCutPdf = null;
                        }

                        foreach (var doc in treeViewPDF.Documents)
                        {
                            doc.SetDieCut(m_DieCutPdf);
                        }

                        // The old die cut is disposed only after every document has been switched
                        // to the new one.
                        old?.Dispose();                        

                        m_DieCut = value;
                    }
                }
                catch (Exception exc)
                {
                    nqMessageBox.Show(
                        string.Format(Translations.MESSAGE_BAD_DIE_CUT, value, exc.Message),
                        nqMessageBox.nqMessageBoxButton.OK);

                    logger.Warn(exc, "Couldn't load diecut {0} keep old one {1}", value, m_DieCut);
                }
            }
        }
        
        /// <summary>Clears the entire window.</summary>
        public void Clear()
        {
            // Documents are disposed before the tree items are cleared. The die-cut path is reset
            // to empty so that a later DieCut assignment, even of the same path, loads the file
            // again.
            m_Confirmed = false;
            foreach (var doc in treeViewPDF.Documents.Select(doc => doc))
            {
                doc.Dispose();
            }
            treeViewPDF.Items.Clear();
            brokenPdfFiles.Clear();
            images.Clear();
            m_DieCutPdf?.Dispose();
            m_DieCutPdf = null;
            m_DieCut = string.Empty;
            groupBoxMove.Visibility = Visibility.Collapsed;
            groupBoxStretch.Visibility = Visibility.Collapsed;

            UpdateOverlay();
        }

        /// <summary>
        /// Opens a set of files.
        /// </summary>
        /// <param name="fileNames">The file names.</param>
        public bool AddFiles(string[] fileNames)
        {
            // A null array returns true with nothing loaded. Each file is loaded on its own, and a
            // failure is reported, recorded and skipped so the remaining files still load.
            m_Confirmed = false;
            if (fileNames == null)
            {
                return true;
            }

            // A progress window without an OK button shows the file being loaded; the window is
            // shown again before each file and closed after the loop.
            var interactionWindow = new InteractionWindow("");
            interactionWindow.OkBtn = false;

            foreach (string fileName in fileNames)
            {
                try
                {
                    using (new WaitCursor())
                    {
                        interactionWindow.Message = string.Format(Translations.MESSAGE_LOADING_PDF, fileName);
                        interactionWindow.Show();
                        var doc = new PdfDocument(fileName, OverlaySettings.TransformationSettings);
                        doc.SetDieCut(m_DieCutPdf);
                        AddDocument(doc);
                    }
                }
                catch (Exception exc)
                {
                    nqMessageBox.Show(
                        string.Format(Translations.MESSAGE_BAD_PDF, fileName, exc.Message),
                        nqMessageBox.nqMessageBoxButton.OK);
                    brokenPdfFiles.Add(fileName);
                    logger.Warn(exc, "Error loading file {0}", fileName);
                }
            }

            // One redraw after the loop covers every file that was added.
            UpdateOverlay();

            interactionWindow.Close();
            // Returns false if any failure is recorded, including failures from earlier calls,
            // since this method does not clear the list.
            return brokenPdfFiles.Count == 0;
        }

        #region Document (pdf) handling (add, remove)

        /// <summary>
        /// Applies the stored separation and layer choices for the current mode. Mask mode loads
        /// unknown entries disabled and Validation mode loads them enabled; Review and Calibration
        /// apply nothing.
        /// </summary>
        private void AddDocument(PdfDocument document)
        {
            m_Confirmed = false;
            treeViewPDF.AddDocument(document);

            if(mode == ValidationMode.Mask)
            {
                var settings = Settings[SettingsType.MaskSeparationsAndLayers] as PdfMaskSeparationsAndLayersSettings;
                settings?.Apply(document, StorageApplicationType.UnknownDisabled);
            }
            else if (mode == ValidationMode.Validation)
            {
                var settings = Settings[SettingsType.ValidationSeparationsAndLayers] as PdfValidationSeparationsAndLayersSettings;
                settings?.Apply(document, StorageApplicationType.UnknownEnabled);
            }

            // After subscribing, OnDocumentChanged is called directly once, so the new document is
            // rendered into the image list and selected in the tree.
            document.DocumentChanged += OnDocumentChanged;
            document.PageChanged += OnPageChanged;

            OnDocumentChanged(document);
        }

        private void RemoveDocument(PdfDocument document)
        {
            m_Confirmed = false;
            // Unsubscribing before Dispose stops a disposed document from raising change events
            // into this window.
            document.DocumentChanged -= OnDocumentChanged;
            document.PageChanged -= OnPageChanged;

            images.RemoveDocument(document);
            treeViewPDF.RemoveDocument(document);
            document.Dispose();

            // The frame may belong to an image of the removed document, so it is removed; it is
            // rebuilt on the next redraw if something is still selected.
            RemoveCropArea();
        }

        private void OnPageChanged(PdfDocument arg1, PdfPage arg2)
        {
            m_Confirmed = false;
            using (new WaitCursor())
            {
                // Page content changes can move mask regions, so the recorded magic-wand clicks
                // are discarded and CanUndo is re-announced.
                m_FillPoints.Clear();
                NotifyPropertyChange("CanUndo");

                if (arg2.Enabled)
                {
                    // The document is rendered into the image list here only when the list is
                    // still empty. Otherwise the existing images are refreshed by the
                    // UpdateDocument calls in CreateOverlay.
                    if (images.Images.Length == 0)
                    {
                        images.UpdateDocument(arg1, MergeContext.ReferenceImage);
                    }
                }

                // As in OnTreeSelectionChanged, a page is selected on its own only when it is
                // enabled and has copies; otherwise the whole document is selected.
                if (arg2.CopyCount > 0 && arg2.Enabled)
                {
                    images.SelectPage(arg2);
                }
                else
                {
                    images.SelectDocument(arg1);
                }

                treeViewPDF.TrySelectDocument(arg1);

                UpdateOverlay();
            }
        }

        private void OnDocumentChanged(PdfDocument obj)
        {
            m_Confirmed = false;
            using (new WaitCursor())
            {
                // A changed document invalidates the recorded fill points, as a page change does,
                // before the document is rendered into the image list again.
                m_FillPoints.Clear();
                NotifyPropertyChange("CanUndo");

                images.UpdateDocument(obj, MergeContext.ReferenceImage);
                treeViewPDF.TrySelectDocument(obj);

                UpdateOverlay();
            }
        }
        #endregion

        #region Handle Direct Manipulation

        private void OnDirectStopDrag(Vector obj, Point pt)
        {
            // While a mask tool is armed, the click has already been handled in OnDirectStartDrag,
            // so the release is ignored.
            if (mode == ValidationMode.Mask && (m_maskMode == MaskMode.Eraser || m_maskMode == MaskMode.MagicWand))
            {
                return;
            }        

            // The remaining movement is applied and docked first; then the image under the release
            // point becomes the selection, and the point becomes its anchor for a right-button
            // stretch.
            OnStopDrag(obj);

            var image = images.GetImageFromPoint(pt.ToGdiPoint());

            if (image != null)
            {
                image.AnchorPoint = pt;
                image.Selected = true;
                treeViewPDF.TrySelectDocument(image.Page.Document);
            }
            else
            {
                images.Selected = null;
            }
            
            UpdateOverlay();

            // With exactly one image placed, its page offset is stored in
            // OverlaySettings.RelativeOffset; with several images nothing is stored.
            if (images.Images.Count() == 1)
            {
                OverlaySettings.RelativeOffset = images.Images[0].PageOffset;
            }
        }

        private void OnDirectStartDrag(Point pt)
        {
            // With a mask tool armed, a press records one fill point at the click position in the
            // chosen zone and disarms the tool, so it is a click rather than the start of a drag.
            if (mode == ValidationMode.Mask && (m_maskMode == MaskMode.Eraser || m_maskMode == MaskMode.MagicWand))
            {
                using (new WaitCursor())
                {
                    m_FillPoints.Add(new FillPoint { Point = pt.ToGdiPoint(), Mode = m_maskMode, Zone = MagicWandZoneType });
                    m_maskMode = MaskMode.None;
                    magicWandOverlay.Visibility = Visibility.Collapsed;
                    NotifyPropertyChange("CanUndo");
                    UpdateOverlay();
                }              
            }
            else
            {
                // The frame is removed while m_Dragging is still false, because RemoveCropArea is
                // a no-op during a drag. Clearing the selection makes MoveImage move all images
                // together.
                RemoveCropArea();
                images.Selected = null;
                m_Dragging = true;
                m_Confirmed = false;
            }
        }

        private void OnDirectDrag(Vector obj)
        {
            // Mask tools take clicks only, so drag movement is ignored while one is armed.
            if(mode == ValidationMode.Mask && (m_maskMode == MaskMode.Eraser || m_maskMode == MaskMode.MagicWand))
            {
                return;
            }

            OnDrag(obj);
        }

        private void OnDrag(Vector move)
        {
            // A zero movement is skipped to avoid needless redraws. Any real movement stops
            // blinking and shows the defect markers until SetBlinkTimerInterval runs at the end of
            // the drag.
            if (move.X != 0 || move.Y != 0)
            {               
                MoveImage(move);
                blinkTimer.IsEnabled = false;
                doShowErrors = true;
                UpdateOverlay();                
            }
        }

        private void OnStopDrag(Vector move)
        {
            // After the last movement, the selected image snaps by the docking vector it computes
            // against the reference image, and the crop frame is moved to the snapped DestRect.
            MoveImage(move);

            var image = images.Selected;

            if (image != null)
            {
                using (new WaitCursor())
                {
                    var dockDelta = image.GetDockImageVector(MergeContext.ReferenceImage);

                    MoveImage(dockDelta);

                    CropArea frame = CroppedArea;

                    frame?.SetBoundingBox(image.DestRect.ToWpfRectangle());
                }
            }

            // m_Dragging is cleared only after the frame update, so the redraws above do not
            // rebuild the frame; SetBlinkTimerInterval then resumes blinking if it is configured.
            m_Dragging = false;

            SetBlinkTimerInterval();
        }

        /// <summary>
        /// Returning false refuses to move the frame, here when the view is locked or nothing is
        /// selected; returning true starts a drag that invalidates confirmation.
        /// </summary>
        private bool OnCropAreaStartMove(Point p)
        {
            if (pdfValidatingControl.Locked)
            {
                return false;
            }

            if(images.Selected == null)
            {
                return false;
            }

            m_Dragging = true;
            m_Confirmed = false;

            return true;
        }

        private bool OnCropAreaMove(Point p)
        {
            if (pdfValidatingControl.Locked)
            {
                return false;
            }

            if (images.Selected == null)
            {
                return false;
            }

            // The shape reports its new position; the delta from the image's current DestRect
            // becomes the move, so the image follows the frame.
            OnDrag(GetCropAreaMovement(p));
            return true;
        }

        private void OnCropAreaStopMove(Point p)
        {
            if (pdfValidatingControl.Locked)
            {
                return;
            }

            if (images.Selected == null)
            {
                return;
            }

            OnStopDrag(GetCropAreaMovement(p));
            // Unlike OnDirectStopDrag, the selection is kept; only the anchor of the image under
            // the release point is updated.
            var image = images.GetImageFromPoint(p.ToGdiPoint());
            if(image != null)
            {
                image.AnchorPoint = p;
            }
            UpdateOverlay();
            if (images.Images.Count() == 1)
            {
                OverlaySettings.RelativeOffset = images.Images[0].PageOffset;
            }           
        }

        private void OnCropAreaRightUp(Point p)
        {
            var image = images.Selected;
            if (image != null)
            {
                // Right mouse up: stretch
                var bounds = image.DestRect.ToWpfRectangle();
                // Stretch applies only when the release point is farther from the anchor than half
                // the image diagonal. For a 400 by 300 image the diagonal is 500, so the release
                // must be more than 250 pixels away.
                var maxDist = bounds.Location.Distance(bounds.BottomRight);
                var dist = p.Distance(image.AnchorPoint);
                if (dist > 0.5 * maxDist)
                {
                    // The docking vector at the release point is the correction that would bring
                    // the image into line with the reference there; with no correction needed,
                    // nothing is stretched.
                    var imgDelta = image.GetDockImageVector(MergeContext.ReferenceImage, p);
                    var anchor = image.AnchorPoint;
                    if (anchor != p)
                    {
                        if (imgDelta.X != 0 || imgDelta.Y != 0)
                        {
                            var mouseMove = new Vector(p.X - anchor.X, p.Y - anchor.Y);
                            var dockedMove = new Vector(
                                mouseMove.X + imgDelta.X,
                                mouseMove.Y + imgDelta.Y);
                            // The stretch factor is the docked distance divided by the mouse
                            // distance on each axis. For example, a mouse move of 200 px with a
                            // dock correction of +4 gives 204 / 200 = 1.02. If either mouse
                            // component is 0, that axis keeps its current stretch.
                            var stretch = new Vector(
                                mouseMove.X != 0 ? dockedMove.X / mouseMove.X : 1,
                                mouseMove.Y != 0 ? dockedMove.Y / mouseMove.Y : 1);
                            OverlaySettings.TransformationSettings.SetStretching(
                                OverlaySettings.TransformationSettings.HorizontalStretch * stretch.X,
                                OverlaySettings.TransformationSettings.VerticalStretch * stretch.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the difference between the frame's rounded top-left corner and the image's
        /// DestRect top-left. For example, DestRect at (100, 50) and a frame at (103.6, 48.2),
        /// rounded to (104, 48), give (4, -2).
        /// </summary>
        private Vector GetCropAreaMovement(Point dest)
        {
            var cropArea = CroppedArea;

            // With no selection, frame or bounding box, the result is a zero vector, which OnDrag
            // ignores.
            if (images?.Selected == null ||
                cropArea == null ||
                cropArea.BoundingBox == null)
            {
                return new Vector();
            }
            var lastPoint = images.Selected.DestRect;
            var newPoint = cropArea.BoundingBox.Value.ToRoundedGdiRectangle();
            return new Vector(
                newPoint.X - lastPoint.X,
                newPoint.Y - lastPoint.Y);
        }

        #region CropArea

        private CropArea CroppedArea
        {
            // The crop frame is taken to be the first shape in the control; null is returned if
            // there are no shapes or the first is not a CropArea.
            get { return pdfValidatingControl?.Shapes.FirstOrDefault() as CropArea; }
        }

        private void CreateCropArea(Rect bbox)
        {
            // While the user is dragging or resizing, the frame being held is not replaced.
            if (m_Dragging || m_Cropping)
            {
                return;
            }

            RemoveCropArea();

            // The positional actions connect the frame's move, resize and right-release callbacks
            // to this window; null slots are actions this window does not use.
            var shapeActions = new ShapeActions(
                null,
                OnCropAreaStartMove,
                OnCropAreaMove,
                OnCropAreaStopMove,
                null,
                null,
                OnCropAreaResize,
                OnBeforeCropAreaResize,
                OnAfterCropAreaResize,
                OnCropAreaRightUp);

            var area = new CropArea(
                pdfValidatingControl, shapeActions, bbox);

            pdfValidatingControl.Shapes.Add(area);
        }

        private void RemoveCropArea()
        {
            // Shares the guard with CreateCropArea, so a frame being held survives selection
            // changes; when allowed, every shape in the control is removed, not only the frame.
            if (m_Dragging || m_Cropping)
            {
                return;
            }

            pdfValidatingControl.RemoveAllShapes();
        }
        #endregion // cropped area
        #endregion // Handle Direct Manipulation

        #region Handle cropped area
        /// <summary>
        /// Enters resize mode and returns the largest allowed destination rectangle as the resize
        /// limit; with nothing selected it returns null and does not enter resize mode.
        /// </summary>
        private Rect? OnBeforeCropAreaResize()
        {
            ImageContainerBase image = images.Selected;
            if (image != null)
            {
                m_Cropping = true;
                OnCropAreaResize();
                m_Confirmed = false;
                return image.MaxDestRect.ToWpfRectangle();
            }
            return null;
        }

        private void OnAfterCropAreaResize()
        {
            // The final bounds are applied once more before m_Cropping is cleared, because
            // OnCropAreaResize does nothing outside resize mode.
            OnCropAreaResize();
            m_Cropping = false;
        }

        private void OnCropAreaResize()
        {
            // The frame is converted to page coordinates by subtracting the page offset. A frame
            // at (120, 80) with page offset (100, 50) gives a label rectangle at (20, 30), which
            // becomes the document's label area.
            if (m_Cropping)
            {
                var frame = CroppedArea;
                var bbox = frame?.BoundingBox;
                var image = images.Selected;
                if (frame != null && image != null && bbox != null)
                {
                    var rect = bbox.Value.ToRoundedGdiRectangle();
                    rect.Offset(-image.PageOffset.X, -image.PageOffset.Y);
                    image.Page.Document.SetLabelRect(rect);
                    UpdateOverlay();
                }
            }
        }
        #endregion

        #region Reference image and overlay handling

        /// <summary>
        /// Y resolution is the physical height divided by the pixel height; for example, 600 mm
        /// over 3000 rows gives 0.2 mm per pixel. The undistorted image is kept unrotated in
        /// m_referenceOriginal before the rotated copy becomes the reference.
        /// </summary>
        public void SetReferenceImageUndistort(System.Drawing.Bitmap orig, double imageHeightMM)
        {
            using (new WaitCursor())
            {
                groupBoxMove.Visibility = Visibility.Collapsed;
                groupBoxStretch.Visibility = Visibility.Collapsed;
                OverlaySettings.TransformationSettings.ResolutionY = imageHeightMM / orig.Height;
                m_referenceOriginal = distortion.Undistort(orig, true, true);
                var distorted = RotateImage(m_referenceOriginal, OverlaySettings.TransformationSettings.ReferenceRotationPixels);
                MergeContext.ReferenceImage = new Image(distorted);
                ((ImageUI.WpfControls.ImageControl)pdfValidatingControl).Source = MergeContext.MergeResult.Writeable;
                UpdateOverlay();
            }
        }

        private void OnTransformationSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            m_Confirmed = false;
            // Only a reference-rotation change is handled here; it re-rotates the stored original.
            // Other transformation changes only invalidate confirmation.
            if (e.PropertyName == "ReferenceRotationPixels")
            {
                var rotatedRef = RotateImage(m_referenceOriginal, OverlaySettings.TransformationSettings.ReferenceRotationPixels);
                if (rotatedRef != null)
                {
                    MergeContext.ReferenceImage = new Image(rotatedRef);
                    UpdateOverlay();
                }
            }
        }

        /// <summary>
        /// Converts a vertical shift across the image width into degrees. For example, 20 pixels
        /// over a width of 2000 gives atan(0.01), about 0.573 degrees.
        /// </summary>
        private double PixelsToAngle(int imageWidth, double rotationPixels)
        {
            return 180.0 * Math.Atan(rotationPixels / imageWidth) / Math.PI;
        }

        /// <summary>
        /// With no rotation or no bitmap, the same bitmap instance is returned, not a copy.
        /// Otherwise a new bitmap of the same size is drawn, rotated about its centre, with the
        /// uncovered corners left white.
        /// </summary>
        private Bitmap RotateImage(Bitmap bmp, double pixels)
        {
            if (pixels == 0 || bmp == null)
                return bmp;
            var angle = PixelsToAngle(bmp.Width, pixels);
            Bitmap rotatedBmp = new Bitmap(bmp.Width, bmp.Height);
            using (Graphics gfx = Graphics.FromImage(rotatedBmp))
            {
                gfx.Clear(Color.White);
                // The integer division places the centre at whole pixels; for a width of 2001 the
                // centre is 1000.
                gfx.TranslateTransform(bmp.Width / 2, bmp.Height / 2);
                gfx.RotateTransform((float)angle);
                gfx.TranslateTransform(-bmp.Width / 2, -bmp.Height / 2);
                gfx.DrawImage(bmp, new System.Drawing.Point(0, 0));
            }
            return rotatedBmp;
        }

        /// <summary>
        /// Each call produces a new distorted image from the undistorted mask, and the caller owns
        /// it; null is returned while no mask exists.
        /// </summary>
        private Image GetPdfMaskDistorted()
        {
            if (pdfMask == null)
            {
                return null;
            }
            var maskView = distortion.Distort(pdfMask.Bitmap, true, true);
            return new Image(maskView);
        }

        #endregion

        #region Mode based window configuration

        /// <summary>
        /// The value requested by the host. The ValidationMode setter reads it to decide whether
        /// the open and remove buttons appear, while the getter reports the button's actual
        /// visibility, which a mode may have collapsed.
        /// </summary>
        private bool openPdfButtonVisible = true;
        public bool OpenPdfButtonVisible
        {
            get
            {
                return buttonPdf.Visibility == Visibility.Visible;
            }
            set
            {
                openPdfButtonVisible = value;
                buttonPdf.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private TubeContracts.Enums.ZoneType currentZoneType = TubeContracts.Enums.ZoneType.Matrix;
        /// <summary>
        /// Setting a zone also re-arms the magic-wand colour through SelectToolZone and checks the
        /// matching toggle button; zones other than the three listed leave the toggles unchanged.
        /// </summary>
        public TubeContracts.Enums.ZoneType CurrentZoneType 
        {
            get 
            {
                return currentZoneType;
            }
            set 
            {
                currentZoneType = value;
                SelectToolZone(currentZoneType);
                switch (currentZoneType)
                {
                    case TubeContracts.Enums.ZoneType.Mask:
                        toggleButtonMask.IsChecked = true;
                        break;
                    case TubeContracts.Enums.ZoneType.Matrix:
                        toggleButtonMatrix.IsChecked = true;
                        break;
                    case TubeContracts.Enums.ZoneType.Secondary:
                        toggleButtonSecondary.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The zone recorded with each new fill point; SelectToolZone sets it.
        /// </summary>
        public TubeContracts.Enums.ZoneType MagicWandZoneType { get; set; }

        public void ValidateCalibration(Bitmap orig)
        {           
            // After clearing, the resolution is refreshed before the embedded calibration PDF is
            // created with the shared transformation settings, so the overlay renders at the
            // current scale.
            Clear();                 
            buttonRef.IsEnabled = true;
            buttonAccept.IsEnabled = true;
            OverlaySettings.TransformationSettings.ResolutionX = distortion.ResolutionInMillimeterPerPixel;
            var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("JalbeNix.PdfValidation.Resources.CalibrationOverlay.pdf");
            using (new WaitCursor())
            {
                var pdf = new PdfDocument(resource, "Calibration Overlay", OverlaySettings.TransformationSettings);
                AddDocument(pdf);
                pdf.Invalidate();
            }
            // The reference image is set last, using the roll's physical repeat height as the
            // image height in millimetres.
            SetReferenceImageUndistort(orig, RollSettings.PhysicalRepeatHeight_mm);           
        }

        /// <summary>
        /// True only when exactly one of the two modes is Mask. For example, Validation to Review
        /// gives false, while Validation to Mask and Mask to Review give true.
        /// </summary>
        private static bool HasMaskModeChanged(ValidationMode old, ValidationMode @new)
        {
            if (old == @new)
            {
                return false;
            }
            if(old == ValidationMode.Mask)
            {
                return @new != ValidationMode.Mask;
            }
            return @new == ValidationMode.Mask;
        }

        /// <summary>
        /// The active mode. The setter below turns any mode other than Review, Mask and Calibration
        /// into Validation.
        /// </summary>
        private ValidationMode mode = ValidationMode.Validation;
        /// <summary>
        /// Set by the accept and cancel clicks and returned by ShowDialog.
        /// </summary>
        private bool accepted = false;
        /// <summary>
        /// While true, UpdateOverlay returns at once; the mode setter uses it to avoid redrawing
        /// for every control it changes.
        /// </summary>
        private bool dontUpdate = false;
        /// <summary>
        /// Set by CreateOverlay when the image list reports that not every selected page could be
        /// drawn.
        /// </summary>
        public bool ErrorDuringRendering = false;
        public ValidationMode ValidationMode
        {
            get
            {
                return mode;
            }
            set
            {
                // Redraws are held off for the whole reconfiguration; the finally block re-enables
                // them and queues one redraw at Background priority, also after the early return
                // for Calibration.
                dontUpdate = true;
                m_Confirmed = false;
                try
                {
                    panelMask.Visibility = Visibility.Collapsed;
                    groupBoxMaskSelection.Visibility = Visibility.Collapsed;
                    groupBoxMaskColorModeSelection.Visibility = Visibility.Collapsed;
                    // Computed from the old mode before the field is overwritten, because the
                    // answer depends on both values.
                    var hasMaskModeChanged = HasMaskModeChanged(mode, value);
                    mode = value;
                    buttonDefectCompare.Visibility = Visibility.Collapsed;
                    switch (mode)
                    {
                        case ValidationMode.Review:
                        case ValidationMode.Mask:
                            break;
                        // Calibration hides the tree and document buttons, collapses the side
                        // columns, and returns before the shared setup below.
                        case ValidationMode.Calibration:
                            pdfValidatingControl.Locked = false;
                            pdfValidatingControl.LockingButtonIsEnabled = true;
                            buttonRef.Visibility = Visibility.Visible;
                            buttonPdf.Visibility = Visibility.Collapsed;
                            buttonRemovePdf.Visibility = Visibility.Collapsed;
                            buttonCancel.Visibility = Visibility.Visible;

                            treeViewPDF.Visibility = Visibility.Collapsed;

                            groupBoxTransformations.IsEnabled = true;
                            EnableTransformationButtons(true);
                            SeparatorColumn.Width = new GridLength(0);
                            TreeColumn.Width = new GridLength(0);

                            labelCaption.Content = Translations.CALIBRATION_VALIDATION_MODE;
                            panelInspectionSettings.Visibility = Visibility.Visible;
                            panelTolerance.Visibility = Visibility.Visible;
                            return;
                        case ValidationMode.Validation:
                        default:
                            // Validation mode by default
                            mode = ValidationMode.Validation;
                            buttonDefectCompare.Visibility = Visibility.Visible;
                            if (!DifferenceMarkerSettings.InspectionEnabledEnabled)
                            {
                                DifferenceMarkerSettings.InspectionEnabled = false;
                            }
                            break;
                    }

                    // Review, Mask and Validation share this setup; the Mask and Review blocks
                    // below then override parts of it.
                    pdfValidatingControl.Locked = false;
                    pdfValidatingControl.LockingButtonIsEnabled = true;
                    buttonRef.Visibility = Visibility.Collapsed;
                    if (openPdfButtonVisible)
                    {
                        buttonPdf.Visibility = Visibility.Visible;
                        buttonRemovePdf.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        buttonPdf.Visibility = Visibility.Collapsed;
                        buttonRemovePdf.Visibility = Visibility.Collapsed;
                    }
                    buttonCancel.Visibility = Visibility.Visible;
                    buttonAccept.IsEnabled = images.Images.Length > 0;
                    treeViewPDF.IsEnabled = true;
                    treeViewPDF.Visibility = Visibility.Visible;
                    treeViewPDF.IsReadOnly = false;

                    groupBoxTransformations.IsEnabled = true;

                    labelCaption.Content = Translations.VALIDATION_MODE;
                    panelInspectionSettings.Visibility = Visibility.Visible;
                    panelTolerance.Visibility = Visibility.Visible;

                    if (mode == ValidationMode.Mask)
                    {
                        labelCaption.Content = Translations.MASK_MODE;
                        panelInspectionSettings.Visibility = Visibility.Collapsed;
                        panelTolerance.Visibility = Visibility.Collapsed;
                        panelMask.Visibility = Visibility.Visible;
                        buttonAccept.Visibility = Visibility.Visible;
                        // Errors-on-white is switched off for mask building.
                        checkBoxOnWhite.IsChecked = false;
                    }

                    if (mode == ValidationMode.Review)
                    {
                        buttonAccept.Visibility = Visibility.Collapsed;
                        buttonPdf.Visibility = Visibility.Collapsed;
                        buttonRemovePdf.Visibility = Visibility.Collapsed;
                        labelCaption.Content = Translations.REVIEW_MODE;
                    }
                    else if (mode == ValidationMode.Validation)
                    {
                        buttonAccept.Visibility = Visibility.Visible;
                    }
                    // Mask and the other modes keep separate stored separation and layer
                    // selections, so the documents are reconfigured only when the mode crosses
                    // that boundary.
                    if (hasMaskModeChanged)
                    {
                        SetLayerAndSeparationVisibility();
                    }
                }
                finally
                {
                    dontUpdate = false;                
                    Dispatcher.InvokeAsync(() => UpdateOverlay(), DispatcherPriority.Background);
                }
            }
        }

        private void SetLayerAndSeparationVisibility()
        {
            var settings = Settings[mode == ValidationMode.Mask ? SettingsType.MaskSeparationsAndLayers : SettingsType.ValidationSeparationsAndLayers] as DocumentStorage;
            foreach (var doc in treeViewPDF.Documents)
            {
                // The Loading flag brackets the bulk Apply, and afterwards every page is
                // re-rendered once with the new selection.
                doc.Loading = true;
                settings?.Apply(doc, mode == ValidationMode.Mask ? StorageApplicationType.UnknownDisabled : StorageApplicationType.UnknownEnabled);
                doc.Loading = false;
                doc.ForceRendering(PageRenderMode.All);
            }
        }

        private void EnableTransformationButtons(bool enabled)
        {
            buttonStretch.IsEnabled = enabled;
            buttonFlip.IsEnabled = enabled;
            buttonRotate.IsEnabled = enabled;
        }

        public Image CreateOverlay(System.Drawing.Size size, out System.Drawing.Rectangle intersection)
        {
            // Returns null with an empty intersection when the size is empty, no images are
            // placed, or the window is hidden; otherwise the caller owns the returned image.
            if (size.IsEmpty || images.Images.Length == 0 || Visibility != Visibility.Visible)
            {
                intersection = new System.Drawing.Rectangle();
                return null;
            }

            // Every document is rendered into the image list again before drawing, so the overlay
            // reflects current transformation and visibility settings.
            foreach (var doc in treeViewPDF.Documents)
            {
                images.UpdateDocument(doc, MergeContext.ReferenceImage);
            }

            // Mask mode ignores gaps regardless of the setting. Greyscale on matching blocks is
            // kept in Mask mode or when gaps count, so only Validation with IgnoreGaps on drops
            // it.
            var ignoreGaps = DifferenceMarkerSettings.IgnoreGaps || mode == ValidationMode.Mask;

            var keepGreyScaleOnMatchingBlocks =
                mode == ValidationMode.Mask  // we need greyscale to create the mask
                || !ignoreGaps;       // we need greyscale to place it between actual diffs

            var overlayImage = new Image(size.Width, size.Height, false, "overlay", keepGreyScaleOnMatchingBlocks, true);
            ErrorDuringRendering = !images.DrawTo(overlayImage.Bitmap, ignoreGaps, out intersection);
            // The rendering-error box is shown only when no new overlay is pending, so the redraw
            // after the selection empties does not show it.
            if (ErrorDuringRendering && !newOverlayPending)
            {
                nqMessageBox.Show(Translations.VALIDATION_RENDERING_ERROR, nqMessageBox.nqMessageBoxButton.OK);
                logger.Warn("Error occurred during pdf rendering. Not all selected pages are visible!");
            }
            return overlayImage;
        }

        /// <summary>
        /// A snapshot of the merge result taken when Validation or Calibration is accepted;
        /// cancelling in Validation mode sets it to null.
        /// </summary>
        public IImage ValidatedView { get { return validatedView; } }

        /// <summary>The preprocessed reference image.</summary>
        public Image CameraReference
        {
            get { return MergeContext?.ReferenceImage; }
        }

        /// <summary>The pdf reference image. Distorted.</summary>
        public Image PdfReference { get { return lastOverlay; } }

        /// <summary>
        /// Every read creates a new distorted image, which the caller must dispose.
        /// </summary>
        public Image PdfMask { get { return GetPdfMaskDistorted(); } }

        public IEnumerable<IVDPRegion> VDPRegions
        {
            get
            {
                // Evaluated lazily; with no camera reference the sequence is empty. Only regions
                // that still overlap the reference image after transformation are yielded.
                if (CameraReference == null)
                {
                    yield break; // fast return
                }
                var referenceRect = new Rect(CameraReference.Size.ToWpfSize());
                var inflation = DifferenceMarkerSettings.VdpInflate;
                var offset = DifferenceMarkerSettings.VdpOffset;
                foreach (var img in images.Images)
                {
                    foreach (var vdp in img.Page.VDPRegions)
                    {
                        // The page gives fresh transformed copies on each enumeration, so the
                        // offsets apply once. Order matters: image offset, then
                        // distortion, then the VDP offset, then inflation.
                        vdp.Offset(img.AbsoluteOffset.ToVector());
                        vdp.Distort();
                        vdp.Offset(offset);
                        vdp.Inflate(inflation);
                        if (vdp.Intersect(referenceRect))
                        {
                            yield return vdp;
                        }
                    }
                }
            }
        }

        #endregion // Mode based window configuration

        #region Slider callbacks

        /// <summary>
        /// Set during a direct drag or a frame move; it stops the crop frame from being created or
        /// removed and keeps it in line with the image during redraws.
        /// </summary>
        private bool m_Dragging = false;

        /// <summary>
        /// Set between the start and end of a frame resize; it makes OnCropAreaResize active and
        /// blocks frame rebuilding.
        /// </summary>
        private bool m_Cropping = false;

        /// <summary>
        /// Set to true only by buttonDefectCompare_Click when the confirmation dialog succeeds;
        /// almost every edit resets it. With confirmation required, accepting in Validation mode
        /// opens the dialog unless it is true.
        /// </summary>
        private bool m_Confirmed = false;

        private void sliderOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SelectedOpacity = sliderOpacity.Value;
            // Opacity is shown as a rounded percentage; 0.356 shows as 36%.
            labelOpacity.Content = string.Format("{0} [{1}%]", Translations.OPACITY, Math.Round(SelectedOpacity * 100));
        }

        private void sliderTolerance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DifferenceMarkerSettings.Tolerance = sliderTolerance.Value;
            // Tolerance is shown multiplied by 100 and rounded; 0.25 shows as 25.
            labelTolerance.Content = string.Format("{0} [{1}]", Translations.TOLERANCE, Math.Round(DifferenceMarkerSettings.Tolerance * 100));
        }

        #endregion

        #region Modal dialog

        /// <summary>
        /// Open window in modal dialog.
        /// </summary>
        /// <returns>if validation was accepted</returns>
        public new bool ShowDialog()
        {
            groupBoxMove.Visibility = Visibility.Collapsed;
            groupBoxStretch.Visibility = Visibility.Collapsed;
            // Blocks until the dialog ends and returns whatever the accept or cancel click left in
            // accepted.
            base.ShowDialog();
            return accepted;
        }

        #endregion

        #region Window callbacks

        private void Window_Activated(object sender, EventArgs e)
        {
            // The resolution is re-read from the distortion service on each activation, and the
            // defect filter entries are rebuilt in the current user unit.
            OverlaySettings.TransformationSettings.ResolutionX = distortion.ResolutionInMillimeterPerPixel;
            groupBoxEnhancedSettings.Visibility = Visibility.Collapsed;
            if (mode == ValidationMode.Validation || mode == ValidationMode.Mask)
            {
                HandelButtonAcceptEnabled();
            }
            FillDefectFilterComboBox();
        }

        private void FillDefectFilterComboBox()
        {
            // Clearing the items makes the selection index -1, which
            // comboBoxDefectFilter_SelectionChanged ignores. Five entries follow: "0", then 3, 5,
            // 7 and 9 pixels converted to millimetres and user units, so indices run from 0 to 4.
            comboBoxDefectFilter.Items.Clear();
            comboBoxDefectFilter.Items.Add(new Label { Content = "0" });
            for (int i = 3; i < 11; i += 2)
            {
                comboBoxDefectFilter.Items.Add(
                    new Label() { Content = conversionService.MMToUser(DistortionPixelToMillimeterConverter.Instance.Convert(i), "{0:0.##}") });
            }
            var index = PixelToSelectedIndexConverter.Instance.Convert(DifferenceMarkerSettings.ErosionSizeInPixel);
            comboBoxDefectFilter.SelectedIndex = index;
            labelDefectFilter.Content = string.Format(Translations.DEFECT_FILTER, conversionService.UserUnitMM);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden, so the same instance, with its loaded
            // documents, can be shown again.
            e.Cancel = true;
            Hide();
        }

        private void comboBoxColorMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DifferenceMarkerSettings.CompareGrey = comboBoxColorMode.SelectedIndex == 1;
        }

        private void checkBoxIgnoreGaps_Checked(object sender, RoutedEventArgs e)
        {
            DifferenceMarkerSettings.IgnoreGaps = checkBoxIgnoreGaps.IsChecked.Value;
        }

        private void checkBoxOnWhite_Checked(object sender, RoutedEventArgs e)
        {
            DifferenceMarkerSettings.ErrorsOnWhite = checkBoxOnWhite.IsChecked.Value;
            // The slider is re-synced to SelectedOpacity after errors-on-white changes.
            sliderOpacity.Value = SelectedOpacity;
        }

        /// <summary>
        /// Called when [blink].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnBlink(object sender, EventArgs e)
        {
            // Blinking is paused while the window is hidden or in Mask mode; each tick flips
            // marker visibility and redraws.
            if (IsVisible &&
                mode != ValidationMode.Mask)
            {
                doShowErrors = !doShowErrors;
                UpdateOverlay();
            }
        }

        private void colorPickerErrorMarker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            var mediaColor = colorPickerErrorMarker.SelectedColor.Value;
            DifferenceMarkerSettings.DefectMaskColor = Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        private void comboBoxDefectFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means no item is selected, as while FillDefectFilterComboBox clears the
            // list; it leaves the setting unchanged.
            var index = comboBoxDefectFilter.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            var pixel = PixelToSelectedIndexConverter.Instance.ConvertBack(index);
            DifferenceMarkerSettings.ErosionSizeInPixel = pixel;
        }

        private void buttonRef_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until an image arrives. The subscription lasts for a
            // single notification, because OnReferenceImageChanged unsubscribes first.
            buttonRef.IsEnabled = false;
            ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;
            CalibrationImageRequested.Invoke();
        }

        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber)
        {
            ReferenceImageService.ReferenceImageChanged -= OnReferenceImageChanged;
            // The notification may come from any thread, so the UI work is queued to the window's
            // dispatcher; an empty reference image info only re-enables the button.
            Dispatcher.InvokeAsync(() =>
            {
                buttonRef.IsEnabled = true;
                var info = ReferenceImageService.ReferenceImageInfo;
                if (!info.IsEmpty)
                {
                    var bmp = info.CurrentSelection.ToBitmap(info.ColumnsInUse, info.RowsInUse);
                    SetReferenceImageUndistort(bmp, RollSettings.PhysicalRepeatHeight_mm);
                }
            });
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            // Calibration acceptance takes a snapshot of the view and hides the window without
            // setting DialogResult.
            if (mode == ValidationMode.Calibration)
            {
                UpdateValidatedView();
                Hide();
                accepted = true;
            }
            else
            {
                // Validation requires a calibrated distortion; otherwise the reasons are shown and
                // nothing is accepted or raised.
                if (mode == ValidationMode.Validation && !distortion.Calibrated)
                {
                    nqMessageBox.Show(
                        (Translations.VALIDATION_NOT_POSSIBLE_CALIBRATION + Environment.NewLine + Environment.NewLine + distortion.NotCalibratedReasons).Trim(),
                        nqMessageBox.nqMessageBoxButton.OK);
                    return;
                }

                if (mode == ValidationMode.Validation)
                {
                    UpdateValidatedView();
                    var settings = Settings[SettingsType.ValidationSeparationsAndLayers] as PdfValidationSeparationsAndLayersSettings;
                    // The current separation and layer selection is stored for the job before
                    // confirmation, so it is saved even if the user then declines confirmation.
                    settings.AssignAs(GetCurrentSeparationsAndLayers(), StoreIn.Job);

                    // When confirmation is required and no earlier comparison was confirmed, the
                    // confirmation dialog must succeed or the accept is abandoned.
                    if (PdfComparisonSettings.ConfirmationRequired && !m_Confirmed)
                    {
                        if(!OpenConfirmationWindow(true))
                        {
                            return;
                        }
                    }
                }
                else if(mode == ValidationMode.Mask)
                {
                    var settings = Settings[SettingsType.MaskSeparationsAndLayers] as PdfMaskSeparationsAndLayersSettings;
                    settings.AssignAs(GetCurrentSeparationsAndLayers(), StoreIn.Job);
                }
                accepted = true;
                DialogResult = true;
            }
            this.Done();
        }

        private void UpdateValidatedView()
        {
            // Markers are forced on and redrawn before cloning, so the snapshot contains the
            // defect markers whatever the blink phase.
            doShowErrors = true;
            UpdateOverlay();
            validatedView = MergeContext.MergeResult.Clone();
        }

        private bool OpenConfirmationWindow(bool confirmationMode)
        {
            // Outside confirmation mode the markers are forced on and redrawn first. The overlay
            // passed to the dialog is cropped to the rendered intersection and disposed
            // afterwards.
            if(!confirmationMode)
            {
                doShowErrors = true;
                UpdateOverlay();
            }
            var mergeContext = MergeContext;
            Image overlay = CreateOverlay(mergeContext.Size, out System.Drawing.Rectangle intersection);
            try
            {
                // Blinking is paused while the dialog is open and restored to its previous state
                // on every exit; a blink time of 0 passes index 0, blinking off, to the dialog.
                var blink = blinkTimer.IsEnabled;
                blinkTimer.IsEnabled = false;
                var blinkTimerInterval = BlinkTimerIntervalFromIndex(comboBoxBlink.SelectedIndex);
                var blinkTime = comboBoxBlink.SelectedIndex > 0 ? (int)blinkTimerInterval.TotalMilliseconds : 0;
                // Returns false without opening the dialog when there is no overlay or no detected
                // defects; otherwise the dialog result decides.
                if (overlay == null || MergeContext?.LastDetectedDefects == null ||
                    !m_confirmationWindow.ShowDialog(this, mergeContext, overlay.Crop(intersection), blinkTime, confirmationMode))
                {
                    blinkTimer.IsEnabled = blink;
                    return false;
                }
                blinkTimer.IsEnabled = blink;
            }
            finally
            {
                overlay?.Dispose();
            }
            return true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (mode == ValidationMode.Calibration)
            {
                // Calibration cancel discards everything and hides; Review counts a cancel as
                // accepted; other modes decline, and Validation also drops the snapshot.
                Clear();
                Hide();
            }
            else if (mode == ValidationMode.Review)
            {
                accepted = true;
                DialogResult = true;
            }
            else
            {
                accepted = false;
                DialogResult = false;
                if (mode == ValidationMode.Validation)
                {
                    validatedView = null;
                }
            }
            this.Done();
        }

        private void buttonPDF_Click(object sender, RoutedEventArgs e)
        {
            var loadFromBarcode = Services[ServiceType.Settings] as ISettingsService;
            var PDFComparisonSettings = loadFromBarcode[SettingsType.PdfComparison] as IPdfComparisonConfiguration;
            // When the configuration allows barcode loading, the file name comes from the barcode
            // window instead of a file dialog.
            if (PDFComparisonSettings.CanLoadFromBarcode)
            {
                var window = new LoadFromBarcodeWindow();
                if (window.ShowDialog().Value)
                {
                    LoadFile(window.ResolvedFileName);
                }
            }
            else
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    var initialPath = PdfPath;
                    if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
                    {
                        dlg.InitialDirectory = initialPath;
                    }
                    dlg.Filter = @"Pdf files (*.pdf)|*.pdf";
                    dlg.FilterIndex = 0;
                    // The extension is checked again, case-insensitively through ToLower, because
                    // the filter does not stop the user from typing another name.
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName.ToLower().EndsWith(".pdf"))
                    {
                        InteractionWindow message = new InteractionWindow(string.Format(Translations.MESSAGE_LOADING_PDF, dlg.FileName));
                        message.OkBtn = false;
                        message.Show();
                        LoadFile(dlg.FileName);
                        message.Close();
                    }
                }
            }
        }

        private void LoadFile(string filename)
        {
            try
            {
                // The directory is remembered before loading, so it is kept even if the file then
                // fails.
                PdfPath = System.IO.Path.GetDirectoryName(filename);

                using (new WaitCursor())
                {
                    var doc = new PdfDocument(filename, OverlaySettings.TransformationSettings);
                    doc.SetDieCut(m_DieCutPdf);
                    // A document with the same file name is removed and disposed before the new
                    // one is added, so reloading a file replaces it instead of duplicating it.
                    var uniqueDoc = treeViewPDF.GetDocument(doc.FileName);
                    if (uniqueDoc != null)
                    {
                        RemoveDocument(uniqueDoc);
                    }
                    AddDocument(doc);
                }
            }
            catch (Exception exc)
            {
                logger.Info(exc, "Error loading PDF {0}", filename);
                brokenPdfFiles.Add(filename);
                nqMessageBox.Show("Error loading file " + filename + ": " + exc.Message, nqMessageBox.nqMessageBoxButton.OK);
            }
        }

        private void buttonRemovePDF_Click(object sender, RoutedEventArgs e)
        {
            // The document selected in the tree is preferred; otherwise the document of the
            // selected image is removed.
            var doc = treeViewPDF.SelectedDocument;
            if (doc == null && images.Selected != null)
            {
                doc = images.Selected.Page.Document;
            }
            if (doc != null)
            {
                RemoveDocument(doc);
                UpdateOverlay();
            }
        }

        private void gridMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideMenues();
        }

        private void GridTools_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideMenues();
        }

        private void treeViewPDF_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideMenues();
        }
        private void HideMenues()
        {
            // Clicks on the main grid, tool grid or tree close all three pop-up panels.
            var collapsed = Visibility.Collapsed;
            groupBoxEnhancedSettings.Visibility = collapsed;
            groupBoxMaskColorModeSelection.Visibility = collapsed;
            groupBoxMaskSelection.Visibility = collapsed;
        }

        #endregion // Window callbacks

        #region Direct manipulation callbacks

        private void groupBoxEnhancedSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled, so containing elements with HideMenues handlers do not
            // close the panel being used.
            e.Handled = true;
        }

        private void buttonMinusV_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor(true, true))
            {
                OverlaySettings.TransformationSettings.VerticalStretch = GetVStretchValue(false);
            }
        }

        private void buttonPlusV_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor(true, true))
            {
                OverlaySettings.TransformationSettings.VerticalStretch = GetVStretchValue(true);
            }
        }

        private void buttonPlusH_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor(true, true))
            {
                OverlaySettings.TransformationSettings.HorizontalStretch = GetHStretchValue(true);
            }
        }

        private void buttonMinusH_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor(true, true))
            {
                OverlaySettings.TransformationSettings.HorizontalStretch = GetHStretchValue(false);
            }
        }

        private void buttonStretchReset_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor(true, true))
            {
                OverlaySettings.TransformationSettings.SetStretching(1, 1);
            }
        }

        /// <summary>
        /// Returns a stretch that grows or shrinks the visible extent by one screen pixel. With
        /// 1000 pixels visible, stretch 1.0 and zoom 2, zooming in gives (1000 + 0.5) / 1000 =
        /// 1.0005.
        /// </summary>
        private double GetVStretchValue(bool ZoomIn)
        {
            var zoom = pdfValidatingControl.Zoom.Y;
            // The extent is the smaller of the viewport height and the largest image height, so
            // the step matches what is on screen.
            var visible = Math.Min(pdfValidatingControl.VisibleSize.Height, images.MaxDimensions.Height);
            var stretchDelta = (visible * OverlaySettings.TransformationSettings.VerticalStretch + (ZoomIn ? 1.0 / zoom : -1.0 / zoom)) / visible;
            return stretchDelta;
        }

        private double GetHStretchValue(bool ZoomIn)
        {
            var zoom = pdfValidatingControl.Zoom.X;
            var visible = Math.Min(pdfValidatingControl.VisibleSize.Width, images.MaxDimensions.Width);
            var stretchDelta = (visible * OverlaySettings.TransformationSettings.HorizontalStretch + (ZoomIn ? 1.0 / zoom : -1.0 / zoom)) / visible;
            return stretchDelta;
        }

        private void buttonUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The arrow buttons move by one pixel in image coordinates and redraw at once.
            MoveImage(0, -1);
            UpdateOverlay();
        }

        private void buttonDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveImage(0, +1);
            UpdateOverlay();
        }

        private void buttonRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveImage(+1, 0);
            UpdateOverlay();
        }

        private void buttonLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveImage(-1, 0);
            UpdateOverlay();
        }

        private void buttonMoveReset_Click(object sender, MouseButtonEventArgs e)
        {
            // The selected image is centred within the merge size; with no selection the frame is
            // removed and all images are centred together.
            if (MergeContext != null)
            {
                m_Confirmed = false;
                var image = images.Selected;
                if (image != null)
                {
                    image.Center(MergeContext.Size);
                }
                else
                {
                    images.Selected = null;
                    RemoveCropArea();
                    images.CenterAll(MergeContext.Size);
                }
            }
            UpdateOverlay();
        }

        private void MoveImage(int deltaX, int deltaY)
        {
            MoveImage(new Vector(deltaX, deltaY));
        }

        /// <summary>
        /// With no selection, all images and all fill points move together. With a selection, only
        /// fill points inside that image's DestRect move with it.
        /// </summary>
        private void MoveImage(Vector move)
        {
            m_Confirmed = false;
            var offset = move.ToGdiPoint();
            var image = images.Selected;
            if (image == null)
            {
                images.MoveAllOffsets(offset.X, offset.Y);
                OffsetFillPoints(offset);
            }
            else
            {
                // The fill points are shifted before the image moves, because the containment test
                // needs the DestRect from before the move.
                OffsetFillPoints(image.DestRect, offset);
                image.MoveOffset(offset.X, offset.Y);
            }
        }

        private void OffsetFillPoints(System.Drawing.Point move)
        {
            foreach (var fp in m_FillPoints)
            {
                fp.Point = new System.Drawing.Point(fp.Point.X + move.X, fp.Point.Y + move.Y);
            }
        }

        private void OffsetFillPoints(System.Drawing.Rectangle area, System.Drawing.Point move)
        {
            foreach (var fp in m_FillPoints)
            {
                if (area.Contains(fp.Point))
                {
                    fp.Point = new System.Drawing.Point(fp.Point.X + move.X, fp.Point.Y + move.Y);
                }
            }
        }

        private void buttonFlip_Click(object sender, RoutedEventArgs e)
        {
            OverlaySettings.TransformationSettings.Flipped = !OverlaySettings.TransformationSettings.Flipped;
        }

        private void buttonRotate_Click(object sender, RoutedEventArgs e)
        {
            // Each click adds another 90 degrees to the shared rotation, affecting every loaded
            // page.
            OverlaySettings.TransformationSettings.Rotation += 90;
        }
        private void buttonMove_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Visible and Hidden; Hidden keeps the panel's layout space, while the
            // collapse elsewhere does not.
            if (groupBoxMove.Visibility == Visibility.Visible)
            {
                groupBoxMove.Visibility = Visibility.Hidden;
            }
            else
            {
                groupBoxMove.Visibility = Visibility.Visible;
            }
        }

        private void buttonStretch_Click(object sender, RoutedEventArgs e)
        {
            if (groupBoxStretch.Visibility == Visibility.Visible)
            {
                groupBoxStretch.Visibility = Visibility.Hidden;
            }
            else
            {
                groupBoxStretch.Visibility = Visibility.Visible;
            }
        }

        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the settings panel also closes the mask colour-mode panel, so only one
            // pop-up is open.
            if (groupBoxEnhancedSettings.Visibility == Visibility.Visible)
            {
                groupBoxEnhancedSettings.Visibility = Visibility.Collapsed;
            }
            else
            {
                groupBoxEnhancedSettings.Visibility = Visibility.Visible;
            }
            groupBoxMaskColorModeSelection.Visibility = Visibility.Collapsed;
        }

        private void toggleButtonInspection_Checked(object sender, RoutedEventArgs e)
        {
            // The controls are enabled and the setting changed; the setting change triggers a
            // redraw through OnDifferenceMarkerSettingsChanged.
            EnableInspectionSettings(true);
            DifferenceMarkerSettings.InspectionEnabled = true;
        }

        private void EnableInspectionSettings(bool enabled)
        {
            sliderTolerance.IsEnabled = enabled;
            gridTolerance.IsEnabled = enabled;
            checkBoxOnWhite.IsEnabled = enabled;
            comboBoxBlink.IsEnabled = enabled;
            comboBoxColorMode.IsEnabled = enabled;
            comboBoxDefectFilter.IsEnabled = enabled;
            colorPickerErrorMarker.IsEnabled = enabled;
        }

        private void toggleButtonInspection_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableInspectionSettings(false);
            DifferenceMarkerSettings.InspectionEnabled = false;
        }

        private void comboBoxBlink_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetBlinkTimerInterval();
        }

        private void SetBlinkTimerInterval()
        {
            // The chosen interval is persisted in milliseconds, or 0 when blinking is off. Markers
            // are reset to visible, and a redraw happens here only when no tick will follow.
            var blink = BlinkTimerIntervalFromIndex(comboBoxBlink.SelectedIndex);
            blinkTimer.Interval = blink;
            blinkTimer.IsEnabled = comboBoxBlink.SelectedIndex > 0;
            if (blinkTimer.IsEnabled)
            {
                DifferenceMarkerSettings.BlinkTimeMS = (int)blink.TotalMilliseconds;
            }
            else
            {
                DifferenceMarkerSettings.BlinkTimeMS = 0;
            }
            doShowErrors = true;
            if (!blinkTimer.IsEnabled)
            {
                UpdateOverlay();
            }
        }

        private TimeSpan BlinkTimerIntervalFromIndex(int index)
        {
            // Index 0 and unknown indices return 250 ms; callers disable the timer for index 0, so
            // that value is not used as a blink rate.
            switch (index)
            {
                case 1:
                    return new TimeSpan(0, 0, 0, 0, 250);
                case 2:
                    return new TimeSpan(0, 0, 0, 0, 500);
                case 3:
                    return new TimeSpan(0, 0, 0, 0, 750);
                case 4:
                    return new TimeSpan(0, 0, 0, 0, 1000);
                default:
                    return new TimeSpan(0, 0, 0, 0, 250);
            }
        }

        /// <summary>
        /// Rounds down to the nearest listed interval: 600 ms gives index 2 (500 ms), anything
        /// below 250 gives 0 (off), and 1000 or more gives 4.
        /// </summary>
        private int BlinkTimerIntervalToIndex(int ms)
        {
            if (ms < 250)
            {
                return 0;
            }
            if (ms < 500)
            {
                return 1;
            }
            if (ms < 750)
            {
                return 2;
            }
            if (ms < 1000)
            {
                return 3;
            }
            return 4;
        }

        private void buttonMagicWand_Click(object sender, RoutedEventArgs e)
        {
            // The magic-wand button arms or disarms the tool and shows the coloured overlay only
            // while armed.
            m_maskMode = m_maskMode == MaskMode.MagicWand ? MaskMode.None : MaskMode.MagicWand;
            magicWandOverlay.Visibility = m_maskMode != MaskMode.MagicWand ? Visibility.Collapsed : Visibility.Visible;
        }

        private void buttonEraser_Click(object sender, RoutedEventArgs e)
        {
            // Removes the newest fill point as an undo step. CanUndo is re-announced only when the
            // list becomes empty, the only point where its value changes here.
            if (m_FillPoints.Count > 0)
            {
                m_FillPoints.RemoveAt(m_FillPoints.Count - 1);
                if (m_FillPoints.Count == 0)
                {
                    NotifyPropertyChange("CanUndo");
                }

                UpdateOverlay();
            }
        }

        /// <summary>
        /// True while at least one recorded fill point can be removed.
        /// </summary>
        public bool CanUndo { get { return m_FillPoints.Count > 0; } }

        #endregion // Direct manipulation callbacks

        #region Mask mode

        /// <summary>
        /// One recorded mask click: the position in overlay pixel coordinates, the tool used, and
        /// the zone whose colour a magic-wand fill paints.
        /// </summary>
        private class FillPoint
        {
            public System.Drawing.Point Point;

            public MaskMode Mode;

            public TubeContracts.Enums.ZoneType Zone;
        }

        private enum MaskMode
        {
            None = 0,
            MagicWand = 1,
            Eraser = 2
        }

        private void buttonMask_Click(object sender, RoutedEventArgs e)
        {
            SelectToolZone(TubeContracts.Enums.ZoneType.Mask);
        }

        private void buttonMatrix_Click(object sender, RoutedEventArgs e)
        {
            SelectToolZone(TubeContracts.Enums.ZoneType.Matrix);
        }

        private void buttonSecondary_Click(object sender, RoutedEventArgs e)
        {
            SelectToolZone(TubeContracts.Enums.ZoneType.Secondary);
        }

        private void buttonMaskSelection_Click(object sender, RoutedEventArgs e)
        {
            if (groupBoxMaskSelection.Visibility == Visibility.Visible)
            {
                groupBoxMaskSelection.Visibility = Visibility.Collapsed;
            }
            else
            {
                groupBoxMaskSelection.Visibility = Visibility.Visible;
            }
            groupBoxEnhancedSettings.Visibility = Visibility.Collapsed;
            groupBoxMaskColorModeSelection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Swaps the zone icon, records the zone for new fill points and tints the wand overlay
        /// with the zone colour at alpha 102 of 255, about 40%. Unlisted zones show the Matrix icon
        /// but keep their own zone type.
        /// </summary>
        private void SelectToolZone(TubeContracts.Enums.ZoneType type)
        {
            switch (type)
            {
                case TubeContracts.Enums.ZoneType.Mask:
                    maskSelectionImage.Source = maskImage.Source;
                    break;
                case TubeContracts.Enums.ZoneType.Matrix:
                default:
                    maskSelectionImage.Source = matrixImage.Source;
                    break;
                case TubeContracts.Enums.ZoneType.Secondary:
                    maskSelectionImage.Source = secondaryImage.Source;
                    break;
            }
            MagicWandZoneType = type;
            Color color = ZoneToColorMapping[MagicWandZoneType];
            magicWandOverlay.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(102, color.R, color.G, color.B));
            groupBoxMaskSelection.Visibility = Visibility.Collapsed;
        }

        private void buttonMaskModeSelection_Click(object sender, RoutedEventArgs e)
        {
            // The single-zone choice is disabled in Colored mode, because the colored mask takes
            // all its colours from ZoneToColorMapping rather than from the current zone.
            GridZoneTypeMask.IsEnabled = ColoredPdf != PdfMaskColorMode.Colored;

            if (groupBoxMaskColorModeSelection.Visibility == Visibility.Visible)
            {
                groupBoxMaskColorModeSelection.Visibility = Visibility.Collapsed;
            }
            else
            {
                groupBoxMaskColorModeSelection.Visibility = Visibility.Visible;
            }
            groupBoxEnhancedSettings.Visibility = Visibility.Collapsed;
            groupBoxMaskSelection.Visibility = Visibility.Collapsed;
        }

        private void comboBoxMaskColorMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GridZoneTypeMask.IsEnabled = ColoredPdf != PdfMaskColorMode.Colored;
            UpdateOverlay();
        }

        private void toggleButtonMask_Checked(object sender, RoutedEventArgs e)
        {
            SetZoneType(TubeContracts.Enums.ZoneType.Mask);
        }

        private void toggleButtonMatrix_Checked(object sender, RoutedEventArgs e)
        {
            SetZoneType(TubeContracts.Enums.ZoneType.Matrix);
        }

        private void toggleButtonSecondary_Checked(object sender, RoutedEventArgs e)
        {
            SetZoneType(TubeContracts.Enums.ZoneType.Secondary);
        }

        private void SetZoneType(TubeContracts.Enums.ZoneType zone)
        {            
            // The property setter updates the tool and the toggles; the redraw applies the new
            // zone colour to the mask.
            CurrentZoneType = zone;
            UpdateOverlay();
        }

        private void OnMaskDilationChanged(object sender, RoutedEventArgs e)
        {
            UpdateOverlay();
        }

        #endregion // Mask mode

        #region UpdateOverlay

        private void UpdateOverlay()
        {
            // Nothing is drawn while the mode setter runs or the window is hidden; the mode setter
            // queues a redraw once it finishes.
            if (dontUpdate || Visibility != Visibility.Visible)
            {
                return;
            }

            var image = images.Selected;
            if (image == null)
            {
                pdfValidatingControl.AnchorPointVisible = false;
            }
            else
            {
                pdfValidatingControl.AnchorPoint = image.AnchorPoint;
                pdfValidatingControl.AnchorPointVisible = true;
            }

            // The overlay is rendered at the merge size; in Mask mode it is converted into a new
            // mask and the old mask disposed, with the render area becoming the whole mask.
            var dest = MergeContext.Size;
            System.Drawing.Rectangle renderArea;
            Image analyzeImage = CreateOverlay(dest, out renderArea);

            if (mode == ValidationMode.Mask)
            {
                var newMask = CreateMask(analyzeImage);
                pdfMask?.Dispose();
                pdfMask = newMask;
                if (newMask != null)
                {
                    renderArea = new System.Drawing.Rectangle(0, 0, newMask.Width, newMask.Height);
                }
            }

            // The previous overlay is disposed here, so PdfReference returns the new one only from
            // this point.
            lastOverlay?.Dispose();
            lastOverlay = analyzeImage;

            // Merging happens only when the context can merge; in Mask mode the mask is shown
            // instead of the raw overlay.
            if(MergeContext?.CanMerge == true)
            {
                var previewImage = analyzeImage;
                if (mode == ValidationMode.Mask && pdfMask != null)
                {
                    previewImage = pdfMask;
                }
                ((ImageControl)pdfValidatingControl).Source =
                    MergeContext.Merge(
                        previewImage,
                        renderArea,
                        DifferenceMarkerSettings,
                        doShowErrors,
                        mode == ValidationMode.Mask)
                    .Writeable;
            }

            if (mode == ValidationMode.Validation || mode == ValidationMode.Mask)
            {
                if (buttonAccept != null)
                {
                    HandelButtonAcceptEnabled();
                }
            }

            // During a drag the existing frame is kept and moved to the image's DestRect only if
            // it differs. Without a usable selection it is removed; otherwise it is rebuilt if
            // missing, flagged by newOverlayPending, or out of place.
            var cropRect = CroppedArea?.BoundingBox;
            if (m_Dragging &&
                image != null &&
                cropRect != null)
            {
                if (!cropRect.Value.ToRoundedGdiRectangle().Equals(image.DestRect))
                {
                    CroppedArea?.SetBoundingBox(image.DestRect.ToWpfRectangle());
                }
            }
            else if (
                image == null ||
                image.DestRect.IsEmpty)
            {
                RemoveCropArea();
            }
            else
            {
                var cropBounds = CroppedArea?.BoundingBox;
                if (cropBounds == null ||
                    newOverlayPending ||
                    !cropBounds.Value.ToGdiRectangle().Equals(image.DestRect))
                {
                    CreateCropArea(image.DestRect.ToWpfRectangle());
                    newOverlayPending = false;
                }
            }

            ((ImageControl)pdfValidatingControl).Redraw();
        }

        /// <summary>
        /// Accept needs at least one placed image. With confirmation required in Validation mode,
        /// inspection must also be on and defects must have been detected.
        /// </summary>
        private void HandelButtonAcceptEnabled()
        {
            var PDFComparisonSettings = Services[ServiceType.Settings] as ISettingsService;
            var pdfComparisonConfiguration = PDFComparisonSettings[SettingsType.PdfComparison] as IPdfComparisonConfiguration;
            var isEnabled = images.Images.Length > 0;
            if (pdfComparisonConfiguration.ConfirmationRequired && mode == ValidationMode.Validation)
            {
                isEnabled &= toggleButtonInspection.IsChecked.Value && MergeContext.LastDetectedDefects != null;
            }
            buttonAccept.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Builds the mask from the rendered composite along one of three branches chosen by
        /// ColoredPdf, then replays the recorded fill points onto it. Returns null for a null
        /// composite.
        /// </summary>
        private Image CreateMask(Image pdfComposite)
        {
            if (pdfComposite == null)
            {
                return null;
            }

            Image withExpansion, mask;
            var rect = new System.Drawing.Rectangle(0, 0, pdfComposite.Width, pdfComposite.Height);
            if (ColoredPdf == PdfMaskColorMode.Colored)
            {
                // The colored branch optionally runs the morphology pass, then dithers every pixel
                // to the nearest zone colour or white. The intermediate image is disposed only if
                // it is neither the composite nor the dithered result.
                if (DilateMask && MagicWandSettings.ExpansionSizeInPixel > 0)
                {
                    var OCVInput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    var OCVOutput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    OCV.Erode(OCVInput, OCVOutput, MagicWandSettings.ExpansionSizeInPixel, MagicWandSettings.ExpansionSizeInPixel, rect, false);
                    withExpansion = new Image(OCVOutput, false);
                }
                else
                {
                    withExpansion = pdfComposite;
                }

                var dither = new ColorDither();
                dither.AddColors(ZoneToColorMapping.Values);
                dither.AddColor(Color.White);
                dither.Roi = rect;
                var expanded = withExpansion;
                withExpansion = withExpansion.RunImageTask(
                    dither,
                    "mask",
                    pdfComposite.Width,
                    pdfComposite.Height,
                    targetIsColorImage: false, clone:false).ResultImage;
                if (expanded != pdfComposite && expanded != withExpansion)
                {
                    expanded.Dispose();
                }
                mask = (Image)withExpansion.Clone();
            }
            else if (ColoredPdf == PdfMaskColorMode.Binary)
            {
                // The binary branch reduces the composite to grey by channel maxima, then maps
                // grey 0 to the current zone colour and 255 to transparent.
                if (DilateMask && MagicWandSettings.ExpansionSizeInPixel > 0)
                {
                    var OCVInput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    var OCVOutput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    OCV.Erode(OCVInput, OCVOutput, MagicWandSettings.ExpansionSizeInPixel, MagicWandSettings.ExpansionSizeInPixel, rect, false);
                    using (var expanded = new Image(OCVOutput, false))
                    {
                        withExpansion = expanded.ToGray(
                            ImageTask.ColorToGrayConversionMode.ByMaxima, targetIsColorImage: false);
                    }
                }
                else
                {
                    withExpansion = pdfComposite.ToGray(
                        ImageTask.ColorToGrayConversionMode.ByMaxima, targetIsColorImage: false);
                }

                var converter = new GrayToColor();
                converter.ColorsToSet = new List<Color> { ZoneToColorMapping[CurrentZoneType], Color.Transparent };
                converter.GrayValuesToCheck = new List<byte> { 0, 255 };
                converter.Roi = rect;
                mask = withExpansion.RunImageTask(converter, "mask", pdfComposite.Width, pdfComposite.Height, targetIsColorImage:false, clone:false).ResultImage;
            }
            else
            {
                // The remaining colour modes dilate instead, set explicit background 0 and
                // foreground 255 in the grey conversion, then map to the zone colour the same way.
                if (DilateMask && MagicWandSettings.ExpansionSizeInPixel > 0)
                {
                    var OCVInput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    var OCVOutput = pdfComposite.ToBuffer(PdfBackground.BlackBackground);
                    OCV.Dilate(OCVInput, OCVOutput, MagicWandSettings.ExpansionSizeInPixel, MagicWandSettings.ExpansionSizeInPixel, rect, false);
                    withExpansion = new Image(OCVOutput, false);
                }
                else
                {
                    withExpansion = pdfComposite;
                }
                var expanded = withExpansion;
                withExpansion = withExpansion.ToGray(new ColorToGrayConversion() {
                    Mode = ImageTask.ColorToGrayConversionMode.ByMaxima, Background = 0, Foreground = 255, TargetIsColorImage = false
                });
                if (expanded != pdfComposite)
                {
                    expanded.Dispose();
                }
                var converter = new GrayToColor();
                converter.ColorsToSet = new List<Color> { ZoneToColorMapping[CurrentZoneType], Color.Transparent };
                converter.GrayValuesToCheck = new List<byte> { 0, 255 };
                converter.Roi = new System.Drawing.Rectangle(0, 0, pdfComposite.Width, pdfComposite.Height);
                mask = withExpansion.RunImageTask(converter, "mask", pdfComposite.Width, pdfComposite.Height, targetIsColorImage: false, clone:false).ResultImage;
            }

            // One post-processing buffer is shared by all flood fills. Fill points outside the
            // composite bounds are skipped.
            using (var postBuffer = new ExclusiveNativeBuffer("postBuffer", pdfComposite.Width / 4 + 1, pdfComposite.Height, 4))
            {               
                foreach (var point in m_FillPoints)
                {
                    if (point.Point.X >= 0 && point.Point.Y >= 0 && point.Point.X < pdfComposite.Width && point.Point.Y < pdfComposite.Height)
                    {                        
                        // Each fill floods from the recorded point over the converted image, using
                        // the wand's expansion and hole-filling sizes. The flood result then acts
                        // as a pixel mask for painting into the final mask.
                        var floodFill = new FloodFillWithHistory();
                        floodFill.Seed = point.Point;
                        floodFill.Threshold = 0;
                        floodFill.HandleTransparencyAsBackground = true;
                        floodFill.ExpansionSize = MagicWandSettings.ExpansionSizeInPixel;
                        floodFill.FillingHoleSize = MagicWandSettings.FillingHoleSizeInPixel;
                        floodFill.PostProcessingBuffer = postBuffer.MemoryPtr;
                        var fill = withExpansion.RunImageTask(
                            floodFill, 
                            "mask", 
                            pdfComposite.Width, 
                            pdfComposite.Height, 
                            targetIsColorImage: true,
                            clone:false).ResultImage;
                        var fillMask = new ColorFillMask();
                        var data = fill.Lock();
                        fillMask.MaskImagePtr = data.Scan0;
                        fillMask.MaskStride = data.Stride;
                        // Magic-wand points paint their zone colour; other points paint fully
                        // transparent white, clearing that region.
                        if (point.Mode == MaskMode.MagicWand)
                        {
                            fillMask.FillColor = ZoneToColorMapping[point.Zone];
                        }
                        else
                        {
                            fillMask.FillColor = Color.FromArgb(0, Color.White);
                        }
                        mask.RunImageTask(fillMask, "final", pdfComposite.Width, pdfComposite.Height, false, true);
                        fill.Unlock(data);
                        fill.Dispose();
                    }
                }
            }
            // The intermediate image is disposed; the mask is returned to UpdateOverlay, which
            // owns it.
            withExpansion.Dispose();
            return mask;
        }

        #endregion

        #region Settings and services

        /// <summary>
        /// Each static accessor looks its settings or service up again on every access.
        /// </summary>
        private static IPdfComparisonConfiguration PdfComparisonSettings
        {
            get { return Settings[SettingsType.PdfComparison] as IPdfComparisonConfiguration;  }
        }

        private static IRollSettings RollSettings
        {
            get { return Settings[SettingsType.Roll] as IRollSettings; }
        }

        private static AutoMatrixMagicWandToolSettings MagicWandSettings
        {
            get { return Settings[SettingsType.AutoMatrixMagicWandTool] as AutoMatrixMagicWandToolSettings; }
        }

        private static IReferenceImageService ReferenceImageService
        {
            get { return Services[ServiceType.ReferenceImage] as IReferenceImageService; }
        }
        #endregion

        private IImage validatedView;

        private void buttonDefectCompare_Click(object sender, RoutedEventArgs e)
        {
            if(MergeContext == null)
            {
                return;
            }
            // The comparison dialog opens in confirmation mode when confirmation is required; its
            // result becomes the confirmation that a later accept relies on.
            m_Confirmed = OpenConfirmationWindow(PdfComparisonSettings.ConfirmationRequired);
        }

        /// <summary>
        /// Full-screen state toggled by OnToggleFullScreen; it is false when the window is created.
        /// </summary>
        private bool fullScreen = false;
    }
}
