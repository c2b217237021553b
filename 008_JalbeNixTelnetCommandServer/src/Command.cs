/*
 * Base class for telnet commands: each instance adds itself to the CommandRegistry singleton when
 * constructed and removes itself on Dispose, and the registry selects it through CanExecute and
 * then calls Execute. Passing useDispatcher captures the constructing thread's Dispatcher, so the
 * registry runs Execute on that thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace JalbeNix.TelnetCommandServer
{
    public abstract class Command : IDisposable
    {
        private string name;
        private Regex argumentsFilter;
        internal Dispatcher commandDispatcher;
        private bool disposed;

        /// <summary>
        /// Returning null makes CommandRegistry.Execute stop and end the session.
        /// </summary>
        public abstract string Execute(ICommandClient client, string command, string args);

        /// <summary>
        /// This method has to return the Help message for the actual command
        /// </summary>
        /// <returns>the Help message</returns>
        public abstract string GetHelp();

        public Command(string name, Regex argumentsFilter = null, bool useDispatcher = false)
        {
            this.name = name;
            this.argumentsFilter = argumentsFilter;
            CommandRegistry.Instance.Register(this);
            if (useDispatcher)
            {
                commandDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        public virtual bool CanExecute(string command, string args)
        {
            // The name match is exact and case-sensitive; the optional filter must also match the
            // already trimmed arguments.
            bool ok = (name == command);
            if (ok && argumentsFilter != null)
            {
                 ok &= argumentsFilter.Match(args).Success;
            }
            return ok;
        }

        public string GetName()
        {
            return this.name;
        }

        ~Command()
        {
            if (!disposed)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            CommandRegistry.Instance.Unregister(this);
            disposed = true;
        }
    }
}
