using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brilato.Core.ImageProcessing;
using Brilato.Core.Inspection;
using Image = Brilato.Core.ImageProcessing.Image;

namespace Brilato.Core.TextInspection
{
    /// <summary>
    /// Finds the four corners of the largest bright object (brighter than the mean gray value)
    /// and draws its outline.
    /// </summary>
    public class PerspectiveRegistration
    {
        /// <summary>
        /// Draws the corners' quadrilateral into <paramref name="drawInto"/> (red, black in gray
        /// images) and gives the corners: top left, top right, bottom right, bottom left.
        /// </summary>
        public static unsafe Point[] RegisterImage(Image source, Image drawInto)
        {
            var plane = GrayPlane.FromImage(source);
            var mean = plane.Values.Average(v => v);
            var labels = new int[plane.Values.Length];
            var best = new List<int>();
            for (var start = 0; start < labels.Length; start++)
            {
                if (labels[start] != 0 || plane.Values[start] <= mean)
                    continue;
                var members = new List<int> { start };
                labels[start] = 1;
                for (var k = 0; k < members.Count; k++)
                {
                    int x = members[k] % plane.Width, y = members[k] / plane.Width;
                    foreach (var n in new[] { x > 0 ? members[k] - 1 : -1, x < plane.Width - 1 ? members[k] + 1 : -1, y > 0 ? members[k] - plane.Width : -1, y < plane.Height - 1 ? members[k] + plane.Width : -1 })
                        if (n >= 0 && labels[n] == 0 && plane.Values[n] > mean)
                        {
                            labels[n] = 1;
                            members.Add(n);
                        }
                }
                if (members.Count > best.Count)
                    best = members;
            }
            if (best.Count == 0)
                return new Point[0];
            var points = best.Select(i => new Point(i % plane.Width, i / plane.Width)).ToList();
            var corners = new[]
            {
                points.OrderBy(p => p.X + p.Y).First(),
                points.OrderByDescending(p => p.X - p.Y).First(),
                points.OrderByDescending(p => p.X + p.Y).First(),
                points.OrderBy(p => p.X - p.Y).First()
            };
            var data = drawInto.Lock();
            try
            {
                var bytesPerPixel = drawInto.IsGray ? 1 : 4;
                for (var c = 0; c < 4; c++)
                {
                    Point from = corners[c], to = corners[(c + 1) % 4];
                    var steps = Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y));
                    for (var s = 0; s <= steps; s++)
                    {
                        int x = from.X + (steps == 0 ? 0 : (to.X - from.X) * s / steps), y = from.Y + (steps == 0 ? 0 : (to.Y - from.Y) * s / steps);
                        if (x < 0 || y < 0 || x >= drawInto.Width || y >= drawInto.Height)
                            continue;
                        var p = (byte*)data.Scan0 + (long)y * data.Stride + x * bytesPerPixel;
                        if (bytesPerPixel == 1)
                            p[0] = 0;
                        else
                            *(int*)p = Color.Red.ToArgb();
                    }
                }
            }
            finally
            {
                drawInto.Unlock(data);
            }
            return corners;
        }
    }
}
