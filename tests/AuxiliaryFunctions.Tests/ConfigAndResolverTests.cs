/*
 * Covers the settings file helpers and the assembly resolver, each against a throwaway TempDir.
 * They cover the backup-then-replace update of a configuration folder, reading the software
 * version from settings XML while tolerating malformed files, and loading an assembly by name from
 * a probe folder. One test moves the process's current directory and one sets the resolver's probe
 * path; both put these back in finally blocks, so a failed assertion cannot leave later tests
 * pointing at a deleted folder.
 */
using System;
using System.IO;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Configuration;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class ConfigAndResolverTests
    {
        [Fact]
        public void UpdateConfigBacksUpWipesAndCopies()
        {
            using (var root = new TempDir())
            {
                var source = root.Sub("source");
                var target = root.Sub("target");
                File.WriteAllText(Path.Combine(source, "new.xml"), "new");
                File.WriteAllText(Path.Combine(target, "old.xml"), "old");

                // The archive is the fixed C:\RENLATIXBackup\ConfigArchive; off Windows that name is relative to the current folder.
                var cwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = root.Path;
                try
                {
                    // UpdateConfig runs while the current directory is the temp root, so the
                    // relative archive path lands inside it.
                    SettingsControl.UpdateConfig(source, target);
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                }

                // The target keeps only the copied file: "old.xml" was removed from the target,
                // not merged with the new files.
                Assert.Equal(new[] { "new.xml" }, Array.ConvertAll(Directory.GetFiles(target), Path.GetFileName));
                // Path.Combine returns the archive path unchanged where it is rooted and puts it
                // under the temp root where it is not, so this one lookup works on both kinds of
                // system. Exactly one backup folder must exist, and it holds the wiped file.
                var backup = Assert.Single(Directory.GetDirectories(Path.Combine(root.Path, @"C:\RENLATIXBackup\ConfigArchive")));
                Assert.EndsWith("Backup_Before_Restore", backup);
                Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "old.xml")));
            }
        }

        [Fact]
        public void GetVersionTakesMajorityAndSkipsBrokenFiles()
        {
            using (var root = new TempDir())
            {
                File.WriteAllText(Path.Combine(root.Path, "a.xml"), "<settings SoftwareVersion=\"1.0\"/>");
                File.WriteAllText(Path.Combine(root.Path, "b.xml"), "<settings SoftwareVersion=\"2.0\"/>");
                File.WriteAllText(Path.Combine(root.Path, "c.xml"), "<settings SoftwareVersion=\"2.0\"/>");
                // Unclosed XML, which GetVersion has to skip rather than fail on.
                File.WriteAllText(Path.Combine(root.Path, "d.xml"), "<settings");

                // Of the three readable files, two say 2.0 and one says 1.0, so the most common
                // value wins over the first one found.
                Assert.Equal("2.0", SettingsControl.GetVersion(root.Path, returnFirst: false));
            }
        }

        [Fact]
        public void VersionFromSettingsFilesSkipsABrokenNewestFile()
        {
            using (var root = new TempDir())
            {
                var older = Path.Combine(root.Path, "CameraSettings.xml");
                File.WriteAllText(older, "<settings SoftwareVersion=\"3.1\"/>");
                // Mono takes the creation time from the last write time.
                File.SetCreationTime(older, DateTime.Now.AddHours(-1));
                File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
                // The newer file lacks the closing "/>", so it cannot be parsed, and the version
                // has to come from the older CameraSettings.xml.
                File.WriteAllText(Path.Combine(root.Path, "SystemSettings.xml"), "<settings SoftwareVersion=\"3.2\"");

                Assert.Equal(new Version(3, 1), SettingsChecker.VersionFromSettingsFiles(root.Path));
            }
        }

        [Fact]
        public void AssemblyResolverLoadsRequestedAssemblyFromProbedFolder()
        {
            using (var root = new TempDir())
            {
                var file = Path.Combine(root.Path, "ProbedLib.dll");
                // An existing assembly is copied under a new file name, so a load can only succeed
                // if the resolver finds the file by the requested simple name "ProbedLib".
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Diagnostics.Runtime.dll"), file);
                var resolver = new AssemblyResolver { ResolutionPath = root.Path };
                try
                {
                    var assembly = resolver.CurrentDomainAssemblyResolve(null, new ResolveEventArgs("ProbedLib, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));

                    Assert.Equal(file, assembly.Location);
                    // A name with no matching file gives null, which leaves resolution to the
                    // runtime's other handlers.
                    Assert.Null(resolver.CurrentDomainAssemblyResolve(null, new ResolveEventArgs("NotThere")));
                }
                finally
                {
                    // The probe path is set back to the application's base directory before
                    // TempDir deletes the folder it pointed at.
                    resolver.ResolutionPath = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }
    }
}
