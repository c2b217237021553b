/*
 * Round-trips test types through BinaryTypeIO, with the types registered in the shared
 * BinaryTypeDef under ids 200 to 204. Item writes its own fields, ItemList and ItemDictionary hand
 * their content to the io, and Graph writes its members through the io, including a null one. The
 * graph test pairs WriteStart on the writer with ReadStart on a second io instance. Further tests
 * cover a two-dimensional array, the rejection of a wrong start marker, a list part stream that
 * skips leading entries, and the remote mask's update bit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TubeStorage.Binary.BaseGenericClasses;
using Xunit;

namespace TubeStorage.Binary.Tests
{
    /// <summary>
    /// Leaf type: the read order must match the write order (Int32 Id, then the length-prefixed
    /// Name), or Name would be read from the wrong bytes.
    /// </summary>
    public class Item : IBinaryAccess
    {
        public int Id;
        public string Name;

        public short Version { get; set; }
        public bool IsFixedSize => false;
        public int StorageSize => 0;

        public int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            Id = reader.ReadInt32();
            Name = reader.ReadString();
            return 0;
        }

        public int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(Name);
            return 0;
        }
    }

    public class ItemList : BinaryList<Item>
    {
        public override System.Type FullType => typeof(ItemList);
    }

    /// <summary>
    /// Both directions go through the io's typed dictionary helpers; on read, the io supplies the
    /// collection version, the key version and the element count.
    /// </summary>
    public class ItemDictionary : Dictionary<int, Item>, IBinaryDictionaryAccess
    {
        public short Version { get; set; }
        public bool IsFixedSize => false;
        public int StorageSize => 0;

        public int BinaryWrite(IBinaryDictionaryTypeIO io, BinaryWriter writer)
        {
            return io.TypedBinaryWriteDictionaryContent(this, writer);
        }

        public int BinaryRead(IBinaryDictionaryTypeIO io, BinaryReader reader, short aCollectionVersion, short aKeyVersion, short aKeyTypeId, int aCount)
        {
            return io.TypedBinaryReadDictionaryElements(this, reader, aCollectionVersion, aKeyVersion, aCount);
        }
    }

    /// <summary>
    /// Each member goes through the io rather than being written directly, so the registered types
    /// drive the encoding. Missing is never set, and the round-trip must still give null for it.
    /// </summary>
    public class Graph : IBinaryAccess
    {
        public Item Single;
        public ItemList List;
        public ItemDictionary Dictionary;
        public Item Missing;

        public short Version { get; set; }
        public bool IsFixedSize => false;
        public int StorageSize => 0;

        /// <summary>
        /// Reads in exactly the order BinaryWrite writes: Single, List, Dictionary, Missing.
        /// </summary>
        public int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            Single = io.BinaryRead(reader);
            List = io.BinaryRead(reader);
            Dictionary = io.BinaryRead(reader);
            Missing = io.BinaryRead(reader);
            return 0;
        }

        public int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            io.BinaryWrite(writer, Single);
            io.BinaryWrite(writer, List);
            io.BinaryWrite(writer, Dictionary);
            io.BinaryWrite(writer, Missing);
            return 0;
        }
    }

    public class BinaryTypeIOTests
    {
        /// <summary>
        /// The static initializer registers the ids once for this class on the process-wide
        /// BinaryTypeDef.Instance, and every test here shares it.
        /// </summary>
        private static readonly BinaryTypeDef s_types = Register();

        private static BinaryTypeDef Register()
        {
            var types = BinaryTypeDef.Instance;
            types.RegisterType(typeof(Graph), 200);
            types.RegisterType(typeof(Item), 201);
            types.RegisterType(typeof(ItemList), 202);
            types.RegisterType(typeof(ItemDictionary), 203);
            // The two-dimensional array type gets its own id so the array test can write Item[,]
            // as a top-level object.
            types.RegisterType(typeof(Item[,]), 204);
            return types;
        }

        /// <summary>
        /// Joins items as Id:Name pairs with commas; items 2 "two" and 3 "three" give
        /// "2:two,3:three".
        /// </summary>
        private static string Text(IEnumerable<Item> items)
        {
            return string.Join(",", items.Select(i => i.Id + ":" + i.Name));
        }

        [Fact]
        public void ObjectGraphWrittenToStreamReadsBackEqual()
        {
            var graph = new Graph
            {
                Single = new Item { Id = 1, Name = "one" },
                List = new ItemList { new Item { Id = 2, Name = "two" }, new Item { Id = 3, Name = "three" } },
                Dictionary = new ItemDictionary { { 7, new Item { Id = 4, Name = "four" } }, { 9, new Item { Id = 5, Name = "five" } } },
            };
            var stream = new MemoryStream();
            var io = new BinaryTypeIO(s_types);
            var writer = new BinaryWriter(stream);
            // Writes the start marker that ReadStart on the read side checks before any object is
            // read.
            io.WriteStart(writer);
            io.BinaryWrite(writer, graph);

            stream.Position = 0;
            var reader = new BinaryReader(stream);
            // A fresh io reads the stream, so the result doesn't rest on state left in the writing
            // instance.
            var readIo = new BinaryTypeIO(s_types);
            readIo.ReadStart(reader);
            Graph read = readIo.BinaryRead(reader);

            Assert.Equal("1:one", Text(new[] { read.Single }));
            Assert.Equal("2:two,3:three", Text(read.List));
            Assert.Equal(new[] { 7, 9 }, read.Dictionary.Keys.ToArray());
            Assert.Equal("4:four,5:five", Text(read.Dictionary.Values));
            Assert.Null(read.Missing);
            // Position equal to Length shows that reading consumed every written byte.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void TwoDimensionalArrayReadsBackEqual()
        {
            var array = new Item[2, 3];
            for (int i = 0; i < 6; i++)
            {
                // i / 3 and i % 3 fill the array row by row; for example i = 4 lands at [1, 1].
                array[i / 3, i % 3] = new Item { Id = i, Name = "n" + i };
            }
            var stream = new MemoryStream();
            var io = new BinaryTypeIO(s_types);
            io.BinaryWrite(new BinaryWriter(stream), array);

            stream.Position = 0;
            Item[,] read = io.BinaryRead(new BinaryReader(stream));

            Assert.Equal(new[] { 2, 3 }, new[] { read.GetLength(0), read.GetLength(1) });
            // Cast<Item> walks the array in row-major order, so the ids come back 0 to 5 in
            // sequence.
            Assert.Equal("0:n0,1:n1,2:n2,3:n3,4:n4,5:n5", Text(read.Cast<Item>()));
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void StreamWithWrongStartMarkerIsRejected()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // BinaryWriter writes this ulong little-endian, which is why the expected message
            // lists its bytes from 88 down to 11.
            writer.Write(0x1122334455667788UL);
            writer.Write(0);
            stream.Position = 0;

            var e = Assert.Throws<InvalidDataException>(() => new BinaryTypeIO(s_types).ReadStart(new BinaryReader(stream)));
            Assert.Contains("88-77-66-55-44-33-22-11", e.Message);
        }

        [Fact]
        public void ListPartStreamHoldsOnlyTheEntriesAfterTheSkippedOnes()
        {
            var list = new ItemList { new Item { Id = 1, Name = "a" }, new Item { Id = 2, Name = "b" }, new Item { Id = 3, Name = "c" } };
            var io = new BinaryTypeIO(s_types);

            // With 1 as the argument, the first entry is skipped, and only "b" and "c" are read
            // back.
            var stream = list.RemoteToBinaryStreamWithLast(io, 1);
            stream.Position = 0;
            ItemList read = io.BinaryRead(new BinaryReader(stream));

            Assert.Equal("2:b,3:c", Text(read));
        }

        [Fact]
        public void RemoteMaskShowsUpdateBitOnlyWhileThereAreLocalChanges()
        {
            // With 5 as the second argument, the update bit is 1L << 5 (32). It shows only between
            // IncrementLocalChanges and ResetLocalChanges.
            var list = new BinaryList<Item>(4, 5);
            Assert.Equal(0, list.GetRemoteMask());
            list.IncrementLocalChanges();
            Assert.Equal(1L << 5, list.GetRemoteMask());
            list.ResetLocalChanges();
            Assert.Equal(0, list.GetRemoteMask());
        }
    }
}
