using System.Collections.Generic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// Zone inspection settings of the high-resolution defect inspection.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class HRDefectInspectionSettings : ZoneInspectionSettingsGeneration0
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRDefectInspection };
    }
}
