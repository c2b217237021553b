/*
 * Finds corner points in a text zone of a grayscale reference and hands them to a grid
 * registration that aligns live images cell by cell. The constructor finds the corners once,
 * strongest first, and gives GridRegistration a lookup that returns the strongest corner inside a
 * cell, or null. The public methods only pass buffers and images on to that registration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brilato.Core.ImageProcessing;
using Brilato.Core.Inspection;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection.Buffers;
using Image = Brilato.Core.ImageProcessing.Image;

namespace Brilato.Core.TextInspection
{
    /// <summary>
    /// Text zone registration on corners (the image tool's text detection, with the custom
    /// settings of <see cref="TextInspectionControl"/>): the corners of the reference zone are
    /// found (Shi-Tomasi, or Harris when asked) and each grid cell registers its box around its
    /// strongest corner. With ShowCorners the corners are marked in the overlay.
    /// </summary>
    public partial class FeatureDetection
    {
        private readonly GridRegistration grids;

        public FeatureDetection(Image reference, Rectangle zone, WpfImage overlay)
        {
            TextZone = zone;
            // Both zone properties hold the full-resolution zone, because this constructor does no
            // subsampling.
            TextZoneDownsampled = zone;
            var settings = TextInspectionControl.Instance.CustomSettings;
            var plane = GrayPlane.FromImage(reference);
            Corners = FindCorners(plane, Rectangle.Intersect(zone, new Rectangle(0, 0, plane.Width, plane.Height)), settings);
            // The cast to Point? makes FirstOrDefault return null for a cell with no corner,
            // rather than the point (0,0).
            grids = new GridRegistration(settings, plane, zone, 1, 1, cell => Corners.Where(cell.Contains).Select(c => (Point?)c).FirstOrDefault());
            if (settings.ShowCorners)
                OverlayDrawing.Mark(overlay, Corners);
        }

        /// <summary>
        /// The corners found, strongest first.
        /// </summary>
        public List<Point> Corners { get; }

        public void FindGridsRegistrationOffsets(IExclusiveNativeBuffer live, Point offset)
        {
            grids.FindOffsets(GrayPlane.FromBuffer(live), offset);
        }

        public void ApplyRegistrationOffsetsToImage(IExclusiveNativeBuffer source, IExclusiveNativeBuffer target, int offsetX, int offsetY)
        {
            grids.ApplyOffsets(source, target, offsetX, offsetY);
        }

        public Image ReferenceToLiveDiff(Image reference, Image live)
        {
            return grids.ReferenceToLiveDiff(reference, live);
        }

        private static List<Point> FindCorners(GrayPlane plane, Rectangle zone, ITextInspectionSettings settings)
        {
            // This is half the averaging window, with a minimum of 1. A block size of 5 gives a
            // 5x5 window, and a block size of 0 or 1 still gives 3x3.
            var half = Math.Max(1, settings.CornersAverageBlockSize / 2);
            var responses = new List<(Point Point, double Response)>();
            // Margins of half + 1 keep both the window and the central-difference reads, which
            // reach one pixel further, inside the plane.
            for (var y = Math.Max(zone.Top, half + 1); y < Math.Min(zone.Bottom, plane.Height - half - 1); y++)
                for (var x = Math.Max(zone.Left, half + 1); x < Math.Min(zone.Right, plane.Width - half - 1); x++)
                {
                    double a = 0, b = 0, c = 0;
                    for (var yy = y - half; yy <= y + half; yy++)
                        for (var xx = x - half; xx <= x + half; xx++)
                        {
                            // The sums a, b and c build the gradient structure tensor
                            // [[a,b],[b,c]] over the window.
                            double gx = plane[xx + 1, yy] - plane[xx - 1, yy], gy = plane[xx, yy + 1] - plane[xx, yy - 1];
                            a += gx * gx;
                            b += gx * gy;
                            c += gy * gy;
                        }
                    // The Harris score is the determinant minus k times the trace squared.
                    // Shi-Tomasi uses the smaller eigenvalue: a=c=4, b=0 gives 4−0=4.
                    var response = settings.CornersUseHarrisDetector
                        ? a * c - b * b - settings.CornersFreeParameterHarrisDetector * (a + c) * (a + c)
                        : (a + c) / 2 - Math.Sqrt((a - c) * (a - c) / 4 + b * b);
                    if (response > 0)
                        responses.Add((new Point(x, y), response));
                }
            // The limit is relative to the best response: a maximum of 200 with quality 0.1 keeps
            // responses of 20 and up. With no candidates the result is empty.
            var limit = responses.Count == 0 ? 0 : responses.Max(r => r.Response) * settings.CornersQualityLevel;
            var corners = new List<Point>();
            foreach (var candidate in responses.Where(r => r.Response >= limit).OrderByDescending(r => r.Response))
            {
                if (corners.Count >= settings.CornersMaxNumber)
                    break;
                // Any candidate closer than CornersMinDistance to a stronger corner already kept
                // is dropped.
                if (corners.All(p => Math.Sqrt(Math.Pow(p.X - candidate.Point.X, 2) + Math.Pow(p.Y - candidate.Point.Y, 2)) >= settings.CornersMinDistance))
                    corners.Add(candidate.Point);
            }
            return corners;
        }
    }
}
