/*
 * Base bookmark: it stores its type, repeat index, creation time and format version, and reads and
 * writes them as a size-prefixed binary block. Subclasses call the base read or write first and
 * then handle their own data, using Version to decide whether their extra block exists.
 */
using System;
using System.IO;
using System.Windows.Media;
using TubeContracts.Enums.Extensions;

namespace TubeSystem.Objects.Bookmarks
{
    public class BookmarkCustom : ICustomizableBookmark
    {
        /// <summary>
        /// Bytes written by BinaryWrite: size, version and repeat as ints plus the date as a long,
        /// 4+4+4+8 = 20.
        /// </summary>
        private const int Version0_1Size = 4*5;
        protected static Pen s_DefaultPen;

        public BookmarkCustom(CustomizableBookmarkType type, int repeatIndex)
        {
            Type = type;
            RepeatIndex = repeatIndex;
            CreationDate = DateTime.Now;
            // New bookmarks are version 1, so subclasses always write their extra block.
            Version = 1;
        }

        public int RepeatIndex { get; private set; }
        public CustomizableBookmarkType Type { get; private set; }
        public DateTime CreationDate { get; protected set; }
        protected int Version { get; set; }

        public virtual Pen Pen
        {
            get { return s_DefaultPen; }
        }

        public void Invert(double maximum)
        {
            // Mirrors the index within a range; for example, maximum 99.7 is truncated to 99, so
            // index 10 becomes 89.
            RepeatIndex = (int)maximum - RepeatIndex;
        }

        public override string ToString()
        {
            return Type.GetDescription() +
                   string.Format(" at repeat {0} at {1} ({2})", RepeatIndex + 1, CreationDate.ToShortTimeString(),
                                 CreationDate.ToShortDateString());
        }

        public virtual void BinaryRead(System.IO.BinaryReader reader)
        {
            var start = reader.BaseStream.Position;
            var size = reader.ReadInt32();
            Version = reader.ReadInt32();
            RepeatIndex = reader.ReadInt32();
            CreationDate = DateTime.FromBinary(reader.ReadInt64());

            // Skips any bytes beyond the four fields when the stored size is larger, so records
            // with extra base fields can still be read.
            var bytesRead = (int)(reader.BaseStream.Position - start);
            if (bytesRead < size)
            {
                reader.BaseStream.Seek(size - bytesRead, SeekOrigin.Current);
            }
        }

        public virtual void BinaryWrite(System.IO.BinaryWriter writer)
        {
            writer.Write(Version0_1Size);
            writer.Write(Version);
            writer.Write(RepeatIndex);
            writer.Write(CreationDate.ToBinary());
        }

        static BookmarkCustom()
        {
            s_DefaultPen = new Pen(Brushes.Black, 0.5);
            s_DefaultPen.Freeze();
        }
    }
}
