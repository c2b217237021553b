/*
 * Round-trip tests for the custom XML serializer and deserializer, using files in a temporary
 * folder that each test class instance creates and deletes. The small types at the top cover
 * enums, interfaces, nested objects, lists with nulls, dictionaries, public fields, non-public
 * setters, and the store-as-user, ignore and update-mode attributes. Tests write with
 * CustomXmlSerializer and sometimes edit the file text to look like an older or broken file. They
 * read back with CustomXmlDeserializer or the wrapper class. Further tests cover the version
 * stored in a file, the split between user and system members, and the unbuffered file stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using Xunit;

namespace JalbeNix.Serialization.Tests
{
    public enum Shade { Light, Dark }

    public interface IShape { double Size { get; set; } }

    public class Circle : IShape { public double Size { get; set; } }

    public class Layer
    {
        public string Name { get; set; }
        public List<int> Values { get; set; } = new List<int>();
    }

    public class TestSettings : ICustomDeserializable
    {
        int m_Count;
        /// <summary>
        /// The setter copies IsDeserializing at the moment of the set, so after a read the test can
        /// tell whether that flag was raised while members were assigned.
        /// </summary>
        public int Count { get { return m_Count; } set { m_Count = value; SetWhileDeserializing = IsDeserializing; } }
        public string Title { get; set; }
        public Shade Shade { get; set; }
        public DateTime Stamp { get; set; }
        public Layer Main { get; set; }
        public List<Layer> Layers { get; set; } = new List<Layer>();
        public Dictionary<Shade, string> Names { get; set; } = new Dictionary<Shade, string>();
        public IShape Shape { get; set; }
        /// <summary>
        /// A public field rather than a property, to check that fields are written too.
        /// </summary>
        public double[] Offsets;
        /// <summary>
        /// Private setter with no attribute: not written, so it reads back as 0.
        /// </summary>
        public int NotStored { get; private set; }
        /// <summary>
        /// The attribute brings the private setter in, so this member reads back as 11.
        /// </summary>
        [XmlSerializeNonPublic] public int Stored { get; private set; }
        [StoreAsUser] public string UserName { get; set; }
        [XmlIgnore] public bool IsDeserializing { get; set; }
        [XmlIgnore] public bool SetWhileDeserializing { get; set; }

        public void SetPrivate(int value) { NotStored = value; Stored = value; }
    }

    public class Holder
    {
        /// <summary>
        /// An object-typed member and an interface-typed member, so the file has to carry a type
        /// name for each of them to be read back.
        /// </summary>
        public object Content { get; set; }
        public IShape Shape { get; set; }
    }

    public class UpdateSettings
    {
        /// <summary>
        /// Skip keeps the code default of 5 over the stored value.
        /// </summary>
        [nqUpdateMode(nqUpdateMethod.Skip)] public int Calibration { get; set; } = 5;
        /// <summary>
        /// Preserve keeps the code default entries and adds the stored ones after them.
        /// </summary>
        [nqUpdateMode(nqUpdateMethod.Preserve)] public List<string> Names { get; set; } = new List<string> { "code" };
        /// <summary>
        /// Without an update mode, the stored list replaces the default.
        /// </summary>
        public List<string> Replaced { get; set; } = new List<string> { "code" };
    }

    public class SerializationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "SerializationTests_" + Guid.NewGuid().ToString("N"));

        public SerializationTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        string PathOf(string name) { return Path.Combine(m_Dir, name); }

        static TestSettings CreateSettings()
        {
            // Title has outer spaces and XML special characters that must survive escaping. Layers
            // has a null in the middle and Names has a null value. 0.1 + 0.2 is not exactly 0.3,
            // so Size checks that doubles keep their full precision.
            var s = new TestSettings
            {
                Count = 42, Title = "  spaced <&> ", Shade = Shade.Dark, Stamp = new DateTime(2023, 4, 5, 13, 57, 32, DateTimeKind.Utc),
                Main = new Layer { Name = "main", Values = { 1, 2, 3 } },
                Layers = { new Layer { Name = "a" }, null, new Layer { Name = "b", Values = { 7 } } },
                Names = { { Shade.Light, "hell" }, { Shade.Dark, null } },
                Shape = new Circle { Size = 0.1 + 0.2 },
                Offsets = new[] { 1.5, -2.25 },
                UserName = "user",
            };
            // Sets both non-public members to 11; only Stored is expected back.
            s.SetPrivate(11);
            return s;
        }

        [Fact]
        public void SettingsObject_WrittenToFile_ReadsBackEqual()
        {
            CustomXmlSerializer.SerializeToFile(CreateSettings(), PathOf("s.xml"), 1, "TestSettings", FileOptions.WriteThrough);

            var r = CustomXmlDeserializer.DeserializeTypeFile<TestSettings>(PathOf("s.xml"));

            Assert.Equal(42, r.Count);
            // The flag was raised while Count was set and lowered again once the read ended.
            Assert.True(r.SetWhileDeserializing);
            Assert.False(r.IsDeserializing);
            Assert.Equal("  spaced <&> ", r.Title);
            Assert.Equal(Shade.Dark, r.Shade);
            Assert.Equal(new DateTime(2023, 4, 5, 13, 57, 32, DateTimeKind.Utc), r.Stamp);
            // Kind is checked on its own because DateTime equality ignores it.
            Assert.Equal(DateTimeKind.Utc, r.Stamp.Kind);
            Assert.Equal("main", r.Main.Name);
            Assert.Equal(new[] { 1, 2, 3 }, r.Main.Values);
            Assert.Equal(3, r.Layers.Count);
            Assert.Null(r.Layers[1]);
            Assert.Equal("b", r.Layers[2].Name);
            Assert.Equal(new[] { 7 }, r.Layers[2].Values);
            Assert.Equal("hell", r.Names[Shade.Light]);
            // The key whose value is null must still exist.
            Assert.True(r.Names.ContainsKey(Shade.Dark) && r.Names[Shade.Dark] == null);
            Assert.IsType<Circle>(r.Shape);
            Assert.Equal(0.1 + 0.2, r.Shape.Size);
            Assert.Equal(new[] { 1.5, -2.25 }, r.Offsets);
            Assert.Equal("user", r.UserName);
            Assert.Equal(11, r.Stored);
            Assert.Equal(0, r.NotStored);
        }

        [Fact]
        public void RenamedAndInterfaceTypes_ReadThroughAddTypeMapping()
        {
            var holder = new Holder { Content = new Layer { Name = "old" }, Shape = new Circle { Size = 3 } };
            CustomXmlSerializer.SerializeToFile(holder, PathOf("h.xml"), 1, "Holder", FileOptions.None);
            // an older file: Content stored under a retired type name, Shape without any type
            string xml = File.ReadAllText(PathOf("h.xml"))
                .Replace("type=\"" + typeof(Layer).FullName + "\"", "type=\"TubeBase.nqLayer\"")
                .Replace("<Shape type=\"" + typeof(Circle).FullName + "\">", "<Shape>");
            // The first Replace swaps Layer's type attribute for a retired name and the second
            // strips the type from Shape, so neither member can be resolved without a mapping.
            File.WriteAllText(PathOf("h.xml"), xml);

            Assert.Throws<CustomXmlException>(() => CustomXmlDeserializer.DeserializeTypeFile<Holder>(PathOf("h.xml")));

            // The retired name maps to Layer, and an IShape member without a type maps to Circle.
            CustomXmlDeserializer.AddTypeMapping<Layer>("TubeBase.nqLayer");
            CustomXmlDeserializer.AddTypeMapping<Circle>(typeof(IShape));
            var r = CustomXmlDeserializer.DeserializeTypeFile<Holder>(PathOf("h.xml"));

            Assert.Equal("old", Assert.IsType<Layer>(r.Content).Name);
            Assert.Equal(3, Assert.IsType<Circle>(r.Shape).Size);
        }

        [Fact]
        public void Version_ReadBackFromFile()
        {
            // Document version 3 is written into the file.
            CustomXmlSerializer.SerializeToFile(new Layer(), PathOf("v.xml"), 3, "Layer", FileOptions.None);
            // A hand-written file with a type attribute but no version information.
            File.WriteAllText(PathOf("old.xml"), "<Layer type=\"" + typeof(Layer).FullName + "\" />");

            ObjectVersion version = CustomXmlDeserializer.GetObjectVersion(m_Dir, "v.xml");

            Assert.Equal(3, version.DocumentVersion);
            Assert.Equal(typeof(Layer).Assembly.GetName().Version, version.TypeAssemblyVersion);
            // Such a file yields the shared ObjectVersion.Zero instance.
            Assert.Same(ObjectVersion.Zero, CustomXmlDeserializer.GetObjectVersion(m_Dir, "old.xml"));
        }

        [Fact]
        public void NewerDocumentVersion_IsRejected()
        {
            CustomXmlSerializer.SerializeToFile(new Layer(), PathOf("v.xml"), 3, "Layer", FileOptions.None);

            // The argument order here is file name, version, then folder; a version-3 file reads
            // with 3.
            Assert.NotNull(CustomXmlDeserializer.DeserializeTypeFile<Layer>("v.xml", 3, m_Dir));
            // With 2 the same file counts as newer and the read throws.
            Assert.Throws<CustomXmlException>(() => CustomXmlDeserializer.DeserializeTypeFile<Layer>("v.xml", 2, m_Dir));
        }

        [Fact]
        public void UpdateModeMembers_KeptOrMergedOnUpdate()
        {
            var stored = new UpdateSettings { Calibration = 9, Names = { "file" }, Replaced = { "file" } };
            // The initializer adds to a list that already holds code, so code is removed to leave
            // only file in what gets stored.
            stored.Names.Remove("code");
            stored.Replaced.Remove("code");
            CustomXmlSerializer.SerializeToFile(stored, PathOf("u.xml"), 1, "UpdateSettings", FileOptions.None);

            var r = CustomXmlDeserializer.DeserializeTypeFile<UpdateSettings>(PathOf("u.xml"));

            // Worked example: the stored 9 is skipped and the default 5 stays; Names is code from
            // the constructor followed by file from disk; Replaced holds only file.
            Assert.Equal(5, r.Calibration);
            Assert.Equal(new[] { "code", "file" }, r.Names);
            Assert.Equal(new[] { "file" }, r.Replaced);
        }

        [Fact]
        public void MemberOptions_SplitUserAndSystemMembers()
        {
            // Serialize returns an XmlDocument without writing a file; the option picks which
            // members are written.
            var user = CustomXmlSerializer.Serialize(CreateSettings(), 1, "S", MemberSerializationOptions.MemberStoreAsUser);
            var system = CustomXmlSerializer.Serialize(CreateSettings(), 1, "S", MemberSerializationOptions.MemberStoreAsSystem);

            // With the user option, UserName is the only child element.
            Assert.Equal(new[] { "UserName" }, user.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().Select(n => n.Name));
            Assert.Null(system.DocumentElement["UserName"]);
            Assert.NotNull(system.DocumentElement["Main"]);
        }

        [Fact]
        public void SafeWrapper_ReadsBackupWhenFileIsBroken()
        {
            // A good copy sits in the backup subfolder under the same file name.
            Directory.CreateDirectory(PathOf("backup"));
            CustomXmlSerializer.SerializeToFile(new Layer { Name = "backup" }, Path.Combine(m_Dir, "backup", "l.xml"), 1, "Layer", FileOptions.None);
            // The main file is cut off so that it cannot be parsed.
            File.WriteAllText(PathOf("l.xml"), "<Layer");

            Assert.Equal("backup", nqSafeSerializationWrapper.DeserializeFromFile<Layer>(m_Dir, "l.xml", 1).Name);
        }

        [Fact]
        public void UnbufferedSequentialWriter_WritesExactBytes()
        {
            // 10001 bytes are written in pieces of 3000, 3000, 3000 and 1001, none of them a power
            // of two; seed 7 makes the data repeatable.
            var bytes = new byte[10001];
            new Random(7).NextBytes(bytes);
            // An existing, longer file of zeros, so the check also shows that the file ends at the
            // written length.
            File.WriteAllBytes(PathOf("u.bin"), new byte[20000]);

            using (Stream s = CustomXmlFile.CreatePlainUnbufferedFile(PathOf("u.bin"), 2))
            {
                for (int offset = 0; offset < bytes.Length; offset += 3000)
                    s.Write(bytes, offset, Math.Min(3000, bytes.Length - offset));
            }

            // The stream was disposed above. The file must equal the data byte for byte, with no
            // padding and no leftover zeros.
            Assert.Equal(bytes, File.ReadAllBytes(PathOf("u.bin")));
        }
    }
}
