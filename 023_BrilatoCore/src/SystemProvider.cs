using System;

namespace Brilato.Core
{
    /// <summary>
    /// Program-wide requests between windows and the main program that do not reference each
    /// other; the main program subscribes, the windows raise.
    /// </summary>
    public class SystemProvider
    {
        public static SystemProvider Instance { get; } = new SystemProvider();

        /// <summary>
        /// Asks the main program to toggle production. The flag is true when the operator asked
        /// for it on a screen (the roll map's production button), false for a remote request.
        /// </summary>
        public event Action<bool> RequestProductionStateChangeEvent = delegate { };

        public void RaiseRequestProductionStateChangeEvent(bool userInitiated)
        {
            RequestProductionStateChangeEvent(userInitiated);
        }
    }
}
