/*
 * Binary image operations on 8 bit images in which 0 is foreground and every other value is
 * background. Most tasks copy the whole image into a packed bool array with ReadForeground,
 * compute a new bool array for the task's area, and write it back as 0 or 255 with
 * WriteForeground, which writes only inside the area. Region tasks share Label, a stack-driven
 * flood fill whose bounding-box and pixel-count lists are indexed by label, with entry 0 reserved
 * for "no region"; TouchesBorder tests those boxes against the area. Morphology tasks run through
 * Morph with a Kernel, and the thinning tasks repeat removal passes until a whole pass removes
 * nothing. A few tasks only fill result lists, or write to external buffers passed in as IntPtr.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Square structuring element; <see cref="FillCircular"/> keeps only the inscribed disc.
    /// </summary>
    public class Kernel
    {
        /// <summary>
        /// Indexed as [x, y]; true means that offset takes part when Morph erodes or dilates.
        /// </summary>
        private readonly bool[,] elements;

        public Kernel(int size)
        {
            Size = size;
            elements = new bool[size, size];
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                    elements[x, y] = true;
        }

        public int Size { get; }

        internal bool this[int x, int y] => elements[x, y];

        /// <summary>
        /// Keeps the cells whose centres (x + 0.5, y + 0.5) lie within radius Size / 2 of the
        /// square's centre. For size 5 the radius is 2.5 and its square is 6.25; corner (0,0) gives
        /// 4 + 4 = 8 and is dropped, while (1,0) gives 1 + 4 = 5 and stays. For size 3 a corner
        /// gives 1 + 1 = 2 &lt;= 2.25, so the square stays full.
        /// </summary>
        public void FillCircular()
        {
            var radius = Size / 2.0;
            for (var y = 0; y < Size; y++)
                for (var x = 0; x < Size; x++)
                    elements[x, y] = Math.Pow(x + 0.5 - radius, 2) + Math.Pow(y + 0.5 - radius, 2) <= radius * radius;
        }
    }

    public enum BriviviaTaskType
    {
        Biggest,
        Boundary
    }

    /// <summary>
    /// Helpers of the binary tasks: the whole 8 bit image as an array (true = foreground, black)
    /// and the writing of results into the task area.
    /// </summary>
    public abstract class BinaryPixelTask : BinaryImageTask
    {
        /// <summary>
        /// Byte 0 becomes true and any other value false. The array is packed without stride
        /// padding (index y * width + x), and the long cast keeps y * stride from overflowing int
        /// on large images.
        /// </summary>
        protected static unsafe bool[] ReadForeground(byte* source, int stride, int width, int height)
        {
            var foreground = new bool[width * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    foreground[y * width + x] = source[(long)y * stride + x] == 0;
            return foreground;
        }

        /// <summary>
        /// Uses the same packed index as ReadForeground, so the array must cover the full image
        /// width. Pixels of the target outside the area are not written.
        /// </summary>
        protected static unsafe void WriteForeground(bool[] foreground, byte* target, int stride, int width, Rectangle area)
        {
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                    target[(long)y * stride + x] = foreground[y * width + x] ? (byte)0 : (byte)255;
        }

        /// <summary>
        /// Labels the 8-connected regions of pixels whose value is <paramref name="ofForeground"/>;
        /// 0 is no region, regions count from 1. Bounding boxes and pixel counts per label.
        /// </summary>
        protected static int[] Label(bool[] foreground, int width, int height, bool ofForeground, Rectangle area, bool eightConnected,
            out List<Rectangle> bounds, out List<int> sizes)
        {
            // The labels span the whole image so callers can index them with the packed pixel
            // index; pixels outside the area stay 0.
            var labels = new int[foreground.Length];
            // Placeholders at index 0 make bounds[label] and sizes[label] line up with label
            // numbers, so the next label is always bounds.Count.
            bounds = new List<Rectangle> { Rectangle.Empty };
            sizes = new List<int> { 0 };
            // An explicit stack keeps large regions from growing the call stack.
            var open = new Stack<int>();
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    var start = y * width + x;
                    if (labels[start] != 0 || foreground[start] != ofForeground)
                        continue;
                    var label = bounds.Count;
                    int left = x, right = x, top = y, bottom = y, count = 0;
                    // Pixels are labelled when pushed, not when popped, so each pixel enters the
                    // stack at most once.
                    labels[start] = label;
                    open.Push(start);
                    while (open.Count > 0)
                    {
                        var i = open.Pop();
                        int px = i % width, py = i / width;
                        count++;
                        left = Math.Min(left, px);
                        right = Math.Max(right, px);
                        top = Math.Min(top, py);
                        bottom = Math.Max(bottom, py);
                        for (var dy = -1; dy <= 1; dy++)
                            for (var dx = -1; dx <= 1; dx++)
                            {
                                // With 4-connectivity the diagonal offsets are skipped, so two
                                // pixels touching only at a corner get different labels.
                                if (dx == 0 && dy == 0 || !eightConnected && dx != 0 && dy != 0)
                                    continue;
                                int nx = px + dx, ny = py + dy;
                                // Neighbours outside the area are not followed, so a region is cut
                                // at the area's edge.
                                if (nx < area.Left || ny < area.Top || nx >= area.Right || ny >= area.Bottom)
                                    continue;
                                var n = ny * width + nx;
                                if (labels[n] == 0 && foreground[n] == ofForeground)
                                {
                                    labels[n] = label;
                                    open.Push(n);
                                }
                            }
                    }
                    // The +1 makes Right and Bottom exclusive: a single pixel at (4,7) gives a 1 x
                    // 1 box with Right 5 and Bottom 8.
                    bounds.Add(Rectangle.FromLTRB(left, top, right + 1, bottom + 1));
                    sizes.Add(count);
                }
            return labels;
        }

        /// <summary>
        /// Both rectangles use exclusive Right and Bottom. In an area of 0,0 to 100,100, a region
        /// reaching column 99 has Right 100 and counts as touching.
        /// </summary>
        protected static bool TouchesBorder(Rectangle bounds, Rectangle area)
        {
            return bounds.Left == area.Left || bounds.Top == area.Top || bounds.Right == area.Right || bounds.Bottom == area.Bottom;
        }

        /// <summary>
        /// Writes one int per pixel contiguously, with no stride. A zero pointer means the caller
        /// wants no label image.
        /// </summary>
        protected static unsafe void StoreLabels(int[] labels, IntPtr labelImage32bpp, int width)
        {
            if (labelImage32bpp == IntPtr.Zero)
                return;
            var p = (int*)labelImage32bpp;
            for (var i = 0; i < labels.Length; i++)
                p[i] = labels[i];
        }
    }

    /// <summary>
    /// Erosion (foreground kept only where the whole structuring element is foreground) or
    /// dilation (foreground wherever the element touches foreground); pixels outside the image
    /// are left out.
    /// </summary>
    public abstract class BinaryMorphologyTask : BinaryPixelTask
    {
        /// <summary>
        /// Process reads this field on every run, so SetNewKernel changes the next run.
        /// </summary>
        private Kernel kernel;

        protected BinaryMorphologyTask(Kernel kernel)
        {
            this.kernel = kernel;
        }

        /// <summary>
        /// The replacement is a full square, so any shape set by FillCircular is lost.
        /// </summary>
        public void SetNewKernel(int size)
        {
            kernel = new Kernel(size);
        }

        protected abstract bool[] Apply(bool[] foreground, int width, int height, Rectangle area, Kernel kernel);

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            // Reads the whole image, transforms it, and writes back only the area.
            WriteForeground(Apply(ReadForeground(source, stride, width, height), width, height, area, kernel), target, stride, width, area);
        }

        protected static bool[] Morph(bool[] foreground, int width, int height, Rectangle area, Kernel kernel, bool erode)
        {
            // The clone keeps pixels outside the area unchanged. Reading only from the input makes
            // each result depend on the original image, not on neighbours already changed in this
            // pass.
            var result = (bool[])foreground.Clone();
            // For size 3 the offsets run from -1 to 1; for an even size such as 4 they run from -2
            // to 1.
            var half = kernel.Size / 2;
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    // Erosion stays true until a background pixel is found under the element, and
                    // dilation stays false until a foreground pixel is found.
                    var value = erode;
                    // The break below leaves only the kx loop; the value == erode condition here
                    // then stops the ky loop.
                    for (var ky = 0; ky < kernel.Size && value == erode; ky++)
                        for (var kx = 0; kx < kernel.Size; kx++)
                        {
                            int xx = x + kx - half, yy = y + ky - half;
                            // Off-image offsets are skipped, so at x = 0 with a 3 x 3 kernel
                            // erosion checks only the six pixels inside the image, and the image
                            // edge alone never erodes a pixel.
                            if (!kernel[kx, ky] || xx < 0 || yy < 0 || xx >= width || yy >= height)
                                continue;
                            if (foreground[yy * width + xx] != erode)
                            {
                                value = !erode;
                                break;
                            }
                        }
                    result[y * width + x] = value;
                }
            return result;
        }
    }

    public class BinaryErode : BinaryMorphologyTask
    {
        public BinaryErode() : this(new Kernel(3))
        {
        }

        public BinaryErode(Kernel kernel) : base(kernel)
        {
        }

        protected override bool[] Apply(bool[] foreground, int width, int height, Rectangle area, Kernel kernel)
        {
            return Morph(foreground, width, height, area, kernel, true);
        }
    }

    public class BinaryDilate : BinaryMorphologyTask
    {
        public BinaryDilate(int size) : this(new Kernel(size))
        {
        }

        public BinaryDilate(Kernel kernel) : base(kernel)
        {
        }

        protected override bool[] Apply(bool[] foreground, int width, int height, Rectangle area, Kernel kernel)
        {
            return Morph(foreground, width, height, area, kernel, false);
        }
    }

    /// <summary>
    /// Erosion, then dilation.
    /// </summary>
    public class BinaryOpening : BinaryMorphologyTask
    {
        public BinaryOpening() : this(new Kernel(3))
        {
        }

        public BinaryOpening(Kernel kernel) : base(kernel)
        {
        }

        protected override bool[] Apply(bool[] foreground, int width, int height, Rectangle area, Kernel kernel)
        {
            // Erosion first removes foreground smaller than the element, and dilation then grows
            // the remaining objects back.
            return Morph(Morph(foreground, width, height, area, kernel, true), width, height, area, kernel, false);
        }
    }

    /// <summary>
    /// Dilation, then erosion.
    /// </summary>
    public class BinaryClosing : BinaryMorphologyTask
    {
        public BinaryClosing(Kernel kernel) : base(kernel)
        {
        }

        protected override bool[] Apply(bool[] foreground, int width, int height, Rectangle area, Kernel kernel)
        {
            // Dilation first closes background gaps smaller than the element, and erosion then
            // shrinks the objects back.
            return Morph(Morph(foreground, width, height, area, kernel, false), width, height, area, kernel, true);
        }
    }

    /// <summary>
    /// Erosion with the shaped structuring element in place of the square kernel of the same size.
    /// </summary>
    public class BinaryErodeSE : BinaryErode
    {
        public BinaryErodeSE(Kernel structuringElement, Kernel kernel) : base(structuringElement)
        {
        }
    }

    public class BinaryDilateSE : BinaryDilate
    {
        public BinaryDilateSE(Kernel structuringElement, Kernel kernel) : base(structuringElement)
        {
        }
    }

    public class BinaryOpeningSE : BinaryOpening
    {
        public BinaryOpeningSE(Kernel structuringElement, Kernel kernel) : base(structuringElement)
        {
        }
    }

    public class BinaryClosingSE : BinaryClosing
    {
        public BinaryClosingSE(Kernel structuringElement, Kernel kernel) : base(structuringElement)
        {
        }
    }

    public class BinaryInvert : BinaryPixelTask
    {
        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            // Inverts the raw grey value without thresholding: 0 becomes 255 and 100 becomes 155.
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                    target[(long)y * stride + x] = (byte)(255 - source[(long)y * stride + x]);
        }
    }

    /// <summary>
    /// Keeps the foreground pixels that have a background (or outside) neighbour among their 8
    /// neighbours.
    /// </summary>
    public class BinaryContour : BinaryPixelTask
    {
        /// <summary>
        /// Overridden to false by BinaryContourSimple, which skips the diagonal offsets.
        /// </summary>
        protected virtual bool EightNeighbours => true;

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            var contour = new bool[foreground.Length];
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    if (!foreground[y * width + x])
                        continue;
                    for (var dy = -1; dy <= 1; dy++)
                        for (var dx = -1; dx <= 1; dx++)
                        {
                            if (dx == 0 && dy == 0 || !EightNeighbours && dx != 0 && dy != 0)
                                continue;
                            int nx = x + dx, ny = y + dy;
                            // Neighbours are checked against the whole image, not the area, so a
                            // pixel on the area's edge is contour only if a real neighbour is
                            // background; only the image edge counts as background.
                            if (nx < 0 || ny < 0 || nx >= width || ny >= height || !foreground[ny * width + nx])
                                contour[y * width + x] = true;
                        }
                }
            WriteForeground(contour, target, stride, width, area);
        }
    }

    /// <summary>
    /// As <see cref="BinaryContour"/> with the 4 direct neighbours only.
    /// </summary>
    public class BinaryContourSimple : BinaryContour
    {
        protected override bool EightNeighbours => false;
    }

    /// <summary>
    /// Fills the 4-connected background area around the point with foreground.
    /// </summary>
    public class BinaryFill : BinaryPixelTask
    {
        private readonly Point point;

        public BinaryFill(Point point)
        {
            this.point = point;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            // If the point is outside the area or already foreground, the method returns without
            // writing the target.
            if (!area.Contains(point) || foreground[point.Y * width + point.X])
                return;
            // The point is background inside the area here, so its label is non-zero and the fill
            // covers exactly its 4-connected background region within the area.
            var labels = Label(foreground, width, height, false, area, false, out _, out _);
            var seed = labels[point.Y * width + point.X];
            for (var i = 0; i < labels.Length; i++)
                foreground[i] |= labels[i] == seed;
            WriteForeground(foreground, target, stride, width, area);
        }
    }

    /// <summary>
    /// Turns the 4-connected area of the point's value into the other value.
    /// </summary>
    public class BinaryFloodFill : BinaryPixelTask
    {
        private readonly Point point;

        public BinaryFloodFill(Point point)
        {
            this.point = point;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            if (!area.Contains(point))
                return;
            // Since the point lies inside the area, its label is non-zero, whichever value the
            // point has.
            var value = foreground[point.Y * width + point.X];
            var labels = Label(foreground, width, height, value, area, false, out _, out _);
            var seed = labels[point.Y * width + point.X];
            for (var i = 0; i < labels.Length; i++)
                if (labels[i] == seed)
                    foreground[i] = !value;
            WriteForeground(foreground, target, stride, width, area);
        }
    }

    /// <summary>
    /// Fills the background connected to the border of the area with foreground, so only
    /// enclosed holes stay background. The 8 bit scratch image marks the filled pixels.
    /// </summary>
    public class BinaryFillOuter : BinaryPixelTask
    {
        private readonly IntPtr scratch;

        public BinaryFillOuter(IntPtr scratch)
        {
            this.scratch = scratch;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            // Background regions are labelled with 4-connectivity; their boxes decide which ones
            // reach the area's border.
            var labels = Label(foreground, width, height, false, area, false, out var bounds, out _);
            var mark = (byte*)scratch;
            for (var i = 0; i < labels.Length; i++)
            {
                // Label 0 means foreground or outside the area, which is never treated as outer.
                var outer = labels[i] != 0 && TouchesBorder(bounds[labels[i]], area);
                // The scratch image is written for every pixel of the image, with the source
                // stride: 0 where the fill happened and 255 elsewhere, including outside the area.
                mark[(long)(i / width) * stride + i % width] = outer ? (byte)0 : (byte)255;
                foreground[i] |= outer;
            }
            WriteForeground(foreground, target, stride, width, area);
        }
    }

    /// <summary>
    /// Keeps the largest 8-connected foreground object; the 32 bit image gets the labels.
    /// </summary>
    public class BinaryGetBiggestConnectedComponent : BinaryPixelTask
    {
        private readonly IntPtr labelImage32bpp;

        public BinaryGetBiggestConnectedComponent(IntPtr labelImage32bpp)
        {
            this.labelImage32bpp = labelImage32bpp;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            var labels = Label(foreground, width, height, true, area, true, out _, out var sizes);
            StoreLabels(labels, labelImage32bpp, width);
            // IndexOf returns the first maximum, so on a tie the lowest label wins, the region
            // whose first pixel comes first in row order. Without foreground, sizes holds only the
            // 0 placeholder, biggest is 0, and the l != 0 test leaves the whole area background.
            var biggest = sizes.IndexOf(sizes.Max());
            WriteForeground(labels.Select(l => l != 0 && l == biggest).ToArray(), target, stride, width, area);
        }
    }

    /// <summary>
    /// Keeps the 8-connected foreground objects that touch the border of the area.
    /// </summary>
    public class BinaryGetBoundaryComponents : BinaryPixelTask
    {
        private readonly IntPtr labelImage32bpp;

        public BinaryGetBoundaryComponents(IntPtr labelImage32bpp)
        {
            this.labelImage32bpp = labelImage32bpp;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            var labels = Label(foreground, width, height, true, area, true, out var bounds, out _);
            StoreLabels(labels, labelImage32bpp, width);
            // The l != 0 guard is needed because bounds[0] is Rectangle.Empty, which TouchesBorder
            // would report as touching an area whose Left or Top is 0.
            WriteForeground(labels.Select(l => l != 0 && TouchesBorder(bounds[l], area)).ToArray(), target, stride, width, area);
        }
    }

    /// <summary>
    /// Keeps the 8-connected foreground objects that do not touch the border of the area; the
    /// 8 bit scratch image gets the kept pixels.
    /// </summary>
    public class BinaryGetSeparatedComponents : BinaryPixelTask
    {
        private readonly IntPtr scratch;

        public BinaryGetSeparatedComponents(IntPtr scratch)
        {
            this.scratch = scratch;
        }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            var labels = Label(foreground, width, height, true, area, true, out var bounds, out _);
            var kept = labels.Select(l => l != 0 && !TouchesBorder(bounds[l], area)).ToArray();
            // The scratch image is written with the source's stride, inside the area only.
            WriteForeground(kept, (byte*)scratch, stride, width, area);
            WriteForeground(kept, target, stride, width, area);
        }
    }

    /// <summary>
    /// Label extraction of the zone editor: the regions between the contours (with
    /// <see cref="Inverted"/>, else the contour objects themselves) become foreground, except the
    /// one holding <see cref="Seed"/>, those touching the border when
    /// <see cref="CheckAllContourPixel"/> is set, and those smaller than <see cref="MinimumSize"/>
    /// (in width or height, or in both when <see cref="IsExclusionCriterionWidthOrHeight"/> is
    /// false). <see cref="LabelImage32bpp"/> gets the region labels.
    /// </summary>
    public class BinaryGetSeparatedComponents32 : BinaryPixelTask
    {
        public bool Inverted { get; set; }

        public IntPtr LabelImage32bpp { get; set; }

        public Point Seed { get; set; }

        public bool CheckAllContourPixel { get; set; }

        /// <summary>
        /// True means a region is small when either side is below MinimumSize; false means it is
        /// small only when both sides are.
        /// </summary>
        public bool IsExclusionCriterionWidthOrHeight { get; set; } = true;

        public int MinimumSize { get; set; }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var foreground = ReadForeground(source, stride, width, height);
            // When Inverted, background regions are labelled with 4-connectivity; otherwise
            // foreground objects are labelled with 8-connectivity.
            var labels = Label(foreground, width, height, !Inverted, area, !Inverted, out var bounds, out _);
            StoreLabels(labels, LabelImage32bpp, width);
            // A seed outside the area gives 0, and so does a seed on a pixel of the unlabelled
            // value; label 0 is never kept anyway.
            var seed = area.Contains(Seed) ? labels[Seed.Y * width + Seed.X] : 0;
            var keep = bounds.Select((b, l) =>
            {
                // With MinimumSize 5, a 3 x 10 box is small in width-or-height mode and is
                // dropped, but in both-sides mode it is kept.
                var small = IsExclusionCriterionWidthOrHeight ? b.Width < MinimumSize || b.Height < MinimumSize : b.Width < MinimumSize && b.Height < MinimumSize;
                return l != 0 && l != seed && !small && !(CheckAllContourPixel && TouchesBorder(b, area));
            }).ToArray();
            // keep is indexed by label, since Select passes each box's list index as l.
            WriteForeground(labels.Select(l => keep[l]).ToArray(), target, stride, width, area);
        }
    }

    /// <summary>
    /// Thinning after Stentiford: four templates remove edge pixels that are not line ends and
    /// whose removal keeps the object connected, until nothing changes.
    /// </summary>
    public class BinaryThinningStentiford : BinaryPixelTask
    {
        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var f = ReadForeground(source, stride, width, height);
            // Pixels outside the image read as background.
            bool At(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && f[y * width + x];
            // Template: the pixel (dx1, dy1) must be background and (dx2, dy2) foreground.
            int[,] templates = { { 0, -1, 0, 1 }, { -1, 0, 1, 0 }, { 0, 1, 0, -1 }, { 1, 0, -1, 0 } };
            bool changed;
            do
            {
                changed = false;
                for (var t = 0; t < 4; t++)
                {
                    // Removals are collected and applied only after the scan, so every decision in
                    // one template pass sees the same image.
                    var remove = new List<int>();
                    for (var y = area.Top; y < area.Bottom; y++)
                        for (var x = area.Left; x < area.Right; x++)
                        {
                            // Template 0, for example, needs the pixel above to be background and
                            // the one below to be foreground, which selects pixels on an object's
                            // top edge.
                            if (!At(x, y) || At(x + templates[t, 0], y + templates[t, 1]) || !At(x + templates[t, 2], y + templates[t, 3]))
                                continue;
                            var neighbours = 0;
                            for (var dy = -1; dy <= 1; dy++)
                                for (var dx = -1; dx <= 1; dx++)
                                    neighbours += (dx != 0 || dy != 0) && At(x + dx, y + dy) ? 1 : 0;
                            // More than one neighbour spares line ends and isolated pixels, and a
                            // connectivity number of 1 ensures the removal does not split the
                            // object.
                            if (neighbours > 1 && Connectivity(At, x, y) == 1)
                                remove.Add(y * width + x);
                        }
                    remove.ForEach(i => f[i] = false);
                    changed |= remove.Count > 0;
                }
            }
            while (changed);
            WriteForeground(f, target, stride, width, area);
        }

        /// <summary>
        /// Yokoi's 8-connectivity number of the pixel.
        /// </summary>
        private static int Connectivity(Func<int, int, bool> at, int x, int y)
        {
            // The neighbours run counterclockwise from east; y grows downward, so dy -1 is the row
            // above.
            int[] dx = { 1, 1, 0, -1, -1, -1, 0, 1 }, dy = { 0, -1, -1, -1, 0, 1, 1, 1 };
            // N is 1 for background, the complement form; k % 8 wraps k + 2 at k = 6 back to east.
            int N(int k) => at(x + dx[k % 8], y + dy[k % 8]) ? 0 : 1;
            var sum = 0;
            // For a pixel with foreground only east and west, the terms at k = 0 and k = 4 are 0,
            // and those at k = 2 and k = 6 are 1 each. The sum of 2 means removal would split the
            // line, so the pixel stays.
            for (var k = 0; k < 8; k += 2)
                sum += N(k) - N(k) * N(k + 1) * N(k + 2);
            return sum;
        }
    }

    /// <summary>
    /// Thinning by hit-or-miss with the eight rotations of the two Golay L elements, until
    /// nothing changes.
    /// </summary>
    public class BinaryThinningWithStructuringElements : BinaryPixelTask
    {
        // 3 x 3 elements row by row: 1 foreground, 0 background, -1 either.
        private static readonly int[][] Elements =
        {
            new[] { 0, 0, 0, -1, 1, -1, 1, 1, 1 },
            new[] { -1, 0, 0, 1, 1, 0, -1, 1, -1 }
        };

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var f = ReadForeground(source, stride, width, height);
            // Each of the two elements appears in four quarter-turn rotations, eight in all,
            // applied in that order within every pass.
            var elements = Elements.SelectMany(e => Enumerable.Range(0, 4).Select(r => Rotate(e, r))).ToList();
            bool changed;
            do
            {
                changed = false;
                foreach (var e in elements)
                {
                    var remove = new List<int>();
                    // The outermost row and column of the image are skipped so the 3 x 3 window
                    // stays inside the array.
                    for (var y = Math.Max(1, area.Top); y < Math.Min(height - 1, area.Bottom); y++)
                        for (var x = Math.Max(1, area.Left); x < Math.Min(width - 1, area.Right); x++)
                        {
                            var hit = true;
                            for (var k = 0; k < 9 && hit; k++)
                                hit = e[k] < 0 || f[(y + k / 3 - 1) * width + x + k % 3 - 1] == (e[k] == 1);
                            if (hit)
                                remove.Add(y * width + x);
                        }
                    // Applying removals after the scan keeps each element's pass working on one
                    // unchanged image.
                    remove.ForEach(i => f[i] = false);
                    changed |= remove.Count > 0;
                }
            }
            while (changed);
            WriteForeground(f, target, stride, width, area);
        }

        private static int[] Rotate(int[] element, int quarterTurns)
        {
            var result = element;
            for (var r = 0; r < quarterTurns; r++)
                result = Enumerable.Range(0, 9).Select(k => result[(2 - k % 3) * 3 + k / 3]).ToArray();
            return result;
        }
    }

    /// <summary>
    /// Marks foreground pixels whose neighbourhood of <see cref="KernelSize"/> holds an elongated
    /// set of foreground pixels: the larger eigenvalue of their coordinate covariance is at
    /// least ten times the smaller one.
    /// </summary>
    public class BinaryLineDetectionEigenValue : BinaryPixelTask
    {
        public BinaryLineDetectionEigenValue(int width, int height)
        {
        }

        /// <summary>
        /// The default of 11 gives half 5, an 11 x 11 window around each pixel.
        /// </summary>
        public int KernelSize { get; set; } = 11;

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var f = ReadForeground(source, stride, width, height);
            var line = new bool[f.Length];
            var half = KernelSize / 2;
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    if (!f[y * width + x])
                        continue;
                    double n = 0, sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
                    // The window is clipped at the image edges, not the area's, so objects outside
                    // the area still count.
                    for (var yy = Math.Max(0, y - half); yy <= Math.Min(height - 1, y + half); yy++)
                        for (var xx = Math.Max(0, x - half); xx <= Math.Min(width - 1, x + half); xx++)
                            if (f[yy * width + xx])
                            {
                                n++;
                                sx += xx;
                                sy += yy;
                                sxx += xx * xx;
                                syy += yy * yy;
                                sxy += xx * yy;
                            }
                    // These are population covariances of the coordinates. n is at least 1,
                    // because the centre pixel is foreground, so the divisions are defined.
                    double cxx = sxx / n - sx * sx / (n * n), cyy = syy / n - sy * sy / (n * n), cxy = sxy / n - sx * sy / (n * n);
                    var root = Math.Sqrt((cxx - cyy) * (cxx - cyy) / 4 + cxy * cxy);
                    // These are the closed-form eigenvalues of the symmetric 2 x 2 covariance
                    // matrix: the mean of the diagonal plus or minus root.
                    double large = (cxx + cyy) / 2 + root, small = (cxx + cyy) / 2 - root;
                    // Eleven pixels in a horizontal row give cxx 10 and cyy and cxy 0, so large is
                    // 10 and small 0: a line. A full 3 x 3 block gives equal eigenvalues of 2/3
                    // and is not a line. The 1e-9 floor keeps a zero small eigenvalue from
                    // accepting any large one, and n > 2 rejects pairs and single pixels.
                    line[y * width + x] = n > 2 && large >= 10 * Math.Max(small, 1e-9);
                }
            WriteForeground(line, target, stride, width, area);
        }
    }

    /// <summary>
    /// Finds the ends of one pixel wide lines: foreground pixels with exactly one foreground
    /// neighbour. The image is not changed.
    /// </summary>
    public class BinaryFindEndPoints : BinaryPixelTask
    {
        /// <summary>
        /// The list is cleared at the start of each run, so it holds only the latest result.
        /// </summary>
        public List<Point> PointsFound { get; } = new List<Point>();

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var f = ReadForeground(source, stride, width, height);
            PointsFound.Clear();
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    if (!f[y * width + x])
                        continue;
                    var neighbours = 0;
                    // The neighbourhood is clipped at the image edge, where pixels have fewer
                    // neighbours.
                    for (var yy = Math.Max(0, y - 1); yy <= Math.Min(height - 1, y + 1); yy++)
                        for (var xx = Math.Max(0, x - 1); xx <= Math.Min(width - 1, x + 1); xx++)
                            neighbours += (xx != x || yy != y) && f[yy * width + xx] ? 1 : 0;
                    // Exactly one neighbour excludes isolated pixels (0) and line interiors (2 or
                    // more).
                    if (neighbours == 1)
                        PointsFound.Add(new Point(x, y));
                }
        }
    }

    /// <summary>
    /// A run of consecutive free lines: the last line and how many there are.
    /// </summary>
    public class Match
    {
        /// <summary>
        /// The row y or column x of the run's last line.
        /// </summary>
        public int FinalPosition { get; set; }

        public int NumberOfConsecutiveMatches { get; set; }
    }

    /// <summary>
    /// Finds passages through the contours: rows (horizontal) and columns (vertical) of which at
    /// least <see cref="MinimumQualityPercentage"/> (a fraction) is background, grouped into runs.
    /// The target is not used.
    /// </summary>
    public class BinaryContinuousLineDetector : BinaryPixelTask
    {
        /// <summary>
        /// With 0.9 and an area 200 wide, a row is free when at least 180 of its pixels are
        /// background; 0 makes every line free.
        /// </summary>
        public double MinimumQualityPercentage { get; set; }

        public List<Match> HorizontalMatches { get; } = new List<Match>();

        public List<Match> VerticalMatches { get; } = new List<Match>();

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var f = ReadForeground(source, stride, width, height);
            // A row counts as free when enough of its background pixels fall within the area's
            // columns; columns below are checked the same way over the area's rows.
            Runs(HorizontalMatches, area.Top, area.Bottom, y => Enumerable.Range(area.Left, area.Width).Count(x => !f[y * width + x]) >= MinimumQualityPercentage * area.Width);
            Runs(VerticalMatches, area.Left, area.Right, x => Enumerable.Range(area.Top, area.Height).Count(y => !f[y * width + x]) >= MinimumQualityPercentage * area.Height);
        }

        /// <summary>
        /// Groups consecutive free lines into Match runs and replaces the previous contents of the
        /// list.
        /// </summary>
        private static void Runs(List<Match> matches, int from, int to, Func<int, bool> free)
        {
            matches.Clear();
            Match current = null;
            for (var i = from; i < to; i++)
            {
                if (!free(i))
                {
                    // A line that is not free ends the current run, so the next free line starts a
                    // new Match.
                    current = null;
                    continue;
                }
                if (current == null)
                    matches.Add(current = new Match());
                // Updated on every free line, so it ends as the last line of the run.
                current.FinalPosition = i;
                current.NumberOfConsecutiveMatches++;
            }
        }
    }
}
