/*
 * Abstracts directory copy, delete and existence checks behind one interface.
 */
namespace TubeSystem.Workflow.Archiving
{
    public interface IDirectoryManager
    {
        void Copy(string source, string dest);

        void Delete(string directory);

        bool Exists(string directory);
    }
}
