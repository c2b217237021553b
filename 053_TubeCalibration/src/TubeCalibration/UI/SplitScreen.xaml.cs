using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ImageUI.WpfControls;
using Brilato.Core.ImageProcessing;
using Image = System.Windows.Controls.Image;
using System.ComponentModel;
using TubeContracts.Infrastructure;

namespace TubeCalibration.UI
{
    /// <summary>
    /// Interaction logic for SplitScreen.xaml
    /// </summary>
    public partial class SplitScreen : Window
    {
        bool m_isAlternating = false;

        bool isSecondRow = false;

        /// <summary>
        /// One X offset per split part; sized in the constructor to numCameras * 2, with at least 6 entries.
        /// </summary>
        readonly int[] m_sourceXOffsets;

        readonly int m_numCameras;

        double m_zoomScaling = 1.0;

        Rect m_initialPosition;

        Brilato.Core.ImageProcessing.WpfImage m_bufferFirst;
        Brilato.Core.ImageProcessing.WpfImage m_bufferSecond;

        readonly double m_aspectRatio;

        public SplitScreen(int numCameras, Rect position)
        {
            m_numCameras = numCameras;

            m_sourceXOffsets = new int[numCameras * 2 > 6 ? numCameras * 2 : 6];

            m_initialPosition = position;

            // Fixes the width-to-height ratio of the split image from the initial window
            // rectangle.
            m_aspectRatio = position.Width / position.Height;

            InitializeComponent();

            Initialize();
        }

        private void SetControlDimensions(Size s)
        {
            Width = s.Width;
            // The height holds two image rows plus 24 pixels.
            Height = 2 * s.Height + 24; //grid is always available
        }

        private void UpdateBuffers(Size s)
        {
            InitializeBuffer(s, imageFirstRow, ref m_bufferFirst);

            InitializeBuffer(s, imageSecondRow, ref m_bufferSecond);
        }

        private void InitializeBuffer(Size s, Image imageCtl, ref Brilato.Core.ImageProcessing.WpfImage buffer)
        {
            if (buffer == null || buffer.Width != s.Width || buffer.Height != s.Height)
            {
                buffer = new Brilato.Core.ImageProcessing.WpfImage((int)s.Width, (int)s.Height);
            }

            imageCtl.Source = buffer.Writeable;
        }

        public void Initialize()
        {
            DataContext = this;
            Width = m_initialPosition.Width;
            SetControlDimensions(m_initialPosition.Size);
        }

        public void UpdateImage(WpfImage source, int globalStripeOffset, int stripeHeight, bool isAlternating, int[] stripeOffsets = null)
        {
            if (isAlternating != m_isAlternating)
            {
                // Switching alternating mode grows or shrinks the window by one row and restarts
                // on the first row.
                Height = isAlternating ? Height + imageFirstRow.ActualHeight : Height - imageFirstRow.ActualHeight;
                isSecondRow = false;
            }

            m_isAlternating = isAlternating;

            imageGrid.RowDefinitions[1].Height = m_isAlternating
                ? (GridLength)new GridLengthConverter().ConvertFrom("*")
                : (GridLength)new GridLengthConverter().ConvertFrom("0");

            var cameraPartsCount = m_numCameras * 2;

            // Example: a stripe 100 high with an aspect ratio of 3.1 and 2 cameras gives 310,
            // which is rounded up to 312 so it divides evenly into 4 parts.
            var targetImageWidth = (int)(stripeHeight * m_aspectRatio);

            ///Make sure the image width is divisble by <b>cameraPartsCount</b> (2 * <b>num cameras</b>).
            ///This is to ensure drawing of images one after another without crossing muliple stripes for a single row.
            ///i.e. each image is from the same stripe, right or left depening on the row arrangement.
            for (; targetImageWidth % cameraPartsCount != 0; targetImageWidth++) ;


            Size bufferSize = new Size(targetImageWidth, stripeHeight);

            if (stripeOffsets != null)
            {
                for (int i = 0; i < stripeOffsets.Length; i++)
                {
                    // The offsets are changed in place, so the caller's array gains
                    // globalStripeOffset on every call.
                    stripeOffsets[i] += globalStripeOffset;
                }
            }

            ///Make sure the actual image width is assigned
            ///before the actual splitting algorithm runs (<see cref="DrawToBuffer(WpfImage, WpfImage, int, Size, int[])"/>).
            UpdateBuffers(bufferSize);

            ///Split image
            DrawToBuffer(source, isSecondRow ? m_bufferSecond : m_bufferFirst, cameraPartsCount, bufferSize, stripeOffsets);

            // In alternating mode the frames fill the first and second rows in turn.
            if (m_isAlternating) { isSecondRow = !isSecondRow; }
        }

        private void DrawToBuffer(WpfImage source, WpfImage buffer, int numParts, Size bufferSize, int[] stripeOffsets)
        {
            // Each camera gives two parts: the even part is the left end of its stripe, and the
            // odd part is the right end, copied mirrored starting from the stripe's last column.
            int targetImagePartWidth = (int)bufferSize.Width / numParts;
            int targetStripeWidth = source.Width / m_numCameras;

            for (int part = 0; part < numParts; part++)
            {
                bool reverseRow = (part % 2 != 0);
                var cameraIndex = part / 2;

                int cameraPartStartX = cameraIndex * targetStripeWidth;

                source.CopyPartScaledFixedX(
                    //destination image (already allocated and set)
                    buffer,
                    //source offset in x direction
                    reverseRow ? cameraPartStartX + targetStripeWidth - 1 : cameraPartStartX,
                    //start in stripe height due of stripe offset
                    (int)((source.Height / 2) - (bufferSize.Height / 2)) + (stripeOffsets == null ? 0 : stripeOffsets[cameraIndex]),
                    //start in image width direction for the current part in the resultant image
                    reverseRow ? part * targetImagePartWidth + targetImagePartWidth - 1 : part * targetImagePartWidth,
                    //destination y direction start, always zero
                    0,
                    //target image width
                    targetImagePartWidth,
                    //target image height
                    (int)bufferSize.Height,
                    //scaling
                    m_zoomScaling,
                    //reverse part or not
                    reverseRow,
                    //source x offset after reversing
                    m_sourceXOffsets[part],
                    //source stripe width
                    targetStripeWidth);
            }
        }

        public void ChangeScaling(double value)
        {
            // The stored scaling is the reciprocal of the value given, so a value of 2 stores 0.5;
            // a value of zero gives infinity.
            m_zoomScaling = 1 / value;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Closing only hides the window, so the same instance can be shown again later.
            e.Cancel = true;
            Hide();
        }

        public void ChangePartXOffset(int partID, int xOffset)
        {
            m_sourceXOffsets[partID] = xOffset;
        }
    }
}
