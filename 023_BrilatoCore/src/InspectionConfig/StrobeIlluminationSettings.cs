using System.Collections.Generic;
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// The strobe illumination of the system.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class StrobeIlluminationSettings : nqIlluminationSetting, ISettings
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<SettingsType> Types => new[] { SettingsType.StrobeIllumination };

        /// <summary>
        /// Name of the strobe mode of the stripe cameras (nqStrobeMode); empty for the default.
        /// </summary>
        public string StrobeMode { get; set; }
    }
}
