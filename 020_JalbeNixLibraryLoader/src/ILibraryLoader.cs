/*
 * Declares the contract that plugin loaders implement: the libraries they use, the installed
 * driver's version and presence, and a Load and Unload pair.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace JalbeNix.LibraryLoader
{
    [ComVisible(true)]
    public interface ILibraryLoader
    {
        SupportedLibraries[] UsedLibraries { get; }
        FileVersionInfo InstalledDriverVersion { get; }
        bool IsInstalled { get; }
        void Load();
        void Unload();
    }
    [ComVisible(true)]
    public enum SupportedLibraries
    {
        MIL
    }
}
