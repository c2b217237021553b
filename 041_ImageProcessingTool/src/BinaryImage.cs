namespace ImageProcessingTool
{
    #region uses

    using System.Drawing;
    using System.Drawing.Imaging;

    #endregion

    /// <summary>The binary image.</summary>
    public class BinaryImage
    {
        /// <summary>Initializes a new instance of the <see cref="BinaryImage"/> class.</summary>
        /// <param name="region">The region.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public BinaryImage(Region region, int width, int height)
        {
            // The bitmap starts fully transparent, so every pixel outside the region keeps alpha
            // and color zero and only the region becomes opaque white.
            this.Image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(this.Image))
            {
                // Region coordinates are taken in pixels of this bitmap; parts outside the width
                // and height are clipped.
                graphics.FillRegion(Brushes.White, region);
            }
        }

        /// <summary>Gets the image.</summary>
        public Bitmap Image { get; private set; }
    }
}
