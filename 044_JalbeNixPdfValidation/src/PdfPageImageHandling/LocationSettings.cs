/*
 * Carries the transformation settings built from the constructor's arguments, together with the
 * relative offset that ImageContainerList gives to the first container it creates. Setting
 * RelativeOffset raises PropertyChanged every time, even when the value does not change.
 */
using System.Drawing;
using JalbeNix.PdfValidation.PdfHandling;

namespace JalbeNix.PdfValidation.PdfPageImageHandling
{
    /// <summary>
    /// Repesents one page and its offset.
    /// </summary>
    public class LocationSettings : System.ComponentModel.INotifyPropertyChanged
    {
        public readonly PdfTransformationSettings TransformationSettings;

        private Point relativeOffset;
        /// <summary>
        /// Starts with an empty handler so the RelativeOffset setter can raise it without a null
        /// check.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public LocationSettings(double resolution = 0.111, int rotation = 000, bool flipped = false, double horizontalStretch = 1.0, double verticalStretch = 1.0, double referenceAngle = 0.0)
        {
            // Each constructor argument is passed unchanged to PdfTransformationSettings; the
            // reference cannot be replaced afterwards because the field is readonly.
            TransformationSettings = new PdfTransformationSettings(resolution, rotation, flipped, horizontalStretch, verticalStretch, referenceAngle);
        }

        /// <summary>
        /// Gets or sets the relative Offset.
        /// </summary>
        public Point RelativeOffset
        {
            get { return relativeOffset; }
            set
            {
                relativeOffset = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RelativeOffset"));
            }
        }
    }
}
