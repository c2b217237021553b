namespace TubeCalibration
{
    using System.Drawing;
    using System.Windows;

    /// <summary>
    /// Container class to store all common image settings that brilato cameras support.
    /// </summary>
    internal class ImageBufferInfo
    {
        /// <summary>
        /// The rectangle denoting the size and offset in the sensor.
        /// </summary>
        private Int32Rect m_aoi;

        public ImageBufferInfo(int x, int y, int width, int height)
        {
            this.m_aoi = new Int32Rect(x, y, width, height);
        }

        public ImageBufferInfo(Rectangle r)
        {
            this.m_aoi = new Int32Rect(r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Gets the region of interest, e.g. size in sensor and offset from left-top of sensor.
        /// </summary>
        /// <value>
        /// The aoi.
        /// </value>
        public Int32Rect Aoi
        {
            get
            {
                return this.m_aoi;
            }
        }

        /// <summary>
        /// Gets the stride -> How many bytes one line needs in the buffer. Will be at least m_aoi.Width
        /// </summary>
        /// <value>
        /// The stride.
        /// </value>
        public int Stride
        {
            get
            {
                // 4 -> all rgb formats are alike in bytes per pixel.
                // https://msdn.microsoft.com/en-us/library/windows/desktop/dd183381%28v=vs.85%29.aspx
                return this.m_aoi.Width * 4;
            }
        }

        public int TotalBytes
        {
            get
            {
                // With a height of 50 and a stride of 400, the total is 20000 bytes.
                return this.m_aoi.Height * this.Stride;
            }
        }

        public int Width
        {
            get { return this.m_aoi.Width; }
        }

        public int Height
        {
            get { return this.m_aoi.Height; }
        }

        public int CenterX
        {
            get
            {
                // Integer division rounds toward zero: X 10 and width 5 give 12.
                return this.m_aoi.X + (this.m_aoi.Width / 2);
            }
        }

        public int CenterY
        {
            get
            {
                return this.m_aoi.Y + (this.m_aoi.Height / 2);
            }
        }
    }
}
