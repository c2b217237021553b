/*
 * Thin adapter that sends existence checks, recursive deletes and copies to the file system for
 * the archiving strategies.
 */
using AuxiliaryFunctions.IO;
using System.IO;

namespace TubeSystem.Workflow.Archiving
{
	class DirectoryManager : IDirectoryManager
	{
		public bool Exists(string directory)
		{
			return Directory.Exists(directory);
		}

		public void Delete(string directory)
		{
			Directory.Delete(directory, true);
		}

		public void Copy(string source, string dest)
		{
			CopyDir.Copy(source, dest, true, true);
		}
	}
}
