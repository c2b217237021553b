/*
 * A mutable width and height pair with change notification and value equality, kept separate from
 * System.Drawing.Size, into which ToGdiSize converts it. The GetSize factories write the backing
 * fields directly, so building a Size raises no PropertyChanged.
 */
using System.Drawing;
using System.Xml.Serialization;
using TubeContracts.Pattern;

namespace TubeContracts.DataClasses
{
    public class Size : NotifyPropertyChanged
    {
        /// <summary>
        /// Builds a square size: GetSize(5) gives a width of 5 and a height of 5.
        /// </summary>
        public static Size GetSize(int size)
        {
            var result = new Size();
            result.m_width = size;
            result.m_height = size;
            return result;
        }

        public static Size GetSize(int width, int height)
        {
            var result = new Size();
            result.m_width = width;
            result.m_height = height;
            return result;
        }

        int m_width;

        public int Width
        {
            get { return m_width; }
            set
            {
                if (m_width != value)
                {
                    m_width = value;
                    NotifyPropertyChange(nameof(Width));
                }
            }
        }

        int m_height;

        public int Height
        {
            get { return m_height; }
            set
            {
                if (m_height != value)
                {
                    m_height = value;
                    NotifyPropertyChange(nameof(Height));
                }
            }
        }

        /// <summary>
        /// Copies through the setters, so only the dimensions that change raise notifications; a
        /// null src throws NullReferenceException.
        /// </summary>
        public void Assign(Size src)
        {
            Width = src.Width;
            Height = src.Height;
        }

        /// <summary>
        /// ReferenceEquals is used for the null checks so that this operator does not call itself.
        /// </summary>
        public static bool operator == (Size a, Size b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public System.Drawing.Size ToGdiSize()
        {
            return new System.Drawing.Size(m_width, m_height);
        }

        public override bool Equals(object obj)
        {
            // Inside this class, Size names the class itself rather than System.Drawing.Size, so a
            // GDI size is never equal to an instance of it.
            return obj is Size && this == (Size)obj;
        }

        public override int GetHashCode()
        {
            // With the XOR, GetSize(3, 5) and GetSize(5, 3) both hash to 6; that is allowed
            // because Equals still tells them apart, but changing a size that serves as a key
            // breaks lookups.
            return Width.GetHashCode() ^ Height.GetHashCode();
        }
    }
}
