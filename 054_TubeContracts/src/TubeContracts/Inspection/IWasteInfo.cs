using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Structs;

namespace TubeContracts.Inspection
{
    public interface IWasteInfo
    {
        /// <summary>
        /// see also property disabledLanes in waste signal
        /// only the wasted (selected lanes) is disabled, remaining lanes are enabled
        /// </summary>
        uint DisabledLanesMask { get; }

        /// <summary>
        /// One bit per lane marking lanes to be wasted.
        /// </summary>
        uint WasteMask { get; }
        IRepeatConfig RepeatConfig { get; }
        IEnumerable<TypedInspectionRect> DefectAreas { get; }
        Rectangle? BoundingBox { get; }
        int RepeatIndex { get; }
    }
}
