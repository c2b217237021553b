/*
 * Holds the PDF-validation settings in two classes, one with per-article values and one with
 * system-wide overlay placement values. Each setter raises PropertyChanged only when the new value
 * differs from the stored one. ReferenceValidationService uses these events to push changes into
 * its window, and uses Types to find each object in the settings registry. AssignLocation takes an
 * overlay location measured in pixels and copies it in, converting the offset into millimetres.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.IO;
using JalbeNix.ServiceRegistry;
using JalbeNix.PdfValidation.Resources;
using System.Runtime.CompilerServices;

namespace JalbeNix.PdfValidation.Validation {
    /// <summary>
    /// Article-level values: the PDF path, how the PDF mask is coloured and whether the mask is
    /// dilated. Types exposes them under SettingsType.ValidationArticle.
    /// </summary>
    [ObsoleteFileName("PDFValidation_ReferenceValidation_ValidationArticleSettings.xml")]
    [StoreIn(StoreIn.Job)]
    public class PdfValidationArticleSettings : ISettings, INotifyPropertyChanged {
        /// <summary>
        /// Starts with an empty handler so NotifyPropertyChange can invoke the event without a null
        /// check, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string m_pdfPath = string.Empty;
        public PdfMaskColorMode ColoredPdfMask {
            get {
                return m_coloredPdfMask;
            }
            set {
                // An equal value raises no event. This stops a settings→window→settings round trip
                // from repeating.
                if (value != m_coloredPdfMask) {
                    m_coloredPdfMask = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// A new article starts in Binary mask mode.
        /// </summary>
        private PdfMaskColorMode m_coloredPdfMask = PdfMaskColorMode.Binary;
        private bool m_DilateMask;

        public bool DilateMask {
            get {
                return m_DilateMask;
            }
            set {
                if (value != m_DilateMask) {
                    m_DilateMask = value;
                    NotifyPropertyChange();
                }
            }
        }


        public string PdfPath {
            get {
                return m_pdfPath;
            }
            set {
                if (value != m_pdfPath) {
                    m_pdfPath = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Returns a new one-element array on each call. Its single entry is the key the service
        /// passes to Settings[...] to find this object.
        /// </summary>
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.ValidationArticle };

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, for example "PdfPath". This matches
        /// the nameof(...) cases in the service's PropertyChanged handlers.
        /// </summary>
        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "") {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// System-wide values for placing the PDF overlay on the camera image: stretch, rotation, flip,
    /// offset, reference rotation and blink timer index. Types exposes them under
    /// SettingsType.Validation.
    /// </summary>
    [ObsoleteFileName("PDFValidation_ReferenceValidation_ValidationSystemSettings.xml")]
    [StoreIn(StoreIn.System)]
    public class PdfValidationSystemSettings : ISettings, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.Validation };

        /// <summary>
        /// Both stretch factors default to 1.
        /// </summary>
        private double m_verticalStretch = 1;
        public double VerticalStretch {
            get {
                return m_verticalStretch;
            }
            set {
                // The double comparison is exact. Assigning NaN never compares equal, so it raises
                // PropertyChanged on every assignment.
                if (value != m_verticalStretch) {
                    m_verticalStretch = value;
                    NotifyPropertyChange();
                }
            }
        }
        private double m_horizontalStretch = 1;
        public double HorizontalStretch {
            get {
                return m_horizontalStretch;
            }
            set {
                if (value != m_horizontalStretch) {
                    m_horizontalStretch = value;
                    NotifyPropertyChange();
                }
            }
        }

        private int m_rotation = 0;
        private bool m_flipped = false;
        /// <summary>
        /// System.Windows.Point, because only that namespace is imported here. It holds double X
        /// and Y in millimetres and starts at (0, 0).
        /// </summary>
        private Point m_relativeOffsetMM = new Point();
        private double m_referenceRotationPixels;

        public double ReferenceRotationPixels {
            get {
                return m_referenceRotationPixels;
            }
            set {
                if (value != m_referenceRotationPixels) {
                    m_referenceRotationPixels = value;
                    NotifyPropertyChange();
                }
            }
        }

        public int Rotation {
            get {
                return m_rotation;
            }
            set {
                if (value != m_rotation) {
                    m_rotation = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool Flipped {
            get {
                return m_flipped;
            }
            set {
                if (value != m_flipped) {
                    m_flipped = value;
                    NotifyPropertyChange();
                }
            }
        }

        public Point RelativeOffsetMM {
            get {
                return m_relativeOffsetMM;
            }
            set {
                if (value != m_relativeOffsetMM) {
                    m_relativeOffsetMM = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Defaults to index 1. OnUpdateSettings copies it from the window, and the service's
        /// handler writes it back to the window.
        /// </summary>
        private int m_blinkTimerIndex = 1;

        public int BlinkTimerIndex {
            get {
                return m_blinkTimerIndex;
            }
            set {
                if(value != m_blinkTimerIndex) {
                    m_blinkTimerIndex = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Every assignment below goes through a property setter. Each value that really changes
        /// raises its own PropertyChanged, in the order listed.
        /// </summary>
        public void AssignLocation(PdfPageImageHandling.LocationSettings settings) {
            VerticalStretch = settings.TransformationSettings.VerticalStretch;
            HorizontalStretch = settings.TransformationSettings.HorizontalStretch;
            Rotation = settings.TransformationSettings.Rotation;
            Flipped = settings.TransformationSettings.Flipped;
            // Converts the pixel offset to millimetres by multiplying by ResolutionX, which the
            // service fills with millimetres per pixel. Example: (40, -10) px at 0.25 mm/px
            // becomes (10, -2.5) mm. Both axes use ResolutionX, just as the inverse conversion in
            // the service does.
            RelativeOffsetMM = new Point(settings.RelativeOffset.X * settings.TransformationSettings.ResolutionX, settings.RelativeOffset.Y * settings.TransformationSettings.ResolutionX);
            ReferenceRotationPixels = settings.TransformationSettings.ReferenceRotationPixels;
        }

        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "") {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
