using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core.TextInspection
{
    /// <summary>
    /// Text inspection: the secondary zones of the reference are inspected with the text
    /// tolerances. Active while enabled and zones were generated.
    /// </summary>
    public class TextInspectionControl
    {
        public static TextInspectionControl Instance { get; } = new TextInspectionControl();

        private List<TextInspectionZone> m_Zones = new List<TextInspectionZone>();

        public ITextInspectionSettings Settings => (ITextInspectionSettings)ServiceExtensions.Settings[SettingsType.TextInspection];

        /// <summary>
        /// Settings of zones made outside the settings service (the image tool's text detection).
        /// </summary>
        public ITextInspectionSettings CustomSettings { get; set; }

        public bool IsActive => Settings.IsEnabled && m_Zones.Count > 0;

        public bool ApplyBlurring => Settings.ApplyBlurring;

        public IEnumerable<TextInspectionZone> GetZones() => m_Zones;

        /// <summary>
        /// One zone per region, cut to the reference image.
        /// </summary>
        public void GenerateInspectionZones(IExclusiveNativeBuffer reference, IEnumerable<nqShape> regions)
        {
            var inspection = (IInspectionSettings)ServiceExtensions.Settings[SettingsType.Inspection];
            var image = new Rectangle(0, 0, reference.ColumnsInUse, reference.RowsInUse);
            m_Zones = (regions ?? Enumerable.Empty<nqShape>())
                .Select(r => Rectangle.Intersect(new Rectangle(r.Location, r.Size), image))
                .Where(r => !r.IsEmpty)
                .Select(r => new TextInspectionZone(new FeatureDetection(r, inspection.SubsamplingHorizontal, inspection.SubsamplingVertical)))
                .ToList();
        }
    }

    public class TextInspectionZone
    {
        public TextInspectionZone(FeatureDetection featureDetection)
        {
            FeatureDetection = featureDetection;
        }

        public FeatureDetection FeatureDetection { get; }
    }

    /// <summary>
    /// The place of a text zone in the reference and in the subsampled inspection buffers.
    /// </summary>
    public partial class FeatureDetection
    {
        public FeatureDetection(Rectangle textZone, int subsamplingHorizontal, int subsamplingVertical)
        {
            TextZone = textZone;
            TextZoneDownsampled = new Rectangle(textZone.X / subsamplingHorizontal, textZone.Y / subsamplingVertical,
                                                textZone.Width / subsamplingHorizontal, textZone.Height / subsamplingVertical);
        }

        public Rectangle TextZone { get; }

        public Rectangle TextZoneDownsampled { get; }
    }
}
