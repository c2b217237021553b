/*
 * Builds the visible comparison of a reference image and a composited PDF render into a
 * caller-supplied WpfImage, and can mark pixels that differ. Merge sizes three reused mask buffers
 * and wraps all images in ImagePointer. It then runs CreateDiffMask8bpp and the optional erosion
 * and dilation, and finally one of three drawing paths: a plain copy when there is no composite,
 * ApplyDiffMask8bpp with defects, or ApplyDiffMask8bppWithoutDefects. Both Apply methods draw only
 * inside the intersection rectangle and then fill the surrounding bands with
 * DrawOutsidePdf_optimized. Merge stores the settings field, and the later steps read it from
 * there.
 */
using ImagingCore;
using Brilato.Core.ImageProcessing;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading.Tasks;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.PdfValidation.BitmapMerge
{
    public class BitmapMergeDifferenceMarker
    {
        /// <summary>
        /// Both are kept as fields so one instance serves every Merge call. Merge runs
        /// erosionTaskUnmanaged first and feeds its output to dilationTaskUnmanaged.
        /// </summary>
        private BinaryMorphology erosionTaskUnmanaged = new BinaryMorphology();
        private BinaryMorphology dilationTaskUnmanaged = new BinaryMorphology();
        private PdfComparisonInspectionSettings settings;
        /// <summary>
        /// Mask buffers reused across calls. A value of 0 marks a defect pixel, and 255 is the
        /// cleared state set by CreateBufferIfRequired.
        /// </summary>
        private Image defects;
        private Image defectsEroded;
        private Image defectsDilated;

        unsafe public void Merge(Image referenceImage, Image pdfComposite, WpfImage destImage, Rectangle intersection, PdfComparisonInspectionSettings settings, bool doShowDefects, out Image defectMask)
        {
            // This stays null unless a composite exists and defects are shown, so callers must
            // check it. The Image handed out is this instance's own buffer, which the next Merge
            // clears or disposes.
            defectMask = null;
            this.settings = settings;

            Size size = new Size(referenceImage.Width, referenceImage.Height);

            int erosionSize = settings.ErosionSizeInPixel;
            // All three buffers are prepared even when defects are hidden, so their size always
            // follows the reference image.
            CreateBufferIfRequired(ref defects, size);
            CreateBufferIfRequired(ref defectsEroded, size);
            CreateBufferIfRequired(ref defectsDilated, size);
            // Defects are computed only when they are requested, a composite exists and inspection
            // is enabled. The morphology step also needs a positive ErosionSizeInPixel; for
            // example, an ErosionSizeInPixel of 0 leaves the raw mask from CreateDiffMask8bpp as
            // the drawn result.
            doShowDefects = doShowDefects && pdfComposite != null;
            doShowDefects = doShowDefects && settings.InspectionEnabled;
            bool morphologic = doShowDefects && settings.ErosionSizeInPixel > 0;

            // The wrappers are disposed at the end of the block. The optional ones are null when
            // not needed, which a using statement accepts.
            using (ImagePointer reference = new ImagePointer(referenceImage))
            using (ImagePointer composite = pdfComposite != null ? new ImagePointer(pdfComposite) : null)
            using (ImagePointer defects = doShowDefects ? new ImagePointer(this.defects) : null)
            using (ImagePointer dest = new ImagePointer(destImage))
            using (ImagePointer defectsEroded = doShowDefects ? new ImagePointer(this.defectsEroded) : null)
            using (ImagePointer defectsDilated = doShowDefects ? new ImagePointer(this.defectsDilated) : null)
            {
                if (doShowDefects)
                {
                    CreateDiffMask8bpp(reference, composite, defects, size);
                    if (morphologic)
                    {
                        // The erosion reads defects and writes defectsEroded, and the dilation
                        // then reads defectsEroded and writes defectsDilated, both with a square
                        // window of erosionSize pixels. The stride of defects is passed for both
                        // sources because all three buffers share the reference size.
                        erosionTaskUnmanaged.Process((byte*)defects.Pointer, defects.ImageStride, new Size(size.Width, size.Height), new Rectangle(0, 0, size.Width, size.Height), (byte*)defectsEroded.Pointer, new Size(erosionSize, erosionSize), 255, 0);
                        dilationTaskUnmanaged.Process((byte*)defectsEroded.Pointer, defects.ImageStride, new Size(size.Width, size.Height), new Rectangle(0, 0, size.Width, size.Height), (byte*)defectsDilated.Pointer, new Size(erosionSize, erosionSize), 0, 255);
                    }
                }

                if (pdfComposite == null)
                {
                    // Without a composite, the reference bytes are copied as one block of stride
                    // times height, so dest must have the same size and layout as the reference.
                    ImageTask.CopyImageData(reference.Pointer, dest.Pointer, reference.ImageStride * size.Height);
                }
                else if (doShowDefects)
                {
                    // When morphology ran, its output replaces the raw mask both for drawing and
                    // for the mask handed back to the caller.
                    ImagePointer currentDefectMask = morphologic ? defectsDilated : defects;
                    defectMask = morphologic ? this.defectsDilated : this.defects;
                    ApplyDiffMask8bpp(reference, composite, currentDefectMask, dest, intersection, size, settings.ErrorsOnWhite);
                }
                else
                {
                    ApplyDiffMask8bppWithoutDefects(reference, composite, dest, intersection, size, settings.ErrorsOnWhite);
                }
            }
        }

        /// <summary>
        /// A buffer of matching size is reused and cleared to 255; otherwise the old one is
        /// disposed and a new one is allocated. The clear matters because CreateDiffMask8bpp only
        /// ever writes 0 and never resets pixels that no longer differ.
        /// </summary>
        private void CreateBufferIfRequired(ref Image input, Size size)
        {
            bool createNew = true;
            if (input != null)
            {
                if (input.Width != size.Width || input.Height != size.Height)
                {
                    input.Dispose();
                }
                else
                {
                    input.Clear(255);
                    createNew = false;
                }
            }

            if (createNew)
            { 
                input = new Image(size.Width, size.Height, true, "", true, true);
            }
        }


        /// <summary>
        /// Sets a mask pixel to 0 where the reference and the composite differ beyond the
        /// tolerances, and leaves it untouched otherwise. Rows run in parallel, and each row
        /// computes its own start pointers from its index and the image strides, so rows share no
        /// pointer state. Bytes 0 to 2 of a pixel are colour channels, with byte 2 passed as red to
        /// PerceptiveGrey, and byte 3 of the composite is read as its alpha.
        /// </summary>
        public unsafe void CreateDiffMask8bpp(ImagePointer reference, ImagePointer pdfComposite, ImagePointer difference, Size size)
        {
            int height = size.Height;
            int width = size.Width;
            int refStride = reference.ImageStride - width;
            int refBpp = reference.BytesPerPixel;
            int pdfComStride = pdfComposite.ImageStride - width;
            int pdfComBpp = pdfComposite.BytesPerPixel;
            int difStride = difference.ImageStride - width;
            int difBpp = difference.BytesPerPixel;
            bool compareGray = settings.CompareGrey;

            // Built once per call. Its constructor fills a 256 by 256 table, so each per-pixel
            // test is a single lookup.
            ErrorDetection detect = new ErrorDetection(settings);

            if (compareGray)
            {
                Parallel.For(0, height, (y) => {
                    byte* refPtr = reference.GetLocationPointer(new Point()) + y * reference.ImageStride;
                    byte* pdfComPtr = pdfComposite.GetLocationPointer(new Point()) + y * pdfComposite.ImageStride;
                    byte* difPtr = difference.GetLocationPointer(new Point()) + y * difference.ImageStride;

                    for (int x = 0; x < width; ++x)
                    {
                        //Compare with background, if pixels are transparent don't compare
                        if ((!settings.IgnoreGaps) || (pdfComPtr[3] != 0))
                        {
                            // Both pixels are first reduced to one grey value, so only a
                            // difference in brightness counts.
                            if (detect.m_HasErrorLUT[(byte)PerceptiveGrey(refPtr[2], refPtr[1], *refPtr), (byte)PerceptiveGrey(pdfComPtr[2], pdfComPtr[1], *pdfComPtr)])
                            {
                                *difPtr = 0;
                            }
                        }

                        refPtr += refBpp;
                        pdfComPtr += pdfComBpp;
                        difPtr += difBpp;
                    }
                });
            }
            else
            {
                Parallel.For(0, height, (y) => {
                    byte* refPtr = reference.GetLocationPointer(new Point()) + y * reference.ImageStride;
                    byte* pdfComPtr = pdfComposite.GetLocationPointer(new Point()) + y * pdfComposite.ImageStride;
                    byte* difPtr = difference.GetLocationPointer(new Point()) + y * difference.ImageStride;

                    for (int x = 0; x < width; ++x)
                    {
                        //Compare with background, if pixels are transparent don't compare
                        if ((!settings.IgnoreGaps) || (pdfComPtr[3] != 0))
                        {
                            // A pixel is a defect if any one of its three channels differs beyond
                            // the threshold.
                            if (detect.m_HasErrorLUT[*refPtr, *pdfComPtr] ||
                                detect.m_HasErrorLUT[refPtr[1], pdfComPtr[1]] ||
                                detect.m_HasErrorLUT[refPtr[2], pdfComPtr[2]])
                            {
                                *difPtr = 0;
                            }
                        }

                        refPtr += refBpp;
                        pdfComPtr += pdfComBpp;
                        difPtr += difBpp;
                    }
                });
            }
        }

        /// <summary>
        /// Draws the overlay without defect marks inside the intersection, then draws the bands
        /// outside it.
        /// </summary>
        unsafe public void ApplyDiffMask8bppWithoutDefects(ImagePointer reference, ImagePointer pdfComposite, ImagePointer destination, Rectangle intersection, Size size, bool onWhite)
        {
            // The line strides assume 4 bytes per pixel. For example, width 1000 with intersection
            // Left 100 and Right 900 gives (100 + 1000 - 900) * 4 = 800, plus 800 * 4 = 3200,
            // which is 4000 bytes, one full row of 1000 pixels.
            int refStride = (intersection.Left + size.Width - intersection.Right) * 4;

            int pdfComStride = refStride;

            double alpha = settings.SelectedOpacity;
            double transparency = 1 - alpha;
            Color background = Color.FromArgb(-1);

            int pdfLineStride = pdfComStride + (intersection.Right - intersection.Left) * pdfComposite.BytesPerPixel;
            int referenceLineStride = refStride + (intersection.Right - intersection.Left) * reference.BytesPerPixel;
            int destLineStride = refStride + (intersection.Right - intersection.Left) * destination.BytesPerPixel;

            int intersectionHeight = intersection.Bottom - intersection.Top;

            // An empty or inverted intersection draws nothing at all, including the outside bands.
            if (intersectionHeight < 1)
            {
                return;
            }

            if (onWhite)
            {
                // In this mode the composite is not read, and the reference is faded toward white.
                // With alpha 0.4, a reference byte of 100 becomes 102 + 100 * 0.6 = 162.
                double Alphax255 = 255.0 * alpha;
                //if not against PDF but to the right of pdf (no white line, but if we draw errors use the ones at left to draw there too)
                //if transparency is not 100%, mix with white instead of showing black
                Parallel.ForEach(Partitioner.Create(0, intersectionHeight), (range, loopState) =>
                {
                    // Partitioner hands out contiguous ranges of lines. Each range starts its
                    // pointers Item1 lines below the intersection's top and then advances them by
                    // one line stride per line.
                    byte* referenceLine = reference.GetLocationPointer(intersection.Location) + range.Item1 * referenceLineStride;
                    byte* outputLine = destination.GetLocationPointer(intersection.Location) + range.Item1 * destLineStride;
                    for (int line = range.Item1; line < range.Item2; ++line)
                    {
                        byte* refPtr = referenceLine;
                        referenceLine += referenceLineStride;
                        byte* dstPtr = outputLine;
                        outputLine += destLineStride;
                        for (int x = intersection.Left; x < intersection.Right; ++x)
                        {
                            *dstPtr++ = (byte)(Alphax255 + *refPtr++ * transparency);
                            *dstPtr++ = (byte)(Alphax255 + *refPtr++ * transparency);
                            *dstPtr++ = (byte)(Alphax255 + *refPtr++ * transparency);
                            *dstPtr++ = 255;
                            // Skips the reference's fourth byte; the output's fourth byte was
                            // already written as 255.
                            ++refPtr;
                        }
                    }
                });
            }
            else
            {
                //not on white -> simply draw overlay
                Parallel.ForEach(Partitioner.Create(0, intersectionHeight), (range, loopState) =>
                {
                    byte* pdfLine = pdfComposite.GetLocationPointer(intersection.Location) + range.Item1 * pdfLineStride;
                    byte* referenceLine = reference.GetLocationPointer(intersection.Location) + range.Item1 * referenceLineStride;
                    byte* outputLine = destination.GetLocationPointer(intersection.Location) + range.Item1 * destLineStride;

                    for (int line = range.Item1; line < range.Item2; ++line)
                    {
                        byte* pdfLineStart = pdfLine;
                        pdfLine += pdfLineStride;
                        byte* refLineStart = referenceLine;
                        referenceLine += referenceLineStride;
                        byte* dstLineStart = outputLine;
                        outputLine += destLineStride;

                        byte* pdfPtr = pdfLineStart;
                        byte* refPtr = refLineStart;
                        byte* dstPtr = dstLineStart;
                        // For each pixel, a gap (alpha 0 with IgnoreGaps) copies the reference
                        // pixel unchanged. Otherwise each colour byte is pdf * alpha + reference *
                        // (1 - alpha), and the fourth byte is set to 255; for example, alpha 0.4
                        // with pdf 200 and reference 100 gives 80 + 60 = 140.
                        for (int x = intersection.Left; x < intersection.Right; ++x)
                        {
                            //pdfComposite's alpha channel is 0 -> gap in the PDF -> don't see anything #23217
                            if (settings.IgnoreGaps && (pdfPtr[3] == 0))
                            {
                                *((uint*)dstPtr) = *((uint*)refPtr);
                                dstPtr += 4;
                                refPtr += 4;
                                pdfPtr += 4;
                            }
                            else
                            {
                                *dstPtr++ = (byte)(*pdfPtr++ * alpha + *refPtr++ * transparency);
                                *dstPtr++ = (byte)(*pdfPtr++ * alpha + *refPtr++ * transparency);
                                *dstPtr++ = (byte)(*pdfPtr++ * alpha + *refPtr++ * transparency);
                                *dstPtr++ = 255;
                                ++pdfPtr;
                                ++refPtr;
                            }
                        }
                    }
                });
            }

            // Runs after the intersection is drawn and only touches pixels outside it.
            DrawOutsidePdf_optimized(reference, destination, intersection, size, onWhite, alpha, transparency);
        }

        /// <summary>
        /// Draws the same picture as ApplyDiffMask8bppWithoutDefects, except that pixels whose mask
        /// byte is 0 are painted with DefectMaskColor. The defect colour takes precedence over both
        /// the gap test and the blend.
        /// </summary>
        unsafe public void ApplyDiffMask8bpp(ImagePointer reference, ImagePointer pdfComposite, ImagePointer defects, ImagePointer destination, Rectangle intersection, Size size, bool onWhite)
        {
            int defectColor = settings.DefectMaskColor.ToArgb();

            int foregroundIntersectionWidth = intersection.Left + size.Width - intersection.Right;
            int pdfComStride = foregroundIntersectionWidth * 4;
            int refStride = foregroundIntersectionWidth * 4;
            // The mask's line stride uses its own row padding and its own pixel size. With width
            // 1000, intersection Left 100 and Right 900, and 1 byte per mask pixel, 200 +
            // (ImageStride - 1000) + 800 gives exactly the mask's ImageStride.
            int diffStride = foregroundIntersectionWidth + (defects.ImageStride - size.Width);
            int destStride = foregroundIntersectionWidth * 4;

            double alpha = settings.SelectedOpacity;
            double transparency = 1 - alpha;
            Color background = Color.FromArgb(-1);

            int pdfLineStride = pdfComStride + (intersection.Right - intersection.Left) * pdfComposite.BytesPerPixel;
            int referenceLineStride = refStride + (intersection.Right - intersection.Left) * reference.BytesPerPixel;
            int destLineStride = destStride + (intersection.Right - intersection.Left) * destination.BytesPerPixel;
            int diffLineStride = diffStride + (intersection.Right - intersection.Left) * defects.BytesPerPixel;

            int intersectionHeight = intersection.Bottom - intersection.Top;

            if (intersectionHeight < 1)
            {
                return;
            }

            if (onWhite)
            {
                double Alphax255 = 255.0 * alpha;

                //if not against PDF but to the right of pdf (no white line, but if we draw errors use the ones at left to draw there too)
                //if transparency is not 100%, mix with white instead of showing black
                Parallel.For(0, intersectionHeight, (y) => {
                    // Each row starts from its index times the line strides, so the parallel rows
                    // share no pointer state.
                    byte* referenceLine = reference.GetLocationPointer(intersection.Location) + y * referenceLineStride;
                    byte* outputLine = destination.GetLocationPointer(intersection.Location) + y * destLineStride;
                    byte* diffLine = defects.GetLocationPointer(intersection.Location) + y * diffLineStride;

                    for (int x = intersection.Left; x < intersection.Right; ++x)
                    {
                        // A mask value of 0 written by CreateDiffMask8bpp marks a defect. The
                        // defect colour goes into the output pixel as one 32-bit ARGB store.
                        if (*diffLine == 0)
                        {
                            *((int*)outputLine) = defectColor;
                        }
                        else
                        {
                            outputLine[0] = (byte)(Alphax255 + referenceLine[0] * transparency);
                            outputLine[1] = (byte)(Alphax255 + referenceLine[1] * transparency);
                            outputLine[2] = (byte)(Alphax255 + referenceLine[2] * transparency);
                            outputLine[3] = 255;
                        }
                        diffLine += defects.BytesPerPixel;

                        referenceLine += reference.BytesPerPixel;
                        outputLine += destination.BytesPerPixel;
                    }
	            });
            }
            else
            {
                //not on white -> simply draw overlay
                Parallel.For(0, intersectionHeight, (y) => {
                    byte* pdfLine = pdfComposite.GetLocationPointer(intersection.Location) + y * pdfLineStride;
                    byte* referenceLine = reference.GetLocationPointer(intersection.Location) + y * referenceLineStride;
                    byte* outputLine = destination.GetLocationPointer(intersection.Location) + y * destLineStride;
                    byte* diffLine = defects.GetLocationPointer(intersection.Location) + y * diffLineStride;

                    for (int x = intersection.Left; x < intersection.Right; ++x)
                    {
                        // The defect check comes first, so a defect inside a PDF gap is still
                        // marked.
                        if (*diffLine == 0)
                        {
                            *((int*)outputLine) = defectColor;
                        }
                        else if(settings.IgnoreGaps && (pdfLine[3] == 0))
                        {
                            *((uint*)outputLine) = *((uint*)referenceLine);
                        }
                        else
                        {
                            outputLine[0] = (byte)(pdfLine[0] * alpha + referenceLine[0] * transparency);
                            outputLine[1] = (byte)(pdfLine[1] * alpha + referenceLine[1] * transparency);
                            outputLine[2] = (byte)(pdfLine[2] * alpha + referenceLine[2] * transparency);
                            outputLine[3] = 255;
                        }
                        diffLine += defects.BytesPerPixel;

                        referenceLine += reference.BytesPerPixel;
                        pdfLine += pdfComposite.BytesPerPixel;
                        outputLine += destination.BytesPerPixel;
                    }
                });
            }

            DrawOutsidePdf_optimized(reference, destination, intersection, size, onWhite, alpha, transparency);
        }

        /// <summary>
        /// Fills the four bands around the intersection pixel by pixel. It either blends each
        /// reference pixel with white through ImageTask.CalculateOverlayPixel or copies it as one
        /// 32-bit value. Both pointers advance by the reference stride, so the destination must
        /// share the reference's row layout.
        /// </summary>
        unsafe private void DrawOutsidePdf(ImagePointer reference, ImagePointer destination, Rectangle intersection, Size size, bool onWhite, double alpha, double transparency)
        {
            Rectangle[] outsideIntersection = new Rectangle[]
            {
                    new Rectangle(0,0, size.Width, intersection.Top),
                    new Rectangle(0, intersection.Bottom, size.Width, size.Height - intersection.Bottom),
                    new Rectangle(0, intersection.Top, intersection.Left, intersection.Height),
                    new Rectangle(intersection.Right, intersection.Top, size.Width - intersection.Right, intersection.Height),
            };

            Color background = Color.FromArgb(-1);
            for (int i = 0; i < outsideIntersection.Length; ++i)
            {
                Rectangle rect = outsideIntersection[i];
                byte* referenceLine = reference.GetLocationPointer(rect.Location);
                byte* destLine = destination.GetLocationPointer(rect.Location);

                int lineOffset4Bpp = reference.ImageStride;

                for (int line = rect.Top; line < rect.Bottom; ++line)
                {
                    byte* refPtr = referenceLine;

                    byte* destPtr = destLine;
                    for (int x = rect.Left; x < rect.Right; ++x)
                    {
                        if (onWhite)
                        {
                            //Alpha "black" 
                            int color = ImageTask.CalculateOverlayPixel(Color.FromArgb(*((int*)refPtr)), background, alpha, transparency).ToArgb();
                            *((int*)destPtr) = color;
                        }
                        else
                        {
                            *((int*)destPtr) = *((int*)refPtr);
                        }

                        refPtr += reference.BytesPerPixel;
                        destPtr += destination.BytesPerPixel;
                    }

                    referenceLine += lineOffset4Bpp;
                    destLine += lineOffset4Bpp;
                }
            }
        }

        /// <summary>
        /// Fills the area outside the intersection as four bands: full-width strips above and below
        /// it, and strips to its left and right spanning its height. For example, size 1000 by 800
        /// with an intersection from (100, 50) to (900, 750) gives 1000x50 at the top, 1000x50 from
        /// y 750, and 100x700 at x 0 and at x 900.
        /// </summary>
        unsafe private void DrawOutsidePdf_optimized(ImagePointer reference, ImagePointer destination, Rectangle intersection, Size size, bool onWhite, double alpha, double transparency)
        {
            Rectangle[] outsideIntersection = new Rectangle[]
            {
                    new Rectangle(0,0, size.Width, intersection.Top),
                    new Rectangle(0, intersection.Bottom, size.Width, size.Height - intersection.Bottom),
                    new Rectangle(0, intersection.Top, intersection.Left, intersection.Height),
                    new Rectangle(intersection.Right, intersection.Top, size.Width - intersection.Right, intersection.Height),
            };

            Color background = Color.FromArgb(-1);
            for (int i = 0; i < outsideIntersection.Length; ++i)
            {
                // An intersection that touches an image edge gives an empty band; for example, Top
                // 0 makes the upper band 0 lines high.
                Rectangle current = outsideIntersection[i];

                //maybe in case of some filthy pdf this would produce a rectangle with width or height == zero... so all outside regions except one would have one dimension zero...
                if (current.Width == 0 || current.Height == 0)
                    continue;

                var referenceLineAddress = reference.GetLocationPointer(current.Location);
                var destLineAddress = destination.GetLocationPointer(current.Location);
                // The destination is addressed with the reference stride, so both images must
                // share the same row layout.
                var lineOffset4Bpp = reference.ImageStride;

                if (onWhite)
                {
                    // Uses the same white blend as inside the intersection, so the faded look
                    // continues across the band edges.
                    double Alphax255 = 255.0 * alpha;
                    Parallel.For(0, current.Bottom - current.Top, (y) => {
                        byte* pReference = referenceLineAddress + y * lineOffset4Bpp;
                        byte* pDest = destLineAddress + y * lineOffset4Bpp;
                        for (int x = current.Left; x < current.Right; ++x)
                        {
                            pDest[0] = (byte)(Alphax255 + pReference[0] * transparency);
                            pDest[1] = (byte)(Alphax255 + pReference[1] * transparency);
                            pDest[2] = (byte)(Alphax255 + pReference[2] * transparency);
                            pDest[3] = 255;

                            pReference += reference.BytesPerPixel;
                            pDest += destination.BytesPerPixel;
                        }
                    });
                }
                else
                {
                    // Without onWhite, each band row is copied unchanged with one memcpy of width
                    // times 4 bytes.
                    int lineCopySize = (current.Right - current.Left) * 4;
                    Parallel.For(0, current.Bottom - current.Top, (y) => {
                        byte* pReference = referenceLineAddress + y * lineOffset4Bpp;
                        WinApi.memcpy((IntPtr)(destLineAddress + y * lineOffset4Bpp), (IntPtr)pReference, lineCopySize);
                    });
                }
            }
        }

        /// <summary>
        /// Computes a weighted brightness, and the cast truncates it. For example, r 200, g 100 and
        /// b 50 give 59.78 + 58.7 + 5.7 = 124.18, stored as 124.
        /// </summary>
        private static byte PerceptiveGrey(int r, int g, int b)
        {
            return (byte)(0.2989 * r + 0.587 * g + 0.114 * b);
        }

        /// <summary>
        /// Precomputes tolerance decisions from the settings, so CreateDiffMask8bpp can test a pair
        /// of byte values with one table lookup.
        /// </summary>
        class ErrorDetection
        {
            private bool m_compareGrey;
            private int[] m_ThresholdTable;
            public bool[,] m_HasErrorLUT;

            public ErrorDetection(PdfComparisonInspectionSettings settings)
            {
                // LightTolerance and ColorTolerance are used as fractions. The threshold for level
                // i is a fixed offset plus a part that grows with i, capped at 255; for example,
                // LightTolerance 0.1 gives 25, and ColorTolerance 0.2 at level 120 adds 24, for a
                // threshold of 49.
                int lightTolerance = (byte)(settings.LightTolerance * 255);

                m_ThresholdTable = new int[256];
                for (int i = 0; i < 256; ++i)
                {
                    m_ThresholdTable[i] = Math.Min(255, lightTolerance + (byte)(settings.ColorTolerance * i));
                }

                //lookup table for grayscale boolean comparison
                m_compareGrey = settings.CompareGrey;
                // Each entry [i, j] comes from the int overload of HasError, so the table holds
                // single-channel comparisons. Grey mode works because the caller converts both
                // pixels to grey before the lookup.
                m_HasErrorLUT = new bool[256,256];
                for (int i = 0; i < 256; i++)
                {
                    for (int j = 0; j < 256; j++)
                    {
                        m_HasErrorLUT[i, j] = HasError(i, j);
                    }
                }
            }

            /// <summary>
            /// Compares two packed colours, with red in bits 16 to 23, green in 8 to 15 and blue in
            /// 0 to 7. In grey mode both colours are reduced to brightness first; otherwise any one
            /// channel beyond tolerance counts as an error.
            /// </summary>
            public bool HasError(uint referenceColor, uint overlayColor)
            {
                int refR = (byte)(uint)(referenceColor >> 16);
                int refG = (byte)(uint)(referenceColor >> 8);
                int refB = (byte)(uint)(referenceColor >> 0);

                int overlayR = (byte)(overlayColor >> 16);
                int overlayG = (byte)(overlayColor >> 8);
                int overlayB = (byte)(overlayColor >> 0);

                if (m_compareGrey)
                {
                    int refGrey = PerceptiveGrey(refR, refG, refB);
                    int overlayGrey = PerceptiveGrey(overlayR, overlayG, overlayB);
                    return HasError(refGrey, overlayGrey);
                }

                return HasError(refR, overlayR) || HasError(refG, overlayG) || HasError(refB, overlayB);
            }

            /// <summary>
            /// Uses the threshold for the mean of the two values, which makes the test symmetric in
            /// its arguments. With threshold 49 at level 120, 100 against 140 differs by 40 and is
            /// no error, while 95 against 145 differs by 50 and is one.
            /// </summary>
            private bool HasError(int reference, int overlay)
            {
                int average = (reference + overlay) >> 1;
                return Math.Abs(reference - overlay) > m_ThresholdTable[average];
            }
        }
    }
}
