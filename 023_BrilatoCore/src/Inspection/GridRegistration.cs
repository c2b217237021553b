/*
 * Converts images and pixel memory into a one-byte-per-pixel gray plane and uses it to register a
 * zone cell by cell. GridRegistration's constructor cuts the zone, scaled down by the subsampling
 * factors, into grid cells and fixes one matching box per cell. FindOffsets then block-matches
 * each box of the reference plane against a live plane and fills the offsets array that every
 * later call reads. That array holds (0,0) per cell until FindOffsets has run. ApplyOffsets works
 * in plane coordinates, while ReferenceToLiveDiff multiplies cells and offsets back up to full
 * image coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brilato.Core.ImageProcessing;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection.Buffers;
using Image = Brilato.Core.ImageProcessing.Image;

namespace Brilato.Core.Inspection
{
    /// <summary>
    /// Gray values of an image or a buffer (mean of blue, green and red) as one byte a pixel.
    /// </summary>
    public class GrayPlane
    {
        public GrayPlane(int width, int height)
        {
            Width = width;
            Height = height;
            // Row-major storage: pixel (x, y) sits at y * Width + x, so x must stay within
            // 0..Width-1 for the indexer to address the intended line.
            Values = new byte[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] Values { get; }

        public byte this[int x, int y]
        {
            get { return Values[y * Width + x]; }
            set { Values[y * Width + x] = value; }
        }

        public static unsafe GrayPlane FromImage(Image image)
        {
            var plane = new GrayPlane(image.Width, image.Height);
            // Integer division truncates the color mean: bytes 10, 11 and 12 give 11.
            var bytesPerPixel = image.IsGray ? 1 : 4;
            var data = image.Lock();
            try
            {
                for (var y = 0; y < image.Height; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < image.Width; x++, p += bytesPerPixel)
                        plane[x, y] = bytesPerPixel == 1 ? p[0] : (byte)((p[0] + p[1] + p[2]) / 3);
                }
            }
            finally
            {
                image.Unlock(data);
            }
            return plane;
        }

        public static unsafe GrayPlane FromBuffer(IExclusiveNativeBuffer buffer)
        {
            // Only the columns and rows in use are read, so the plane can be smaller than the
            // buffer's full size.
            return FromMemory(buffer.MemoryPtr, buffer.Stride, buffer.ColumnsInUse, buffer.RowsInUse, buffer.BytesPerPixel);
        }

        public static unsafe GrayPlane FromMemory(IntPtr memory, int stride, int width, int height, int bytesPerPixel)
        {
            var plane = new GrayPlane(width, height);
            for (var y = 0; y < height; y++)
            {
                var p = (byte*)memory + (long)y * stride;
                // One or two bytes per pixel take the first byte as gray; three or more average
                // the first three.
                for (var x = 0; x < width; x++, p += bytesPerPixel)
                    plane[x, y] = bytesPerPixel < 3 ? p[0] : (byte)((p[0] + p[1] + p[2]) / 3);
            }
            return plane;
        }

        /// <summary>
        /// Writes the gray value into every color byte; alpha is kept.
        /// </summary>
        public unsafe void ToMemory(IntPtr memory, int stride, int bytesPerPixel)
        {
            for (var y = 0; y < Height; y++)
            {
                // Writes at most the first three bytes of each pixel, so a fourth byte is left
                // unchanged; the memory must hold Height lines of Width pixels.
                var p = (byte*)memory + (long)y * stride;
                for (var x = 0; x < Width; x++, p += bytesPerPixel)
                    for (var c = 0; c < Math.Min(3, bytesPerPixel); c++)
                        p[c] = this[x, y];
            }
        }

        public Image ToImage(string name)
        {
            var image = new Image(Width, Height, true, name);
            var data = image.Lock();
            try
            {
                // Copied line by line because the locked image's stride may be wider than Width.
                for (var y = 0; y < Height; y++)
                    System.Runtime.InteropServices.Marshal.Copy(Values, y * Width, data.Scan0 + y * data.Stride, Width);
            }
            finally
            {
                image.Unlock(data);
            }
            return image;
        }

        /// <summary>
        /// Mean, minimum or maximum over the (2 radius + 1) square around each pixel.
        /// </summary>
        public GrayPlane Neighbourhood(int radius, Func<IEnumerable<byte>, byte> reduce)
        {
            var result = new GrayPlane(Width, Height);
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                    result[x, y] = reduce(Window(x, y, radius));
            return result;
        }

        /// <summary>
        /// The average is truncated by the byte cast: 1 and 2 give 1.
        /// </summary>
        public GrayPlane Mean(int radius) => Neighbourhood(radius, w => (byte)w.Average(v => v));

        public GrayPlane Minimum(int radius) => Neighbourhood(radius, w => w.Min());

        public GrayPlane Maximum(int radius) => Neighbourhood(radius, w => w.Max());

        /// <summary>
        /// Every <paramref name="stepX"/>-th column of every <paramref name="stepY"/>-th line.
        /// </summary>
        public GrayPlane Subsample(int stepX, int stepY)
        {
            // Integer division drops leftovers: width 10 with step 3 gives 3 columns, taken from x
            // = 0, 3 and 6.
            var result = new GrayPlane(Width / stepX, Height / stepY);
            for (var y = 0; y < result.Height; y++)
                for (var x = 0; x < result.Width; x++)
                    result[x, y] = this[x * stepX, y * stepY];
            return result;
        }

        private IEnumerable<byte> Window(int x, int y, int radius)
        {
            for (var yy = Math.Max(0, y - radius); yy <= Math.Min(Height - 1, y + radius); yy++)
                for (var xx = Math.Max(0, x - radius); xx <= Math.Min(Width - 1, x + radius); xx++)
                    yield return this[xx, yy];
        }
    }

    /// <summary>
    /// A zone split into grid cells, each registered on its own: a box in every cell of the
    /// reference is searched in the live image within the search radius around a coarse offset,
    /// by the least sum of absolute (or squared) differences. Registration runs on a plane
    /// subsampled by the given factors; the zone is in image coordinates.
    /// </summary>
    public class GridRegistration
    {
        private readonly IZoneInspectionSettingsGeneration0 settings;
        private readonly GrayPlane registrationReference;
        private readonly int subsamplingX;
        private readonly int subsamplingY;
        private readonly List<Rectangle> cells = new List<Rectangle>();
        private readonly List<Point> boxCentres = new List<Point>();
        private Point[] offsets;

        /// <summary>
        /// <paramref name="boxCentre"/> (may be null) picks the box centre of a cell, else the
        /// cell's middle is taken.
        /// </summary>
        public GridRegistration(IZoneInspectionSettingsGeneration0 settings, GrayPlane registrationReference, Rectangle zone, int subsamplingX, int subsamplingY,
            Func<Rectangle, Point?> boxCentre)
        {
            this.settings = settings;
            this.registrationReference = registrationReference;
            this.subsamplingX = subsamplingX;
            this.subsamplingY = subsamplingY;
            // Example with factors 2, 2: zone (100, 40, 300, 200) becomes (50, 20, 150, 100) in
            // plane pixels, then is clipped to the plane.
            var scaled = Rectangle.Intersect(new Rectangle(zone.X / subsamplingX, zone.Y / subsamplingY, zone.Width / subsamplingX, zone.Height / subsamplingY),
                new Rectangle(0, 0, registrationReference.Width, registrationReference.Height));
            // Cell size is at least one plane pixel: grid width 10 with factor 4 gives 2, grid
            // width 3 with factor 4 gives 1.
            int cellWidth = Math.Max(1, settings.GridSize.Width / subsamplingX), cellHeight = Math.Max(1, settings.GridSize.Height / subsamplingY);
            for (var y = scaled.Top; y < scaled.Bottom; y += cellHeight)
                for (var x = scaled.Left; x < scaled.Right; x += cellWidth)
                {
                    // The last cell of a row or column is cut at the zone edge: width 150 with
                    // cells of 40 gives 40, 40, 40 and 30.
                    var cell = Rectangle.FromLTRB(x, y, Math.Min(x + cellWidth, scaled.Right), Math.Min(y + cellHeight, scaled.Bottom));
                    cells.Add(cell);
                    // Both the callback's cell and the centre it returns are in plane coordinates.
                    boxCentres.Add(boxCentre?.Invoke(cell) ?? new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
                }
            offsets = new Point[cells.Count];
        }

        public void FindOffsets(GrayPlane live, Point offset)
        {
            // The box spans 2 * half + 1 plane pixels: box width 16 with factor 2 gives 8, half 4,
            // so 9 pixels; box width 1 gives half 0, a single pixel.
            int halfW = Math.Max(1, settings.RegistrationBoxSize.Width / subsamplingX) / 2, halfH = Math.Max(1, settings.RegistrationBoxSize.Height / subsamplingY) / 2;
            // The search radius is used as is, in plane pixels, without subsampling.
            int radiusX = settings.RegistrationSearchRadius.Width, radiusY = settings.RegistrationSearchRadius.Height;
            for (var c = 0; c < cells.Count; c++)
            {
                var best = long.MaxValue;
                // Stays the coarse offset when no candidate keeps the whole box inside both
                // planes.
                offsets[c] = offset;
                for (var dy = -radiusY; dy <= radiusY; dy++)
                    for (var dx = -radiusX; dx <= radiusX; dx++)
                    {
                        long cost = 0;
                        var inside = true;
                        // A candidate stops being summed once its cost reaches the best so far,
                        // since it can no longer win.
                        for (var y = boxCentres[c].Y - halfH; y <= boxCentres[c].Y + halfH && inside && cost < best; y++)
                            for (var x = boxCentres[c].X - halfW; x <= boxCentres[c].X + halfW; x++)
                            {
                                int lx = x + offset.X + dx, ly = y + offset.Y + dy;
                                // Any box pixel outside the reference or the live plane discards
                                // the whole candidate.
                                inside = x >= 0 && y >= 0 && x < registrationReference.Width && y < registrationReference.Height && lx >= 0 && ly >= 0 && lx < live.Width && ly < live.Height;
                                if (!inside)
                                    break;
                                var d = registrationReference[x, y] - live[lx, ly];
                                // Differences lie in -255..255; squaring weights large mismatches
                                // more than the absolute sum.
                                cost += settings.UseSSD ? d * d : Math.Abs(d);
                            }
                        // The strict comparison keeps the first minimum in scan order, from the
                        // most negative dy and dx, when costs tie.
                        if (inside && cost < best)
                        {
                            best = cost;
                            offsets[c] = new Point(offset.X + dx, offset.Y + dy);
                        }
                    }
                // A cell found at the very edge of the search range is taken as badly registered.
                if (settings.EnableBadRegistrationSuppressionExtreme && (Math.Abs(offsets[c].X - offset.X) == radiusX && radiusX > 0 || Math.Abs(offsets[c].Y - offset.Y) == radiusY && radiusY > 0))
                    offsets[c] = offset;
            }
            // Voting runs after the extreme suppression, so reset cells vote with the coarse
            // offset.
            if (settings.EnableBadRegistrationSuppressionVoting)
                Vote(offset);
        }

        /// <summary>
        /// Copies each cell of <paramref name="source"/> from where it was found (plus
        /// <paramref name="offsetX"/>, <paramref name="offsetY"/>) to its reference place in
        /// <paramref name="target"/>; both buffers are registration plane sized.
        /// </summary>
        public unsafe void ApplyOffsets(IExclusiveNativeBuffer source, IExclusiveNativeBuffer target, int offsetX, int offsetY)
        {
            // Cells are in plane coordinates, so both buffers must be registration plane sized;
            // only as many bytes as both pixel formats share are copied.
            var bytesPerPixel = source.BytesPerPixel;
            for (var c = 0; c < cells.Count; c++)
                for (var y = cells[c].Top; y < cells[c].Bottom && y < target.Height; y++)
                    for (var x = cells[c].Left; x < cells[c].Right && x < target.Width; x++)
                    {
                        // Source pixels outside the source buffer are skipped, leaving the
                        // target's previous content there.
                        int sx = x + offsets[c].X + offsetX, sy = y + offsets[c].Y + offsetY;
                        if (sx < 0 || sy < 0 || sx >= source.Width || sy >= source.Height)
                            continue;
                        var s = (byte*)source.GetRowPtr(sy) + sx * bytesPerPixel;
                        var t = (byte*)target.GetRowPtr(y) + x * target.BytesPerPixel;
                        for (var b = 0; b < Math.Min(bytesPerPixel, target.BytesPerPixel); b++)
                            t[b] = s[b];
                    }
        }

        /// <summary>
        /// The absolute gray difference of reference and registered live image over the zone
        /// (image coordinates), 0 elsewhere.
        /// </summary>
        public Image ReferenceToLiveDiff(Image reference, Image live)
        {
            // Full-size images: cells and offsets are multiplied back, so offset (3, -1) with
            // factors 2, 2 reads the live image at (+6, -2).
            GrayPlane r = GrayPlane.FromImage(reference), l = GrayPlane.FromImage(live);
            var diff = new GrayPlane(r.Width, r.Height);
            for (var c = 0; c < cells.Count; c++)
                for (var y = cells[c].Top * subsamplingY; y < cells[c].Bottom * subsamplingY && y < r.Height; y++)
                    for (var x = cells[c].Left * subsamplingX; x < cells[c].Right * subsamplingX && x < r.Width; x++)
                    {
                        int lx = x + offsets[c].X * subsamplingX, ly = y + offsets[c].Y * subsamplingY;
                        // Where the shifted position leaves the live image, the difference stays
                        // 0.
                        if (lx >= 0 && ly >= 0 && lx < l.Width && ly < l.Height)
                            diff[x, y] = (byte)Math.Abs(r[x, y] - l[lx, ly]);
                    }
            return diff.ToImage("ReferenceToLiveDiff");
        }

        /// <summary>
        /// A cell keeps its offset when at least the minimum number of other cells within the
        /// voting window found nearly the same one; else it gets the coarse offset.
        /// </summary>
        private void Vote(Point offset)
        {
            // Votes are counted on the unchanged offsets; writing into a copy keeps earlier resets
            // from changing later cells' counts.
            var voted = (Point[])offsets.Clone();
            // The window is the radius in cells times the cell size: radius 1 with cells of 20
            // pixels counts cells whose corner lies within 20 pixels per axis, the 8 neighbours
            // for full-size cells.
            int windowX = settings.VotingWindowRadiusSize.Width * Math.Max(1, settings.GridSize.Width / subsamplingX);
            int windowY = settings.VotingWindowRadiusSize.Height * Math.Max(1, settings.GridSize.Height / subsamplingY);
            for (var c = 0; c < cells.Count; c++)
            {
                // A cell never votes for itself; offsets must agree within the limit on each axis
                // separately.
                var votes = Enumerable.Range(0, cells.Count).Count(o => o != c
                    && Math.Abs(cells[o].X - cells[c].X) <= windowX && Math.Abs(cells[o].Y - cells[c].Y) <= windowY
                    && Math.Abs(offsets[o].X - offsets[c].X) <= settings.MaximumAcceptableRegOffsetDifferenceForGrids
                    && Math.Abs(offsets[o].Y - offsets[c].Y) <= settings.MaximumAcceptableRegOffsetDifferenceForGrids);
                // Example: a threshold of 3 with only 2 agreeing neighbours resets the cell to the
                // coarse offset.
                if (votes < settings.MinimumVotesAcceptanceThreshold)
                    voted[c] = offset;
            }
            offsets = voted;
        }
    }
}
