/*
 * Camera event bookmark that appends one unused int and the StripeInfo's own serialised data after
 * the base block, with no version check and no size prefix.
 */
using System.IO;
using TubeContracts.Hardware;

namespace TubeSystem.Objects.Bookmarks
{
    public class BookmarkStripeEvent : BookmarkCustom
    {
        public BookmarkStripeEvent(int repeatNumber) : base (CustomizableBookmarkType.StripeEvent, repeatNumber)
        {
        }

        public StripeInfo EventData { get; set; }

        public override string ToString()
        {
            // EventData must be set, or both this method and BinaryWrite throw; the repeat label
            // is one-based.
            return EventData.ToString( $"{ RepeatIndex + 1} repeat");
        }

        public override void BinaryRead(BinaryReader reader)
        {
            base.BinaryRead(reader);
            // The unused int is read only so the stream stays in step with BinaryWrite.
            var unused = reader.ReadInt32();
            EventData = new StripeInfo();
            EventData.BinaryRead(reader);
        }

        public override void BinaryWrite(BinaryWriter writer)
        {
            base.BinaryWrite(writer);
            const int unused = 0;
            writer.Write(unused);
            EventData.BinaryWrite(writer);
        }
    }
}
