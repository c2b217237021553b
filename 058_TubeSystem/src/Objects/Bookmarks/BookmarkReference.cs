/*
 * Reference-image bookmark; each constructor call sets the shared LastReferenceRepeat, so reading
 * one through CustomizableBookmarkList also sets it to 0.
 */
using TubeContracts.Hardware;

namespace TubeSystem.Objects.Bookmarks
{
    public class BookmarkReference : BookmarkCustom
    {
        public BookmarkReference(int repeatNumber)
            : base (CustomizableBookmarkType.ReferenceImage, repeatNumber)
        {
            LastReferenceRepeat = repeatNumber;
        }

        /// <summary>
        /// Static and shared by all instances; -1 until the first reference bookmark is created.
        /// </summary>
        public static int LastReferenceRepeat { get; private set; } = -1;
    }
}
