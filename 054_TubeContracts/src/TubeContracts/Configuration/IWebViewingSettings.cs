/*
 * Extends the user viewing settings with a selected key and a flag. GetSettings looks up a named
 * settings set, and AllSettings enumerates every set.
 */
namespace TubeContracts.Configuration
{
    using System.Collections.Generic;
    using System.ComponentModel;

public interface IWebViewingSettings : IWebViewingUserSettings, INotifyPropertyChanged
    {
        string SelectedSettingsKey { get; set; }

        bool AllowAlt1WebViewing { get; set; }

        IWebViewingUserSettings GetSettings(string name);

        IEnumerable<IWebViewingUserSettings> AllSettings { get; }
    }
}
