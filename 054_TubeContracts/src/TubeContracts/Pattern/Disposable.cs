/*
 * Base for the dispose pattern. Dispose calls Dispose(true) and suppresses finalization, while the
 * finalizer calls Dispose(false) only when Dispose never ran.
 */
using System;

namespace TubeContracts.Pattern
{
    public abstract class Disposable : IDisposable
    {
        protected bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Disposable()
        {
            Dispose(false);
        }

        protected abstract void Dispose(bool disposing);
    }

}
