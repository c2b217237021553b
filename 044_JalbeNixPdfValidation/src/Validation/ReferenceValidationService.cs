/*
 * Drives one modal ValidationWindow that compares a camera reference image with PDF renderings,
 * builds zone masks and reviews the result. Initialize resolves the services and settings it needs
 * and wires the events. It keeps the window and the two settings objects in sync both ways: the
 * window's Done event writes into the settings, and setting changes are pushed back into the
 * window. After a confirmed validation, StoreValidationImages writes PNGs and an XML report into
 * the roll's directory or a configured report directory. Most public members require Initialize to
 * have succeeded.
 */
using Brilato.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Imaging;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;
using Brilato.Core;
using JalbeNix.PdfValidation.UI.Windows;
using System.Runtime.CompilerServices;
using JalbeNix.PdfValidation.Resources;
using TubeSystem.Objects.Storage;
using System.Xml.Serialization;
using System.IO;
using JalbeNix.Utils;
using System.Linq;
using AuxiliaryFunctions.IO;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.PdfValidation.Validation {
    public class ReferenceValidationService : IReferenceValidationService, IInitializableService {
        /// <summary>
        /// Both settings objects are looked up again on every access. The `as` cast yields null if
        /// the registered object is of another type.
        /// </summary>
        private PdfValidationSystemSettings systemSettings => Settings[SettingsType.Validation] as PdfValidationSystemSettings;
        private PdfValidationArticleSettings articleSettings => Settings[SettingsType.ValidationArticle] as PdfValidationArticleSettings;

        private IStorageService storageService;
        private IDistortionService distortionService;
        private ILicenseService licenseService;
        private IRollSettings m_RollSettings;
        private IReferenceImageService m_ReferenceImageService;

        private ValidationWindow validationWindow;

        public bool Initialized { get; private set; }

        /// <summary>
        /// Registration happens at construction. Dependencies are resolved only later, in
        /// Initialize.
        /// </summary>
        public ReferenceValidationService() : base() {
            this.Register();
        }

        /// <summary>
        /// The empty default handler lets ValidateImage raise the event without a null check.
        /// </summary>
        public event Action ReferenceValidated = delegate { };

        /// <summary>
        /// Safe to call repeatedly. If any dependency is missing, nothing is wired and Initialized
        /// stays false, so a later call can try again.
        /// </summary>
        public void Initialize() {
            if (Initialized) {
                return;
            }
            storageService = Services[ServiceType.Storage] as IStorageService;
            distortionService = Services[ServiceType.Distortion] as IDistortionService;
            licenseService = Services[ServiceType.License] as ILicenseService;
            var PDFValidator = Services[ServiceType.DistortionUI];
            m_RollSettings = Settings[SettingsType.Roll] as IRollSettings;
            m_ReferenceImageService = Services[ServiceType.ReferenceImage] as IReferenceImageService;
            // All lookups must be non-null before anything is wired. The DistortionUI service is
            // only checked for presence and is not kept.
            if (Settings[SettingsType.UI] != null && Settings[SettingsType.ValidationArticle] != null && Settings[SettingsType.Validation] != null && Settings[SettingsType.Validation] != null && Settings[SettingsType.DistortionOffset] != null && PDFValidator != null && storageService != null && distortionService != null && licenseService != null && m_RollSettings != null && m_ReferenceImageService != null) {
                validationWindow = new ValidationWindow();
                validationWindow.Done += new Action(OnUpdateSettings);

                storageService.JobLoad += (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnArticleLoad);
                storageService.RollLoad += (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnNewRoll);

                // Subscribing only after the null check guarantees systemSettings and
                // articleSettings can be dereferenced here.
                systemSettings.PropertyChanged += ValidationSystemSettings_PropertyChanged;
                articleSettings.PropertyChanged += ValidationArticleSettings_PropertyChanged;
                m_ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;

                // InitSettings writes only to the window, so it raises no settings events even
                // though the handlers are already attached.
                InitSettings();

                Initialized = true;
            }

        }

        /// <summary>
        /// Any change of the reference image marks it as not yet compared. The flag is set again
        /// only by a confirmed ValidateImage.
        /// </summary>
        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber) {
            ReferenceImageComparedAgainstPDF = false;
        }

        /// <summary>
        /// Runs when the window raises Done. Each changed setting fires PropertyChanged, and the
        /// handlers write the same value back into the window. The equality checks in the setters
        /// end that round trip after one pass.
        /// </summary>
        private void OnUpdateSettings() {
            systemSettings.BlinkTimerIndex = validationWindow.BlinkTimerIndex;
            systemSettings.AssignLocation(validationWindow.OverlaySettings);
            articleSettings.PdfPath = validationWindow.PdfPath;
            articleSettings.ColoredPdfMask = validationWindow.ColoredPdf;
            articleSettings.DilateMask = validationWindow.DilateMask;
        }

        private void ValidationArticleSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(articleSettings.PdfPath):
                    validationWindow.PdfPath = articleSettings.PdfPath;
                    break;
                case nameof(articleSettings.ColoredPdfMask):
                    validationWindow.ColoredPdf = articleSettings.ColoredPdfMask;
                    break;
                case nameof(articleSettings.DilateMask):
                    validationWindow.DilateMask = articleSettings.DilateMask;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the stored settings into the window once, during Initialize. The offset is
        /// converted from millimetres to pixels.
        /// </summary>
        private void InitSettings() {
            validationWindow.OverlaySettings.TransformationSettings.VerticalStretch = systemSettings.VerticalStretch;
            validationWindow.OverlaySettings.TransformationSettings.HorizontalStretch = systemSettings.HorizontalStretch;
            validationWindow.OverlaySettings.TransformationSettings.Rotation = systemSettings.Rotation;
            validationWindow.OverlaySettings.TransformationSettings.Flipped = systemSettings.Flipped;
            validationWindow.OverlaySettings.TransformationSettings.ReferenceRotationPixels = systemSettings.ReferenceRotationPixels;
            double resolutionX = distortionService.ResolutionInMillimeterPerPixel;
            validationWindow.OverlaySettings.TransformationSettings.ResolutionX = resolutionX;
            // Divides millimetres by millimetres per pixel and rounds to even. Example: (10, -2.5)
            // mm at 0.25 mm/px gives (40, -10) px, and a midpoint such as 2.5 rounds to 2. A
            // resolution of zero gives infinity or NaN, and casting that to int yields an
            // unspecified value.
            validationWindow.OverlaySettings.RelativeOffset = new System.Drawing.Point((int)Math.Round(systemSettings.RelativeOffsetMM.X / resolutionX), (int)Math.Round(systemSettings.RelativeOffsetMM.Y / resolutionX));
            validationWindow.PdfPath = articleSettings.PdfPath;
            validationWindow.ColoredPdf = articleSettings.ColoredPdfMask;
            validationWindow.DilateMask = articleSettings.DilateMask;
        }

        /// <summary>
        /// Pushes a single changed system setting into the window. Unknown property names are
        /// ignored.
        /// </summary>
        private void ValidationSystemSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(systemSettings.BlinkTimerIndex):
                    validationWindow.BlinkTimerIndex = systemSettings.BlinkTimerIndex;
                    break;
                case nameof(systemSettings.VerticalStretch):
                    validationWindow.OverlaySettings.TransformationSettings.VerticalStretch = systemSettings.VerticalStretch;
                    break;
                case nameof(systemSettings.HorizontalStretch):
                    validationWindow.OverlaySettings.TransformationSettings.HorizontalStretch = systemSettings.HorizontalStretch;
                    break;
                case nameof(systemSettings.Rotation):
                    validationWindow.OverlaySettings.TransformationSettings.Rotation = systemSettings.Rotation;
                    break;
                case nameof(systemSettings.Flipped):
                    validationWindow.OverlaySettings.TransformationSettings.Flipped = systemSettings.Flipped;
                    break;
                case nameof(systemSettings.ReferenceRotationPixels):
                    validationWindow.OverlaySettings.TransformationSettings.ReferenceRotationPixels = systemSettings.ReferenceRotationPixels;
                    break;
                case nameof(systemSettings.RelativeOffsetMM):
                    // The resolution is read again on every offset change, so the pixel offset
                    // always uses the distortion service's current value.
                    double resolutionX = distortionService.ResolutionInMillimeterPerPixel;
                    validationWindow.OverlaySettings.TransformationSettings.ResolutionX = resolutionX;
                    validationWindow.OverlaySettings.RelativeOffset = new System.Drawing.Point((int)Math.Round(systemSettings.RelativeOffsetMM.X / resolutionX), (int)Math.Round(systemSettings.RelativeOffsetMM.Y / resolutionX));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// On job load, the window is cleared only when the PDF comparison license feature is
        /// enabled.
        /// </summary>
        private void OnArticleLoad(TubeContracts.IO.IStorage storage) {
            if (licenseService.IsLicenseFeatureEnabled(Licenses.License_PdfComparison)) {
                validationWindow.Clear();
            }
        }

        public TubeContracts.Infrastructure.ServiceType ServiceType => ServiceType.ReferenceValidation;

        /// <summary>
        /// The getter returns the window's file list. The setter passes the array to the window's
        /// AddFiles.
        /// </summary>
        public string[] PdfFiles {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return validationWindow.PdfFiles;
            }
            set {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                this.validationWindow.AddFiles(value);
            }
        }

        public string DieCut {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.DieCut;
            }
            set {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                this.validationWindow.DieCut = value;
            }
        }

        public bool FileOpenButtonVisible {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.OpenPdfButtonVisible;
            }
            set {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                this.validationWindow.OpenPdfButtonVisible = value;
            }
        }

        public IImage ValidatedView {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.ValidatedView;
            }
        }

        public IImage CameraReference {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.CameraReference;
            }
        }

        public IImage PdfReference {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.PdfReference;
            }
        }

        public IImage Mask {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.PdfMask;
            }
        }

        public IEnumerable<IVDPRegion> VDPRegions {
            get {
                if (!Initialized) {
                    throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
                }
                return this.validationWindow.VDPRegions;
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this one has no Initialized check and reads the
        /// window directly.
        /// </summary>
        public string[] BrokenPdfFiles => this.validationWindow.BrokenPdfFiles;

        public bool ReferenceImageComparedAgainstPDF { get; private set; }

        /// <summary>
        /// Shows the window in Validation mode for the given camera image. If the user confirms, it
        /// stores the comparison and raises ReferenceValidated.
        /// </summary>
        public void ValidateImage(Bitmap image, double imageHeightMM) {
            if (!Initialized) {
                throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
            }

            this.validationWindow.ValidationMode = ValidationMode.Validation;

            // A camera reference whose height differs from the new image's height clears the
            // window first. Example: a stored 2000 px reference and a new 2100 px image trigger a
            // clear. A null on either side skips this step.
            if (this.CameraReference != null && image != null && this.CameraReference.Height != image.Height) {
                this.validationWindow.Clear();
            }

            // The caller passes the image height in millimetres here. CreateMask uses the roll's
            // physical repeat height instead.
            this.validationWindow.SetReferenceImageUndistort(image, imageHeightMM);

            // When the main window is movable, the dialog gets a normal border and a non-maximized
            // state. Otherwise its style is left as it is.
            if (Settings[SettingsType.UI] is IUISettings uiSettings && uiSettings.MovableMainWindow) {
                this.validationWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                this.validationWindow.WindowState = WindowState.Normal;
            }

            // `is true` treats both false and a null dialog result as not confirmed.
            if (this.validationWindow.ShowDialog() is true) {
                // The warning is shown if any PDF is broken or if rendering reported an error,
                // even when the broken-file list is empty.
                if (this.validationWindow.BrokenPdfFiles.Length > 0 || this.validationWindow.ErrorDuringRendering) {
                    string message = string.Format(Translations.VALIDATION_WITH_BAD_PDF, string.Join(", ", this.validationWindow.BrokenPdfFiles));
                    logger.Warn(message);
                    nqMessageBox.Show(message, nqMessageBox.nqMessageBoxButton.OK, true);
                }

                // One timestamp is used for both the file names and the report.
                this.lastValidation = DateTime.Now;
                this.StoreValidationImages(this.storageService.RollStorage, this.lastValidation, true);

                // Handlers run before ReferenceImageComparedAgainstPDF is set, so they still see
                // its previous value.
                this.ReferenceValidated();
                this.ReferenceImageComparedAgainstPDF = true;
            }
            // lastValidation is non-MinValue only between a confirmed dialog and this line.
            // OnNewRoll therefore stores images again only if a roll load fires within that span.
            lastValidation = DateTime.MinValue;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog in Mask mode. Nothing is stored and
        /// no event is raised.
        /// </summary>
        public bool CreateMask(System.Drawing.Bitmap image, ZoneType currentZoneType, Dictionary<ZoneType, Color> zoneToColorMapping) {
            if (!Initialized) {
                throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
            }

            this.validationWindow.ZoneToColorMapping = zoneToColorMapping;
            this.validationWindow.ValidationMode = ValidationMode.Mask;
            this.validationWindow.CurrentZoneType = currentZoneType;

            if (this.CameraReference != null && image != null && this.CameraReference.Height != image.Height) {
                this.validationWindow.Clear();
            }

            this.validationWindow.SetReferenceImageUndistort(image, m_RollSettings.PhysicalRepeatHeight_mm);

            if (Settings[SettingsType.UI] is IUISettings uiSettings && uiSettings.MovableMainWindow) {
                this.validationWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                this.validationWindow.WindowState = WindowState.Normal;
            }

            if (this.validationWindow.ShowDialog() is true) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the three images and the report for one comparison. Any exception inside the try
        /// block is logged as a warning and not rethrown.
        /// </summary>
        private void StoreValidationImages(IStorage storage, DateTime validation, bool showMessage) {
            // Looks up the license service again rather than using the field. The lookup is the
            // same one Initialize does.
            var licenseService = Services[ServiceType.License] as ILicenseService;
            // Only storage whose Info is RollStorageEventArgs carries a roll directory. Any other
            // storage is logged and skipped.
            if (!(storage.Info is RollStorageEventArgs rollEventArgs)) {
                logger.Warn("tried to store comparison images to a non order directory");
                return;
            }
            string directory = rollEventArgs.Directory;
            try {
                // A roll without an order is skipped when either the OrderManagement or the SAP
                // feature is enabled. Otherwise it is stored as usual.
                if (!rollEventArgs.RollTicket.HasOrder) {
                    if (licenseService.IsLicenseFeatureEnabled(Licenses.License_OrderManagement) || licenseService.IsLicenseFeatureEnabled(Licenses.License_SAP)) {
                        logger.Info("Not storing pdf comparisions for rolls without order");
                        return;
                    }
                }

                var comparisonConfiguration = ((Services[ServiceType.Settings] as ISettingsService)[SettingsType.PdfComparison] as IPdfComparisonConfiguration);

                // A non-blank ReportDirectory replaces the roll directory as the target.
                if (!string.IsNullOrWhiteSpace(comparisonConfiguration.ReportDirectory)) {
                    directory = comparisonConfiguration.ReportDirectory;
                }

                var files = this.validationWindow.VisiblePdfFiles;
                string filenamePrefix;
                // With OrderManagement enabled or no visible PDFs, the prefix uses the roll name,
                // for example "Comparison_R12_" plus yyyyMMdd_HHmmss plus "_". Otherwise it uses
                // the first visible PDF's name without its extension, so "label.pdf" gives
                // "Comparison_label_…".
                if (licenseService.IsLicenseFeatureEnabled(Licenses.License_OrderManagement) || files == null || files.Length == 0) {
                    filenamePrefix = "Comparison_" + rollEventArgs.RollName + "_" + validation.ToString("yyyyMMdd_HHmmss") + "_";
                }
                else {
                    filenamePrefix = "Comparison_" + System.IO.Path.GetFileNameWithoutExtension(files[0]) + "_" + validation.ToString("yyyyMMdd_HHmmss") + "_";
                }

                // CreateDirectory does nothing if the directory already exists. Each image that is
                // null is skipped by `?.`.
                Directory.CreateDirectory(directory);
                this.ValidatedView?.Save(System.IO.Path.Combine(directory, filenamePrefix + "View.png"));
                this.CameraReference?.Save(System.IO.Path.Combine(directory, filenamePrefix + "Camera.png"));
                this.PdfReference?.Save(System.IO.Path.Combine(directory, filenamePrefix + "Pdf.png"));

                // An empty broken-file list is stored as null, so XmlSerializer leaves the
                // BrokenPDFFiles element out of the report.
                ComparisonReport report = new ComparisonReport() {
                    ComparisonDate = validation,
                    PDFFiles = files,
                    BrokenPDFFiles = this.validationWindow.BrokenPdfFiles.Length == 0 ? null : this.validationWindow.BrokenPdfFiles,
                };
                XmlSerializer serializer = new XmlSerializer(typeof(ComparisonReport));

                // StreamWriter creates the report file or overwrites an existing file with the
                // same name.
                using (var writer = new StreamWriter(System.IO.Path.Combine(directory, filenamePrefix + "Report.xml"))) {
                    serializer.Serialize(writer, report);
                }

                if (comparisonConfiguration.ShowConfirmationMessage) {
                    // When reports go to the default location, the confirmation shows the path
                    // through the PdfPathComparison junction rather than its target. Any failure
                    // here, such as Substring throwing on a directory shorter than the target, is
                    // swallowed and the untranslated directory is shown.
                    if (!licenseService.IsLicenseFeatureEnabled(Licenses.License_OrderManagement) && string.IsNullOrWhiteSpace(comparisonConfiguration.ReportDirectory)) {
                        try {
                            var junctionpointTargetPdfReport = SymbolicLink.GetTarget(Directories.PathPdfComparison);
                            var directoryStart = directory.Substring(0, junctionpointTargetPdfReport.Length);
                            if (junctionpointTargetPdfReport.Equals(directoryStart, StringComparison.InvariantCultureIgnoreCase)) {
                                directory = System.IO.Path.Combine(Directories.PathPdfComparison, directory.Substring(junctionpointTargetPdfReport.Length));
                            }
                        }
                        catch { }
                    }
                    nqMessageBox.Show(string.Format(Translations.PDF_VALIDATION_CONFIRMATION, directory), nqMessageBox.nqMessageBoxButton.OK, true);
                }
            }
            catch (Exception e) {
                logger.Warn(e, "Couldn't save pdf comparison to {0}", directory);
            }
        }

        /// <summary>
        /// Raised on roll load. Stores only when lastValidation holds a timestamp, and without a
        /// confirmation message.
        /// </summary>
        private void OnNewRoll(IStorage storage) {
            if (lastValidation != DateTime.MinValue) {
                StoreValidationImages(storage, lastValidation, false);
            }
        }

        /// <summary>
        /// Shows the window in Review mode. The dialog result is ignored and nothing is stored.
        /// </summary>
        public void ReviewValidatedView() {
            if (!Initialized) {
                throw new InvalidOperationException("ReferenceValidationService not yet initialized.");
            }
            this.validationWindow.ValidationMode = ValidationMode.Review;
            this.validationWindow.ShowDialog();
        }

        /// <summary>
        /// No Initialized check: this uses validationWindow directly.
        /// </summary>
        public void Clear() {
            this.validationWindow.Clear();
        }

        /// <summary>
        /// DateTime.MinValue means there is no pending validation to store.
        /// </summary>
        private DateTime lastValidation = DateTime.MinValue;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serialized to XML by XmlSerializer, so its public fields become elements and its
        /// implicit parameterless constructor is required.
        /// </summary>
        public class ComparisonReport {
            public DateTime ComparisonDate;
            public string[] PDFFiles;
            [DefaultValue(null)]
            public string[] BrokenPDFFiles;
        }
    }
}
