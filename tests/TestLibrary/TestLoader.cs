// Test code: a native-library plug-in found by LibraryService like the real *Lib.dll (JalbeNix.MxLib);
// it only records the calls it gets.
using System.Collections.Generic;
using System.Diagnostics;
using JalbeNix.LibraryLoader;

namespace TestLib
{
    public class TestLoader : ILibraryLoader
    {
        public static TestLoader Instance { get; } = new TestLoader();

        public static List<string> Calls { get; } = new List<string>();

        public SupportedLibraries[] UsedLibraries => new[] { SupportedLibraries.MIL };
        public FileVersionInfo InstalledDriverVersion => null;
        public bool IsInstalled => true;
        public void Load() => Calls.Add("Load");
        public void Unload() => Calls.Add("Unload");
    }
}
