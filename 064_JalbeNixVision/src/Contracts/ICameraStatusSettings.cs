using System.Collections.Generic;
using System.ComponentModel;

using TubeContracts.Configuration;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// This interface contains information for reporting state of camera into the systems monitor.
    /// </summary>
    public interface ICameraStatusSettings : ISettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Messages shown at error level in the systems monitor.
        /// </summary>
        List<string> ErrorEntries
        {
            get;
            set;
        }

        List<string> WarningEntries
        {
            get;
            set;
        }

        List<string> InfoEntries
        {
            get;
            set;
        }

        /// <summary>
        /// Entries listed here are left out of reporting.
        /// </summary>
        List<string> EntriesToIgnore
        {
            get;
            set;
        }

        /// <summary>
        /// Controls whether the user can clear the entries from the status view.
        /// </summary>
        bool ResetButtonIsVisible
        {
            get;
            set;
        }

    }
}
