using TubeContracts.Configuration;

namespace Brilato.Core.Inspection
{
    /// <summary>
    /// The inspection settings (subsampling) shared by all zones of one kind.
    /// </summary>
    public static class ZoneProcessingControl<TSettings, TZone>
    {
        public static IInspectionSettings CustomInspectionSettings { get; set; }
    }
}
