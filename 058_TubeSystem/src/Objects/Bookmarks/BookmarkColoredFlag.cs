/*
 * A flag bookmark that carries a colour and a fractional position, and builds a frozen pen for
 * that colour. For red it reuses one shared frozen pen; for other colours it builds a new pen with
 * the base pen's thickness. Serialisation writes the base block first and then a size-prefixed
 * block of its own, and reading skips any trailing bytes that a larger block declares.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using AuxiliaryFunctions.IO;
using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;
using TubeContracts.Hardware;
using JalbeNix.ServiceRegistry;

namespace TubeSystem.Objects.Bookmarks
{
    public class BookmarkColoredFlag : BookmarkCustom
    {
        /// <summary>
        /// Size of the block BinaryWrite emits: size int, unused int, four colour bytes and one
        /// double, 4+4+4+8 = 20 bytes.
        /// </summary>
        private const int Version0Size = 4 * 5;
        private Color m_Color = Colors.Red;
        private static readonly Pen s_DefPen;
        /// <summary>
        /// Instance initialisers run after the static constructor, so s_DefPen is already set here.
        /// </summary>
        private Pen m_Pen = s_DefPen;

        public BookmarkColoredFlag(int repeatNumber)
            : base(CustomizableBookmarkType.Flag, repeatNumber)
        {
        }

        public Color Color
        {
            get { return m_Color; }
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    if (m_Color != Colors.Red)
                    {
                        // base.Pen is the shared default pen, so custom colours get the same
                        // thickness as the base default (0.5).
                        m_Pen = new Pen(new SolidColorBrush(m_Color), base.Pen.Thickness);
                    }
                    else
                    {
                        m_Pen = s_DefPen;
                    }
                    // Frozen so the pen can be shared across threads and used for rendering
                    // without change tracking.
                    m_Pen.Freeze();
                }
            }
        }

        public override Pen Pen
        {
            get { return m_Pen; }
        }

        public double Pos { get; set; }

        public override string ToString()
        {
            // Pos is shown with two decimals, for example 12.5 prints as 12.50.
            return string.Format("{0} {1} at Repeat {2:0.00} at {3} ({4})", GetColorName(Color), Type.GetDescription(),
                              Pos, CreationDate.ToShortTimeString(), CreationDate.ToShortDateString());
        }

        private static string GetColorName(Color col)
        {
            // Searches the static properties of Colors for the first one close to col; for
            // example, Colors.Red yields "Red", and a colour with no match falls back to its
            // ToString text.
            var found = typeof(Colors).GetProperties().FirstOrDefault(p => Color.AreClose((Color)p.GetValue(null), col));
            return found != null ? found.Name : col.ToString();
        }

        public override void BinaryRead(System.IO.BinaryReader reader)
        {
            base.BinaryRead(reader);
            // Version was set by base.BinaryRead; version 0 records have no flag block, so the
            // colour stays red and Pos stays 0.
            if (Version > 0)
            {
                var start = reader.BaseStream.Position;
                var size = reader.ReadInt32();
                var unused = reader.ReadInt32();
                var R = reader.ReadByte();
                var G = reader.ReadByte();
                var B = reader.ReadByte();
                // Bytes are read in the order they were written: R, G, B, then A.
                var A = reader.ReadByte();
                Pos = reader.ReadDouble();

                // Goes through the property so the pen is rebuilt for the loaded colour.
                Color = Color.FromArgb(A,R,G,B);
                var bytesRead = (int)(reader.BaseStream.Position - start);
                // A block whose declared size is larger than this reader consumes has its extra
                // bytes skipped, so the next record starts in the right place.
                if (bytesRead < size)
                {
                    reader.BaseStream.Seek(size - bytesRead, System.IO.SeekOrigin.Current);
                }
            }
        }

        public override void BinaryWrite(System.IO.BinaryWriter writer)
        {
            base.BinaryWrite(writer);
            const int unused = 0;
            if (Version > 0)
            {
                // Writes the fixed size 20, which equals the bytes written below, so readers of
                // this layout skip nothing.
                writer.Write(Version0Size);
                writer.Write(unused);
                writer.Write(Color.R);
                writer.Write(Color.G);
                writer.Write(Color.B);
                writer.Write(Color.A);
                writer.Write(Pos);
            }
        }
 
        static BookmarkColoredFlag()
        {
            // Reading s_DefaultPen here makes BookmarkCustom's static constructor run first, so
            // its thickness is available.
            s_DefPen = new Pen(new SolidColorBrush(Colors.Red), s_DefaultPen.Thickness);
            s_DefPen.Freeze();
        }
    }
}
