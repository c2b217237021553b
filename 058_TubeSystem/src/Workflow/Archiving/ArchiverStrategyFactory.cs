
/*
 * Maps an ArchivingMode to a new strategy instance. Delete, Move, Enqueue and Export each get a
 * fresh DirectoryManager, while None and any unlisted mode get NoArchiverStrategy.
 */
namespace TubeSystem.Workflow.Archiving
{
	public static class ArchiverStrategyFactory
	{
        /// <summary>
        ///  Factory method for creating an archiver instance
        /// </summary>
        public static IArchiverStrategy CreateArchiverStrategy(ArchivingMode mode)
        {
            switch (mode)
            {
                case ArchivingMode.Delete:
                    return new DeleteArchiverStrategy(new DirectoryManager());

                case ArchivingMode.Move:
                    {
                        return new MoveArchiverStrategy(new DirectoryManager());
                    }

                // ArchiverContext also uses this strategy to move reclaimed rolls to the
                // next-level path.
                case ArchivingMode.Enqueue:
                    {
                        return new EnqueueArchiverStrategy(new DirectoryManager());
                    }

                case ArchivingMode.Export:
                    {
                        return new Exporter(new DirectoryManager());
                    }

                case ArchivingMode.None:
                default:
                    {
                        return new NoArchiverStrategy();
                    }
            }
        }
    }
}
