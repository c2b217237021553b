/*
 * Exercises the settings service together with a fake storage service. Start registers the storage
 * fake, the settings objects and the settings service, then initializes the registry, and during
 * that initialization the settings take their values from the stored objects. Tests then raise the
 * fake's load and save events with in-memory storages. They check which objects each store saves,
 * which values each load changes, and the job and system modified flags. Further tests cover
 * AssignOrdered, AssignAs, FillClone and the CSV overview that the WriteSettingsCSV switch turns
 * on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.Serialization.Xml;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.ServiceRegistry.Tests
{
    public class SettingsServiceTests
    {
        /// <summary>
        /// Registers a storage service whose current job and system storages hold the given
        /// objects, the settings and the settings service, and initializes the registry.
        /// </summary>
        private static Fake Start(object storedJob, object storedSystem, params ISettings[] settings)
        {
            // As in the program: the settings service waits for the storage service (under tests
            // it would count as initialized without one).
            ServiceExtensions.NoStorageSystem = false;
            // The fake answers its JobStorage and SystemStorage getters with in-memory storages
            // that hold the given objects; the settings read their initial values from these. A
            // null object means nothing is stored.
            var storage = Fake.Service(ServiceType.Storage, typeof(IStorageService))
                .Answer("JobStorage", new MemoryStorage(StoreIn.Job, storedJob))
                .Answer("SystemStorage", new MemoryStorage(StoreIn.System, storedSystem));
            // The settings must be registered before Initialize so that the settings service finds
            // them.
            foreach (var s in settings) s.Register();
            SettingsService.Register();
            // Initialize succeeds only when the fake storage service is in the registry, because
            // NoStorageSystem is false.
            Assert.True(ServiceExtensions.Services.Initialize());
            return storage;
        }

        [Fact]
        public void Settings_AreLoadedAndSavedThroughTheStorageEvents_AndChangesMarkJobOrSystemModified()
        {
            Isolated.Run(_ =>
            {
                var job = new JobSettings();
                var system = new SystemSettings();
                var roll = new RollSettings();
                var order = new OrderSettings();
                // The stored values are Speed 7 and Path d:\, which replace the defaults 1 and c:\
                // without marking anything modified.
                var storage = Start(new JobSettings { Speed = 7 }, new SystemSettings { Path = "d:\\" }, job, system, roll, order);
                var settings = ServiceExtensions.Settings;

                Assert.Equal((7, "d:\\"), (job.Speed, system.Path));
                Assert.Same(job, settings[SettingsType.Barcode]);
                Assert.False(settings.IsModified);

                var changed = new List<string>();
                settings.PersistentSettingChanged += (s, e) => changed.Add(e.PropertyName);
                job.Speed = 9;
                Assert.Equal((true, false), (settings.IsModifiedJob, settings.IsModifiedSystem));
                var jobFile = new MemoryStorage(StoreIn.Job);
                // Raise calls the handlers the settings service added to the fake's JobSave event.
                storage.Raise("JobSave", jobFile);
                // The system setting's StoreAsUser part is saved with the job.
                Assert.Equal(new object[] { system, job }, jobFile.Saved);
                Assert.False(settings.IsModified);

                system.Path = "e:\\";
                Assert.Equal((false, true), (settings.IsModifiedJob, settings.IsModifiedSystem));
                var systemFile = new MemoryStorage(StoreIn.System);
                storage.Raise("SystemSave", systemFile);
                Assert.Equal(new object[] { system }, systemFile.Saved);
                Assert.False(settings.IsModified);
                Assert.Equal(new[] { "Speed", "Path" }, changed);

                // Loading changes values without marking anything modified.
                storage.Raise("JobLoad", new MemoryStorage(StoreIn.Job, new JobSettings { Speed = 3 }));
                storage.Raise("SystemLoad", new MemoryStorage(StoreIn.System, new SystemSettings { Path = "f:\\" }));
                storage.Raise("RollLoad", new MemoryStorage(StoreIn.Roll, new RollSettings { Length = 5 }));
                Assert.Equal((3, "f:\\", 5), (job.Speed, system.Path, roll.Length));
                Assert.False(settings.IsModified);

                var rollFile = new MemoryStorage(StoreIn.Roll);
                var orderFile = new MemoryStorage(StoreIn.Order);
                storage.Raise("RollSave", rollFile);
                storage.Raise("OrderSave", orderFile);
                // Roll and order saves each contain only the object of their own store.
                Assert.Equal(new object[] { roll }, rollFile.Saved);
                Assert.Equal(new object[] { order }, orderFile.Saved);
            });
        }

        [Fact]
        public void SystemSettingWithStoreAsUserPart_TakesThatPartFromTheJob_AndChangingItMarksTheJobModified()
        {
            Isolated.Run(_ =>
            {
                var system = new SystemSettings();
                // The job storage holds UserColor green and the system storage holds Path d:\, so
                // each part comes from its own store; the job's Path x:\ is ignored.
                var storage = Start(new SystemSettings { Path = "x:\\", UserColor = "green" }, new SystemSettings { Path = "d:\\", UserColor = "red" }, system);
                var settings = ServiceExtensions.Settings;

                Assert.Equal(("d:\\", "green"), (system.Path, system.UserColor));
                // A job load changes only the StoreAsUser part: Path stays d:\ and UserColor
                // becomes blue.
                storage.Raise("JobLoad", new MemoryStorage(StoreIn.Job, new SystemSettings { Path = "y:\\", UserColor = "blue" }));
                Assert.Equal(("d:\\", "blue"), (system.Path, system.UserColor));

                system.UserColor = "black";
                Assert.Equal((true, false), (settings.IsModifiedJob, settings.IsModifiedSystem));

                // Validate clears a store's modified flag and Invalidate sets it, independently
                // for job and system.
                settings.Validate(StoreIn.Job);
                settings.Invalidate(StoreIn.System);
                Assert.Equal((false, true), (settings.IsModifiedJob, settings.IsModifiedSystem));
            });
        }

        [Fact]
        public void Remove_TakesOutOnlyTheRemovedSetting_NotAnEarlierOneSharingItsType()
        {
            Isolated.Run(_ =>
            {
                var job = new JobSettings();
                var shared = new SharedSettings();
                // Null stored objects: both settings keep their defaults.
                Start(null, null, job, shared);
                var settings = ServiceExtensions.Settings;

                shared.UnRegister();
                Assert.Null(settings[SettingsType.Zone]);
                Assert.Same(job, settings[SettingsType.Barcode]);
                // The remaining JobSettings is still watched for changes after the other Barcode
                // holder is removed.
                job.Speed = 9;
                Assert.True(settings.IsModifiedJob);
            });
        }

        [Fact]
        public void AssignOrdered_TakesAnElementThatTheSourceHoldsTwice()
        {
            var dest = new System.Collections.ObjectModel.ObservableCollection<string> { "Anna" };

            // With dest [Anna] and source [Anna, Anna], a duplicate must not be mistaken for an
            // element dest already has; AssignOrdered reports a change and dest ends as [Anna,
            // Anna].
            Assert.True(new JobSettings().AssignOrdered(dest, new System.Collections.ObjectModel.ObservableCollection<string> { "Anna", "Anna" }));
            Assert.Equal(new[] { "Anna", "Anna" }, dest);
        }

        [Fact]
        public void AssignAs_CopiesOnlyThePropertiesOfTheRequestedStore()
        {
            var job = new JobSettings();
            // For the Job store, Speed is copied, Name is left out because it is named as
            // excluded, and the XmlIgnore property Runtime stays 0.
            job.AssignAs(new JobSettings { Speed = 4, Name = "new", Runtime = 8 }, StoreIn.Job, nameof(JobSettings.Name));
            Assert.Equal((4, "default", 0), (job.Speed, job.Name, job.Runtime));

            // JobSettings belongs to the job store, so an assignment for the system store copies
            // nothing.
            job.AssignAs(new JobSettings { Speed = 5 }, StoreIn.System);
            Assert.Equal(4, job.Speed);

            var system = new SystemSettings();
            var source = new SystemSettings { Path = "d:\\", UserColor = "red" };
            // For the job store, a system setting takes only its StoreAsUser property (UserColor
            // red) and keeps Path c:\.
            system.AssignAs(source, StoreIn.Job);
            Assert.Equal(("c:\\", "red"), (system.Path, system.UserColor));
            system.UserColor = "white";
            // For the system store it is the reverse: Path becomes d:\ and UserColor stays white.
            system.AssignAs(source, StoreIn.System);
            Assert.Equal(("d:\\", "white"), (system.Path, system.UserColor));
        }

        /// <summary>
        /// Being ICloneable lets FillClone copy a Pen by cloning it instead of sharing it.
        /// </summary>
        public class Pen : ICloneable
        {
            public int Width;
            public object Clone() => new Pen { Width = Width };
        }

        public class CloneSettings : BaseSettingsClone, ICustomDeserializable
        {
            private int[] m_Offsets;
            private bool m_IsDeserializing;
            public bool FilledWhileDeserializing;

            bool ICustomDeserializable.IsDeserializing { get => m_IsDeserializing; set => m_IsDeserializing = value; }
            public string Name { get; set; }
            public Pen Pen { get; set; }
            public int[] Offsets
            {
                get => m_Offsets;
                // Records whether IsDeserializing was set at the moment the value arrived, so the
                // test can see that FillClone sets the flag during filling.
                set { m_Offsets = value; FilledWhileDeserializing = m_IsDeserializing; }
            }
            public object Tag { get; set; }
        }

        [Fact]
        public void FillClone_CopiesValuesAndClonesArraysAndCloneables_ButRefusesOtherReferences()
        {
            var source = new CloneSettings { Types = new[] { SettingsType.Zone }, Name = "z", Pen = new Pen { Width = 3 }, Offsets = new[] { 1, 2 } };
            var clone = new CloneSettings();

            // Expected: the value properties are copied, Pen and the Offsets array are new
            // instances with equal contents, and IsDeserializing is true while filling and false
            // afterwards.
            ISettingsExtensions.FillClone(clone, source);

            Assert.Equal(new[] { SettingsType.Zone }, clone.Types);
            Assert.Equal("z", clone.Name);
            Assert.NotSame(source.Pen, clone.Pen);
            Assert.Equal(3, clone.Pen.Width);
            Assert.NotSame(source.Offsets, clone.Offsets);
            Assert.Equal(new[] { 1, 2 }, clone.Offsets);
            Assert.True(clone.FilledWhileDeserializing);
            Assert.False(((ICustomDeserializable)clone).IsDeserializing);

            source.Tag = new List<int>();
            // A List is neither an array nor ICloneable, so FillClone throws, and the message
            // names the settings type Zone.
            var ex = Assert.Throws<ArgumentException>(() => ISettingsExtensions.FillClone(new CloneSettings(), source));
            Assert.Contains("Zone", ex.Message);
        }

        [Fact]
        public void WriteSettingsCSV_WritesTheOverviewWithDefaultAndLoadedValues()
        {
            // The switch is evaluated before Start, so initializing the settings service writes
            // SettingsOverview.csv into the directory passed to the body.
            Arguments.Instance.AddArgument(TubeScanArguments.WriteSettingsCSV);
            Arguments.Instance.EvaluateArguments(new[] { "/WriteSettingsCSV" });
            Isolated.Run(dir =>
            {
                Start(new JobSettings { Speed = 7 }, null, new JobSettings());

                string text;
                // FileShare.ReadWrite lets the file open even while another handle still has it
                // open for writing.
                using (var stream = new FileStream(Path.Combine(dir, "SettingsOverview.csv"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    text = reader.ReadToEnd();
                // Splits on both line-ending styles and drops empty lines, so lines[0] is the
                // header and lines[1] the timestamp comment.
                var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                Assert.StartsWith("\"FileName\";\"FileType\";\"PropertyName\";\"LoadedValue\";\"Description\";\"PropertyType\";\"DefaultValue\"", lines[0]);
                Assert.StartsWith("#Settings written at", lines[1]);
                // The loaded 7 comes from the stored JobSettings, the default 1 comes from the
                // field initializer, and numbers are written with a leading space.
                Assert.Contains("\"JobSettings.xml\";\"Job\";\"Speed\";\" 7\";\"Machine speed\";\"Int32\";\" 1\"", lines);
                Assert.Contains("\"JobSettings.xml\";\"ReadOnly\";\"Runtime\";\" 0\";\"\";\"Int32\";\" 0\"", lines);
                // The Types key property is not listed as a setting.
                Assert.DoesNotContain(lines, l => l.Contains("\"Types\""));
            });
        }
    }
}
