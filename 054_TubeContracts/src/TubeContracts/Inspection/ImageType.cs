namespace TubeContracts.Inspection
{
    /// <summary>
    /// Image bit mask of a lane where bit n stands for image n.
    /// </summary>
    public struct ImageType
    {
        private byte m_Images;

        public bool IsSet(int image)
        {
            return (m_Images & (1 << image)) != 0;
        }

        public void Set(int image)
        {
            m_Images |= (byte)(1 << image);
        }

        public static implicit operator ImageType(byte images) => new ImageType { m_Images = images };
        public static explicit operator byte(ImageType images) => images.m_Images;

        public static ImageType operator |(ImageType l, ImageType r) => (byte)(l.m_Images | r.m_Images);
    }
}
