/*
 * Lists four file access intents: read, edit, write and exclusive.
 */
namespace AuxiliaryFunctions.IO
{
    public enum FileUsage { Read, Edit, Write, Exclusive }
}
