/*
 * Copies a directory tree. The string overload wraps both paths in DirectoryInfo objects. The
 * DirectoryInfo overload creates the target, copies the files that sit directly in the source,
 * then recurses into each subdirectory with the same flags.
 */
using System.IO;

namespace AuxiliaryFunctions.IO
{
    public class CopyDir
    {
        public static void Copy(string sourceDirectory, string targetDirectory, bool recurse = true, bool overwrite = true)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            Copy(diSource, diTarget, recurse, overwrite);
        }

        public static void Copy(DirectoryInfo source, DirectoryInfo target, bool recurse = true, bool overwrite = true)
        {
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                var destFile = new FileInfo(Path.Combine(target.FullName, fi.Name));
                // With overwrite false, files already at the target are skipped. The copy itself
                // always passes true, so a file that appears in the meantime is replaced rather
                // than raising an error.
                if (overwrite || !destFile.Exists)
                {
                    fi.CopyTo(destFile.FullName, true);
                }
            }

            // Copy each subdirectory using recursion.
            if (recurse)
            {
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    Copy(diSourceSubDir, nextTargetSubDir, recurse, overwrite);
                }
            }
        }
    }
}
