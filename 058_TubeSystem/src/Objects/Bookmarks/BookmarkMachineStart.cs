/*
 * An obsolete machine-start bookmark that adds the time of the previous machine stop. It stores
 * that time in a size-prefixed block after the base block, written only when Version is above 0.
 * DateTime.MaxValue marks the time as unknown, and ToString then falls back to the base text.
 */
using System;
using System.IO;
using TubeContracts.Enums.Extensions;

namespace TubeSystem.Objects.Bookmarks
{
    [Obsolete]
    public class BookmarkMachineStart: BookmarkCustom
    {
        /// <summary>
        /// Bytes in this block: size int, unused int and a long date, 4+4+8 = 16.
        /// </summary>
        private const int Version0Size = 4 * 4;

        public DateTime PreviousStop { get; set; } = DateTime.MaxValue;

        public BookmarkMachineStart(int repeatNumber) : base(CustomizableBookmarkType.MachineStart, repeatNumber)
        {
        }

        public override string ToString()
        {
            // MaxValue is the default, so bookmarks with no known previous stop print like the
            // base class.
            if (PreviousStop == DateTime.MaxValue)
            {
                return base.ToString();
            }
            // Unlike the base text, this shows RepeatIndex as stored, without adding one.
            return Type.GetDescription() +
                  string.Format(" at Repeat {0} at {1} ({2}) (Previous machine stopp at {3})", RepeatIndex, CreationDate.ToShortTimeString(),
                                CreationDate.ToShortDateString(), PreviousStop.ToShortTimeString());
        }

        public override void BinaryRead(System.IO.BinaryReader reader)
        {
            base.BinaryRead(reader);
            if (Version > 0)
            {
                var start = reader.BaseStream.Position;
                var size = reader.ReadInt32();
                var unused = reader.ReadInt32();
                PreviousStop = DateTime.FromBinary(reader.ReadInt64());

                // Skips any declared bytes beyond the ones read, to keep the stream aligned for
                // the next record.
                var bytesRead = (int)(reader.BaseStream.Position - start);
                if (bytesRead < size)
                {
                    reader.BaseStream.Seek(size - bytesRead, SeekOrigin.Current);
                }
            }
        }

        public override void BinaryWrite(System.IO.BinaryWriter writer)
        {
            base.BinaryWrite(writer);
            const int unused = 0;
            if (Version > 0)
            {
                writer.Write(Version0Size);
                writer.Write(unused);
                writer.Write(PreviousStop.ToBinary());
            }
        }
    }
}
