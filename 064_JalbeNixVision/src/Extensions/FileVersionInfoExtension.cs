/*
 * Builds a System.Version from a file's major, minor, build and private version parts.
 */
using System.Diagnostics;

namespace JalbeNix.Vision.Extensions
{
    public static class FileVersionInfoExtension
    {
        public static System.Version ToVersion(this FileVersionInfo fvi)
        {
            return new System.Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
        }

    }
}
