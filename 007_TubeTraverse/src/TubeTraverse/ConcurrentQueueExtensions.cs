/*
 * Empties a ConcurrentQueue by dequeuing until TryDequeue fails, so items added concurrently
 * during the loop may be removed too.
 */
using System.Collections.Concurrent;

namespace TubeTraverse
{
    public static class ConcurrentQueueExtensions
    {
        public static void Clear<T>( this ConcurrentQueue<T> queue ) {
            while( queue.TryDequeue(out var _) );
        }
    }

}
