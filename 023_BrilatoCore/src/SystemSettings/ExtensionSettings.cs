using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Names of the TubeScan extensions that are switched on.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ExtensionSettings : NotifyPropertyChanged, ISettings
    {
        public List<string> EnabledExtensions { get; set; } = new List<string>();

        public IEnumerable<SettingsType> Types => new[] { SettingsType.Extension };
    }
}
