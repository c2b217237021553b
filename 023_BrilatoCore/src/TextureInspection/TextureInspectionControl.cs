using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core.TextureInspection
{
    /// <summary>
    /// Texture inspection: the secondary zones of the reference are inspected with the texture
    /// tolerances against a preprocessed (morphologically smoothed) reference. Active while
    /// enabled and zones were generated.
    /// </summary>
    public class TextureInspectionControl
    {
        public static TextureInspectionControl Instance { get; } = new TextureInspectionControl();

        private List<TextureInspectionZone> m_Zones = new List<TextureInspectionZone>();

        public ITextureInspectionSettings Settings => (ITextureInspectionSettings)ServiceExtensions.Settings[SettingsType.TextureInspection];

        /// <summary>
        /// Settings of zones made outside the settings service (the image tool's texture inspection).
        /// </summary>
        public ITextureInspectionSettings CustomSettings { get; set; }

        public bool IsActive => Settings.IsEnabled && m_Zones.Count > 0;

        public bool ApplyBlurring => Settings.ApplyBlurring;

        public IEnumerable<TextureInspectionZone> GetZones() => m_Zones;

        /// <summary>
        /// One zone per region, cut to the reference image; each preprocesses its part of the
        /// (32 bit BGRA) reference.
        /// </summary>
        public void GenerateInspectionZones(IExclusiveNativeBuffer reference, IEnumerable<nqShape> regions)
        {
            var inspection = (IInspectionSettings)ServiceExtensions.Settings[SettingsType.Inspection];
            var image = new Rectangle(0, 0, reference.ColumnsInUse, reference.RowsInUse);
            m_Zones = (regions ?? Enumerable.Empty<nqShape>())
                .Select(r => Rectangle.Intersect(new Rectangle(r.Location, r.Size), image))
                .Where(r => !r.IsEmpty)
                .Select(r => new TextureInspectionZone(new TextureInspection(reference, r, inspection.SubsamplingHorizontal, inspection.SubsamplingVertical, Settings)))
                .ToList();
        }
    }

    public class TextureInspectionZone
    {
        public TextureInspectionZone(TextureInspection textureInspection)
        {
            TextureInspection = textureInspection;
        }

        public TextureInspection TextureInspection { get; }
    }

    /// <summary>
    /// A texture zone's reference, subsampled and smoothed: for a dark foreground on bright
    /// ground the bright ground is closed over the fine texture (dilation, then erosion), else
    /// the dark ground (erosion, then dilation), each channel with the preprocessing radius.
    /// </summary>
    public class TextureInspection
    {
        private readonly byte[] m_Preprocessed;

        public unsafe TextureInspection(IExclusiveNativeBuffer reference, Rectangle zone, int subsamplingHorizontal, int subsamplingVertical, ITextureInspectionSettings settings)
        {
            ZoneSubsampled = new Rectangle(zone.X / subsamplingHorizontal, zone.Y / subsamplingVertical,
                                           zone.Width / subsamplingHorizontal, zone.Height / subsamplingVertical);
            int w = ZoneSubsampled.Width, h = ZoneSubsampled.Height;
            var pixels = new byte[w * h * 4];
            for (var y = 0; y < h; y++)
            {
                var row = (byte*)reference.GetRowPtr(zone.Y + y * subsamplingVertical);
                for (var x = 0; x < w; x++)
                    for (var c = 0; c < 4; c++)
                        pixels[(y * w + x) * 4 + c] = row[(zone.X + x * subsamplingHorizontal) * 4 + c];
            }
            var radius = settings.PreprocessingErosionDilationRadius;
            var darkOnBright = settings.IsForegroundDarkOnBright;
            pixels = Filter(Filter(pixels, w, h, radius, darkOnBright), w, h, radius, !darkOnBright);
            m_Preprocessed = pixels;
        }

        public Rectangle ZoneSubsampled { get; }

        /// <summary>
        /// Writes the preprocessed zone into the subsampled reference.
        /// </summary>
        public unsafe void CopyToReferencePreprocessedSubsampled(IExclusiveNativeBuffer reference)
        {
            int w = ZoneSubsampled.Width, h = ZoneSubsampled.Height;
            for (var y = 0; y < h; y++)
            {
                var row = (byte*)reference.GetRowPtr(ZoneSubsampled.Y + y) + ZoneSubsampled.X * 4;
                for (var i = 0; i < w * 4; i++)
                    row[i] = m_Preprocessed[y * w * 4 + i];
            }
        }

        // Square maximum (dilation) or minimum (erosion) filter per channel.
        private static byte[] Filter(byte[] source, int w, int h, int radius, bool maximum)
        {
            if (radius <= 0)
                return source;
            var result = new byte[source.Length];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    for (var c = 0; c < 4; c++)
                    {
                        int value = maximum ? 0 : 255;
                        for (var yy = Math.Max(0, y - radius); yy <= Math.Min(h - 1, y + radius); yy++)
                            for (var xx = Math.Max(0, x - radius); xx <= Math.Min(w - 1, x + radius); xx++)
                            {
                                var v = source[(yy * w + xx) * 4 + c];
                                value = maximum ? Math.Max(value, v) : Math.Min(value, v);
                            }
                        result[(y * w + x) * 4 + c] = (byte)value;
                    }
            return result;
        }
    }
}
