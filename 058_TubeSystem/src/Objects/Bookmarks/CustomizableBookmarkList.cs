/*
 * A thread-safe list of bookmarks that can be sent in parts. GetRange cuts a tail starting at an
 * index, and Add(CustomizableBookmarkList) truncates and appends such a tail.
 * m_LowestChangePosition records the lowest index removed since the last tail was taken, so the
 * next tail starts early enough to carry deletions to the receiver. BinaryWrite and BinaryRead
 * persist that marker, the count and, for each entry, its type and its own block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TubeContracts.IO;
using TubeStorage.Binary;

namespace TubeSystem.Objects.Bookmarks
{
    public class CustomizableBookmarkList : IBinaryAccess, IBinaryBase
    {
        private List<ICustomizableBookmark> m_list;
        /// <summary>
        /// int.MaxValue means nothing was removed since the last GetRange. In a list returned by
        /// GetRange, it holds the index where that tail starts.
        /// </summary>
        private int m_LowestChangePosition = int.MaxValue;
        public CustomizableBookmarkList()
        {
            m_list = new List<ICustomizableBookmark>();
        }

        private CustomizableBookmarkList(IEnumerable<ICustomizableBookmark> list)
        {
            m_list = new List<ICustomizableBookmark>(list);
        }

        public int Count => m_list.Count;

        public void Add(ICustomizableBookmark bookmark)
        {
            lock (m_list)
            {
                var last = m_list.LastOrDefault();
                // Only a repeat of the last entry is rejected; the same repeat and type earlier in
                // the list can still be added.
                if (last != null && last.RepeatIndex == bookmark.RepeatIndex && last.Type == bookmark.Type)
                {
                    Debug.WriteLine(@"Bookmark not added. Same as last");
                    return;
                }
                m_list.Add(bookmark);
            }
        }

        public void Remove(int repeatIndex, CustomizableBookmarkType type)
        {
            lock (m_list)
            {
                // Walks backward so that RemoveAt does not shift entries not yet visited; every
                // match is removed.
                for (var i = m_list.Count - 1; i >= 0; i--)
                {
                    if (m_list[i].RepeatIndex == repeatIndex && m_list[i].Type == type)
                    {
                        m_list.RemoveAt(i);
                        if (i < m_LowestChangePosition)
                        {
                            m_LowestChangePosition = i;
                        }
                    }
                }
            }
        }

        public void Add(CustomizableBookmarkList bookmarks)
        {
            lock (m_list)
            {
                // Example: with 10 local entries and a tail starting at 7 with 5 entries, indices
                // 7 to 9 are dropped and 5 are appended, giving 12. A tail whose start lies beyond
                // the local count is appended without truncation.
                if (bookmarks.m_LowestChangePosition <= m_list.Count)
                {
                    TruncateListAt(bookmarks.m_LowestChangePosition);
                }
                m_list.AddRange(bookmarks.m_list);
            }
        }

        public void Clear()
        {
            lock (m_list)
            {
                m_list.Clear();
            }
        }

        public CustomizableBookmarkList GetRange(int startIndex)
        {
            lock (m_list)
            {
                // Removals below startIndex widen the range down to them, and the marker is then
                // reset. Example: 12 entries, marker 4, GetRange(10) returns entries 4 to 11 with
                // start 4.
                if (m_LowestChangePosition <= startIndex)
                {
                    startIndex = m_LowestChangePosition;
                    m_LowestChangePosition = int.MaxValue;
                }
                if (startIndex >= m_list.Count)
                {
                    // An empty tail still carries its start, so the receiver truncates to it and
                    // removals at the end are passed on.
                    return new CustomizableBookmarkList {m_LowestChangePosition = startIndex};
                }
                var copy = new CustomizableBookmarkList(m_list.GetRange(startIndex, m_list.Count - startIndex))
                {m_LowestChangePosition = startIndex};
                return copy;
            }
        }

        public void TruncateListAtRepeat(int repeat)
        {
            lock (m_list)
            {
                // Removes by repeat value, not by position: every entry at repeat or later goes.
                m_list.RemoveAll(x => x.RepeatIndex >= repeat);
            }
        }

        private void TruncateListAt(int index)
        {
            // Monitor locks are re-entrant, so this works when called from Add while the lock is
            // already held.
            lock (m_list)
            {
                for (var i = m_list.Count - 1; i >= 0; i--)
                {
                    if (i < index)
                    {
                        break;
                    }
                    m_list.RemoveAt(i);
                }
            }
        }

        public ICustomizableBookmark[] GetRepeatRange(int startWithRepeat, int stopWithRepeat)
        {
            lock (m_list)
            {
                // Both bounds are inclusive.
                return m_list.Where(x => x.RepeatIndex >= startWithRepeat && x.RepeatIndex <= stopWithRepeat).ToArray();
            }
        }

        public void AssignFrom(CustomizableBookmarkList other)
        {
            // Clear takes the same lock again, which is allowed; the bookmark objects are shared
            // with other, not copied.
            lock (m_list)
            {
                Clear();
                foreach (var iCustomizableBookmark in other.m_list)
                {
                    m_list.Add(iCustomizableBookmark);
                }
            }
            m_LowestChangePosition = other.m_LowestChangePosition;
            Version = other.Version;
        }

        public int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            // Layout: unused int, change marker, count, then a type int and a bookmark block for
            // each entry; entries are appended to any already in the list.
            var unused = reader.ReadInt32();

            lock (m_list)
            {
                m_LowestChangePosition = reader.ReadInt32();
                var count = reader.ReadInt32();

                for (var i = 0; i < count; i++)
                {
                    m_list.Add(ReadBookmark(reader));
                }
            }

            return -1;
        }

        /// <summary>
        /// One record; in its own method because the factory's WPF statics can't load under Mono,
        /// which would otherwise break reading even an empty list.
        /// </summary>
        private static ICustomizableBookmark ReadBookmark(BinaryReader reader)
        {
            var type = (CustomizableBookmarkType) reader.ReadInt32();

            // Repeat 0 is a placeholder that BinaryRead overwrites with the stored index.
            var bookmark = CustomizableBookmarkFactory.Create(type, 0);
            bookmark.BinaryRead(reader);
            return bookmark;
        }

        internal void InvertEntries(double maximum)
        {
            foreach (var bookmark in m_list)
            {
                bookmark.Invert(maximum);
            }
            // Reversing keeps ascending repeats ascending; for example, with maximum 100, repeats
            // 2, 5, 9 become 98, 95, 91 and then 91, 95, 98.
            m_list.Reverse();
        }

        public int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            const int unused = 0;

            writer.Write(unused);

            lock (m_list)
            {
                writer.Write(m_LowestChangePosition);
                writer.Write(Count);
                for (var i = 0; i < Count; i++)
                {
                    // The type goes before each block so that ReadBookmark can choose the class
                    // before reading it.
                    writer.Write((int)m_list[i].Type);
                    m_list[i].BinaryWrite(writer);
                }
            }

            return -1;
        }

        public short Version { get; set; }
        public bool IsFixedSize => false;
        public int StorageSize => -1;
    }
}
