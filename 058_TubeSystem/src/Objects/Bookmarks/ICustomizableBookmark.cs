/*
 * Contract that every bookmark class meets; BinaryRead must consume exactly what BinaryWrite
 * produced, and Invert is used when the list is mirrored.
 */
using System;
using System.IO;
using System.Windows.Media;

namespace TubeSystem.Objects.Bookmarks
{
    public interface ICustomizableBookmark
    {
        int RepeatIndex { get; }
        CustomizableBookmarkType Type { get; }
        DateTime CreationDate { get; }
        Pen Pen { get; }
        void Invert(double maximum);
        void BinaryRead(BinaryReader reader);
        void BinaryWrite(BinaryWriter writer);
    }
}
