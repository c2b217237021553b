/*
 * Keeps a process-wide stack of event handlers that run when the application domain unloads or the
 * process exits. The single static instance subscribes SingletonDomainUnload to both events in its
 * constructor. AddHandler pushes handlers under a shared lock, and the unload callback runs them
 * under the same lock, so registration and execution cannot interleave. A Stack enumerates from
 * the top, so the handler added last runs first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ImagingCore
{
    internal class ModuleUninitializer : System.Collections.Stack
    {
        private static object _lockObject = new Object();

        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool taken = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The taken flag records whether the lock was acquired, so the finally block exits
                // the monitor only when it is held.
                Monitor.Enter(_lockObject, ref taken);

                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
        }

        [SecuritySafeCritical]
        private ModuleUninitializer() : base()
        {
            EventHandler singletonDomainUnload = new EventHandler(SingletonDomainUnload);

            AppDomain.CurrentDomain.DomainUnload += singletonDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += singletonDomainUnload;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool taken = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lockObject, ref taken);

                // Handlers run inside the lock; if one throws, the ones below it in the stack do
                // not run.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }
    }
}
