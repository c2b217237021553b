/*
 * Holds the resolution, stretch, rotation, flip and reference rotation used to map PDF coordinates
 * to output pixels, and raises PropertyChanged whenever a setter actually changes a value.
 * Resolutions are millimetres per dot, so each Dpi property is 25.4 divided by it. The setters
 * reject NaN and infinity: an invalid resolution keeps the old value, and an invalid stretch falls
 * back to 1. Rotation is snapped to a quarter turn, and the rotation-corrected Dpi pair swaps X
 * and Y for 90 and 270 degrees, so VDPRegion.Transform can scale axes that are already rotated.
 */
using NLog;
using System;
using System.ComponentModel;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class PdfTransformationSettings : IPdfTransformationSettings, INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private int rotation;
        private bool flipped;

        private double verticalStretch;
        private double horizontalStretch;

        private double resolutionX;
        private double resolutionY;

        private double referenceAngle;


        /// <summary>
        /// Starts with an empty handler so the setters can raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Only one resolution is taken, so Y starts equal to X; all values are stored as given,
        /// without the setters' validation or rotation snapping, and no events are raised.
        /// </summary>
        public PdfTransformationSettings(double resolutionX, int rotation, bool flipped, double horizontalStretch, double verticalStretch,
            double referenceAngle)
        {
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionX;
            this.rotation = rotation;
            this.flipped = flipped;
            this.horizontalStretch = horizontalStretch;
            this.verticalStretch = verticalStretch;
            this.referenceAngle = referenceAngle;
        }
        
        /// <summary>
        /// For example, a resolution of 0.1 mm per dot gives 254 dpi.
        /// </summary>
        public double DpiY => 25.4 / resolutionY;

        public double ResolutionY
        {
            get => resolutionY;
            set
            {
                // NaN or infinity is logged and discarded, so the previous resolution stays; DpiY
                // is announced as well because it is derived from this field.
                if (!Double.IsNaN(value) && !Double.IsInfinity(value))
                {
                    if (value != resolutionY)
                    {
                        resolutionY = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("ResolutionY"));
                        PropertyChanged(this, new PropertyChangedEventArgs("DpiY"));
                    }
                }
                else
                    logger.Warn("Ignored invalid Y resolution value {0}. Kept resolution value {1}.", value, resolutionY);
            }
        }

        public double DpiX => 25.4 / resolutionX;

        public double ResolutionX
        {
            get => resolutionX;
            set
            {
                // Same rule as ResolutionY: an invalid value is logged and ignored, and a real
                // change also announces DpiX.
                if (!double.IsNaN(value) && !Double.IsInfinity(value))
                {
                    if (value != resolutionX)
                    {
                        resolutionX = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("ResolutionX"));
                        PropertyChanged(this, new PropertyChangedEventArgs("DpiX"));
                    }
                }
                else
                    logger.Warn("Ignored invalid X resolution value {0}. Kept resolution value {1}.", value, resolutionX);
            }
        }

        public double ReferenceRotationPixels
        {
            get => referenceAngle;
            set
            {
                // The value is stored as given and the event fires only on a real change.
                if (value != referenceAngle)
                {
                    referenceAngle = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("ReferenceRotationPixels"));
                }
            }
        }

        public double VerticalStretch
        {
            get { return verticalStretch; }
            set
            {
                // An invalid stretch is replaced by 1 and then handled like any other value, so an
                // event fires only if the current stretch is not already 1.
                if (Double.IsNaN(value) || Double.IsInfinity(value))
                {
                    value = 1;
                    logger.Warn("Ignored wrong vertical stretch {0}. Set to 1 instead.", value);
                }

                if (value != verticalStretch)
                {
                    verticalStretch = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("VerticalStretch"));
                }
            }
        }
        public double HorizontalStretch
        {
            get { return horizontalStretch; }
            set
            {
                if (Double.IsNaN(value) || Double.IsInfinity(value))
                {
                    value = 1;
                    logger.Warn("Ignored wrong horizontal stretch {0}. Set to 1 instead.", value);
                }

                if (value != horizontalStretch)
                {
                    horizontalStretch = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("HorizontalStretch"));
                }
            }
        }
        public void SetStretching(double horz, double vert)
        {
            if (Double.IsNaN(horz) || Double.IsInfinity(horz))
            {
                horz = 1;
                logger.Warn("Ignored wrong horizontal stretch {0}. Set to 1 instead.", horz);
            }

            if (Double.IsNaN(vert) || Double.IsInfinity(vert))
            {
                vert = 1;
                logger.Warn("Ignored wrong vertical stretch {0}. Set to 1 instead.", vert);
            }

            // When both values change, both fields are written before the HorizontalStretch and
            // VerticalStretch events are raised, so listeners see both new values.
            if (horz != horizontalStretch && vert != verticalStretch)
            {
                verticalStretch = vert;
                horizontalStretch = horz;
                PropertyChanged(this, new PropertyChangedEventArgs("HorizontalStretch"));
                PropertyChanged(this, new PropertyChangedEventArgs("VerticalStretch"));
            }
            else
            {
                // Here at least one value is unchanged, so the property setters raise at most one
                // event; the inputs are already sanitized, so the setters' checks do not fire
                // again.
                HorizontalStretch = horz;
                VerticalStretch = vert;
            }
        }

        public int Rotation
        {
            get { return rotation; }
            set
            {
                // Integer division truncates and the sign is dropped, so the result is 0, 90, 180
                // or 270: 450 becomes 90, -90 becomes 90 and 100 becomes 90.
                value = 90 * ((Math.Abs(value) / 90) % 4);
                if (rotation != value)
                {
                    rotation = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Rotation"));
                }
            }
        }

        public bool Flipped
        {
            get { return flipped; }
            set
            {
                if (flipped != value)
                {
                    flipped = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Flipped"));
                }
            }
        }

        /// <summary>
        /// A quarter turn of 90 or 270 degrees exchanges the page axes, so the X dpi of the rotated
        /// output comes from the Y resolution.
        /// </summary>
        public double RotationCorrectedDpiX => ((Rotation / 90) % 2 == 1) ? DpiY : DpiX;

        public double RotationCorrectedDpiY => ((Rotation / 90) % 2 == 1) ? DpiX : DpiY;
    }
}
