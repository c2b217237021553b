/*
 * Builds a display image by blending a rendered PDF composite over a reference bitmap, or by
 * copying the reference alone when there is no composite. Merge stores the settings in a field,
 * wraps the three images in ImagePointer instances for raw byte access, and then either copies the
 * reference or calls ApplyDiffMask8bppWithoutDefects. That method first blends inside the
 * intersection rectangle, with rows processed in parallel. It then calls DrawOutsidePdf_optimized
 * to fill the four bands around the rectangle from the reference. The pixel loops step 4 bytes per
 * pixel and expect rows of width × 4 bytes.
 */
namespace JalbeNix.PdfValidation.BitmapMerge
{
	using System;
	using System.Collections.Concurrent;
	using System.Drawing;
	using System.Threading.Tasks;
	using Brilato.Core.ImageProcessing;
	using JalbeNix.ServiceRegistry;
	using TubeContracts.Configuration;
	using TubeContracts.IO;

	public class BitmapMergeMask
	{
		/// <summary>
		/// Set by Merge and read by ApplyDiffMask8bppWithoutDefects for Opacity and IgnoreGaps, so
		/// that public method needs an earlier Merge call.
		/// </summary>
		private PdfComparisonInspectionSettings settings;
		public object GetDefaults()
		{
			// A new instance on each call, carrying the field initializers as defaults, for
			// example Opacity 0.5 and IgnoreGaps true.
			return new PdfComparisonInspectionSettings();
		}

		/// <param name="pdfComposite">If null, no PDF needed so we just display the reference</param>
		public void Merge(Brilato.Core.ImageProcessing.Image referenceImage, Brilato.Core.ImageProcessing.Image pdfComposite, Brilato.Core.ImageProcessing.WpfImage destImage, Rectangle intersection, PdfComparisonInspectionSettings settings, bool doShowDefects)
		{
			// Stored before any drawing because the blending code reads the field, not the
			// parameter.
			this.settings = settings;
			System.Drawing.Size size = new System.Drawing.Size(referenceImage.Width, referenceImage.Height);
			doShowDefects &= pdfComposite != null;
			doShowDefects &= settings.InspectionEnabled;
#pragma warning disable 219
			// ReSharper disable once UnusedVariable
			FloodFillOptimized floodfill = new FloodFillOptimized(new System.Drawing.Point(), 0);
#pragma warning restore 219
			// The using blocks dispose the pointers even if drawing throws; a null pdfPtr is
			// allowed by using.
			using (ImagePointer referencePtr = new ImagePointer(referenceImage))
			using (ImagePointer pdfPtr = pdfComposite == null ? null : new ImagePointer(pdfComposite))
			using (ImagePointer destPtr = new ImagePointer(destImage))
			{
				if (pdfComposite == null)
				{
					// Copies ImageStride × Height bytes, the whole reference buffer including any
					// row padding, so the destination must be at least that large.
					ImageTask.CopyImageData(referencePtr.Pointer, destPtr.Pointer, referencePtr.ImageStride * size.Height);
				}
				else
				{
					// ErrorsOnWhite selects the fade-to-white branch, which does not read the PDF
					// composite.
					ApplyDiffMask8bppWithoutDefects(referencePtr, pdfPtr, destPtr, intersection, size, settings.ErrorsOnWhite);
				}
			}
		}

		/// <summary>
		/// Reuses input when its size matches, clearing it to 255; otherwise it disposes any old
		/// image and replaces the caller's reference with a new one, so a null input always gets a
		/// new image.
		/// </summary>
		private void CreateBufferIfRequired(ref Brilato.Core.ImageProcessing.Image input, Size size)
		{
			// Do we need to allocate a new buffer?
			bool createBuffer = true;
			if (input != null)
			{
				if (input.Width == size.Width && input.Height == size.Height)
				{
					// New buffer size matches, so reuse the buffer and make sure we clear it, because we draw transparently
					input.Clear(255);
					createBuffer = false;
				}
				else
				{
					// Dispose the old buffer because we will keep the new one
					input.Dispose();
				}
			}
			if (createBuffer)
			{
				input = new Brilato.Core.ImageProcessing.Image(size.Width, size.Height, true, "", true);
			}
		}

		/// <summary>
		/// The intersection rectangle is blended here, and DrawOutsidePdf_optimized then fills the
		/// bands around it.
		/// </summary>
		public void ApplyDiffMask8bppWithoutDefects(ImagePointer reference, ImagePointer pdfComposite, ImagePointer destination, System.Drawing.Rectangle intersection, System.Drawing.Size size, bool onWhite)
		{
			// Bytes in a row outside the intersection, left and right margins together, at 4 bytes
			// per pixel. For example, width 100, Left 10 and Right 90 give (10 + 100 - 90) × 4 =
			// 80.
			int normalOffset = (intersection.Left + size.Width - intersection.Right) * 4;
			double alpha = settings.Opacity;
			// alpha weights the PDF or white and transparency weights the reference; because the
			// Opacity setter allows only 0 to 1, every blended channel stays within 0 to 255.
			double transparency = 1 - alpha;
#pragma warning disable 168
			// ReSharper disable once UnusedVariable, RedundantAssignment
			Color TransparentWhite = Color.FromArgb(255, 255, 255, 255);
#pragma warning restore 168
			// The row step for each image is the margins plus the intersection at that image's
			// pixel size. In the example above, 80 + 80 × 4 = 400 = 100 × 4, which is one unpadded
			// row.
			int normalOffsetPdfBpp = normalOffset + (intersection.Right - intersection.Left) * pdfComposite.BytesPerPixel;
			int normalOffsetReferenceBpp = normalOffset + (intersection.Right - intersection.Left) * reference.BytesPerPixel;
			int normalOffsetDestinationBpp = normalOffset + (intersection.Right - intersection.Left) * destination.BytesPerPixel;
			// A zero or negative height skips both blending branches, but the outside bands are
			// still drawn.
			int lineCount = intersection.Bottom - intersection.Top;

			if (onWhite && lineCount > 0)
			{
				// This is the white contribution. With alpha 0.5, a reference channel of 100
				// becomes 127.5 + 50 = 177.5, which the byte cast truncates to 177.
				double Alphax255 = 255 * alpha;
				Parallel.ForEach(
					Partitioner.Create(0, lineCount), (range, loopState) =>
					{
						unsafe
						{
							// Each range computes its own start row, so ranges share no pointer
							// state and can run in any order.
							byte* currentReferenceAddress = reference.GetLocationPointer(intersection.Location) + range.Item1 * normalOffsetReferenceBpp;
							byte* currentDestinationAddress = destination.GetLocationPointer(intersection.Location) + range.Item1 * normalOffsetDestinationBpp;

							for (int y = range.Item1; y < range.Item2; ++y)
							{
								byte* currentReferenceByteLineAddress = currentReferenceAddress;
								currentReferenceAddress += normalOffsetReferenceBpp;
								byte* currentDestinationByteLineAddress = currentDestinationAddress;
								currentDestinationAddress += normalOffsetDestinationBpp;
								int x = intersection.Left;

								while (x < intersection.Right)
								{
									*currentDestinationByteLineAddress++ = (byte)(Alphax255 + (*currentReferenceByteLineAddress++ * transparency));
									*currentDestinationByteLineAddress++ = (byte)(Alphax255 + (*currentReferenceByteLineAddress++ * transparency));
									*currentDestinationByteLineAddress++ = (byte)(Alphax255 + (*currentReferenceByteLineAddress++ * transparency));
									*currentDestinationByteLineAddress++ = 255;
									// Skips the reference's fourth byte, so both images advance 4
									// bytes per pixel whatever BytesPerPixel reports.
									++currentReferenceByteLineAddress;
									++x;
								}
							}
						}
					});
			}
			else if (lineCount > 0)
			{
				Parallel.ForEach(
					Partitioner.Create(0, lineCount), (range, loopState) =>
					{
						unsafe
						{
							byte* currentPdfAddress = pdfComposite.GetLocationPointer(intersection.Location) + range.Item1 * normalOffsetPdfBpp;
							byte* currentReferenceAddress = reference.GetLocationPointer(intersection.Location) + range.Item1 * normalOffsetReferenceBpp;
							byte* currentDestinationAddress = destination.GetLocationPointer(intersection.Location) + range.Item1 * normalOffsetDestinationBpp;

							for (int y = range.Item1; y < range.Item2; ++y)
							{
								byte* currentPdfByteLineAddress = currentPdfAddress;
								currentPdfAddress += normalOffsetPdfBpp;
								byte* currentReferenceByteLineAddress = currentReferenceAddress;
								currentReferenceAddress += normalOffsetReferenceBpp;
								byte* currentDestinationByteLineAddress = currentDestinationAddress;
								currentDestinationAddress += normalOffsetDestinationBpp;
								int x = intersection.Left;

								while (x < intersection.Right)
								{
									// Reads the PDF pixel's fourth byte before any pointer moves;
									// when IgnoreGaps is off, every pixel is blended.
									if (settings.IgnoreGaps && currentPdfByteLineAddress[3] == 0)
									{
										// ignore pixels without any pdf on top -> copy reference to the output pixel
										*((uint*)currentDestinationByteLineAddress) = *((uint*)currentReferenceByteLineAddress);
										currentDestinationByteLineAddress += 4;
										currentReferenceByteLineAddress += 4;
										currentPdfByteLineAddress += 4;
									}
									else
									{
										*currentDestinationByteLineAddress++ = (byte)((*currentPdfByteLineAddress++ * alpha) + (*currentReferenceByteLineAddress++ * transparency));
										*currentDestinationByteLineAddress++ = (byte)((*currentPdfByteLineAddress++ * alpha) + (*currentReferenceByteLineAddress++ * transparency));
										*currentDestinationByteLineAddress++ = (byte)((*currentPdfByteLineAddress++ * alpha) + (*currentReferenceByteLineAddress++ * transparency));
										*currentDestinationByteLineAddress++ = 255;
										++currentPdfByteLineAddress;
										++currentReferenceByteLineAddress;
									}

									++x;
								}
							}
						}
					});
			}
			// Runs after either branch, and also for an empty intersection.
			DrawOutsidePdf_optimized(reference, destination, intersection, size, onWhite, alpha, transparency);
		}

		/// <summary>
		/// With onWhite, each pixel goes through ImageTask.CalculateOverlayPixel against opaque
		/// white; otherwise the 4-byte pixel is copied unchanged.
		/// </summary>
		private void DrawOutsidePdf(ImagePointer reference, ImagePointer destination, System.Drawing.Rectangle intersection, Size size, bool onWhite, double alpha,double transparency)
		{
			// The top and bottom bands span the full width, while the side strips cover only the
			// intersection's rows, so no band overlaps another or the intersection. For example, a
			// 100×100 image with intersection (10,20)-(90,80) gives band heights 20 and 20 and
			// strip widths 10 and 10.
			System.Drawing.Rectangle[] regions = new System.Drawing.Rectangle[4];
			regions[0] = new System.Drawing.Rectangle(0, 0, size.Width, intersection.Top);
			regions[1] = new System.Drawing.Rectangle(0, intersection.Bottom, size.Width, size.Height - intersection.Bottom);
			regions[2] = new System.Drawing.Rectangle(0, intersection.Top, intersection.Left, intersection.Height);
			regions[3] = new System.Drawing.Rectangle(intersection.Right, intersection.Top, size.Width - intersection.Right, intersection.Height);

#pragma warning disable 168
			// ReSharper disable once UnusedVariable, RedundantAssignment
			Color TransparentWhite = Color.FromArgb(255, 255, 255, 255);
#pragma warning restore 168

			for (int i = 0; i < regions.Length; i++)
			{
				var tile = regions[i];

				unsafe
				{
					var currentReferenceAddress = reference.GetLocationPointer(tile.Location);
					var currentDestinationAddress = destination.GetLocationPointer(tile.Location);

					// The reference stride steps both images, so the destination rows must share
					// that stride.
					int lineOffset4Bpp = reference.ImageStride;

					for (int y = tile.Top; y < tile.Bottom; ++y)
					{
						var currentReferenceByteLineAddress = currentReferenceAddress;
						var currentDestinationByteLineAddress = currentDestinationAddress;

						int x = tile.Left;

						while (x < tile.Right)
						{
							if (onWhite)
							{
								*((int*)currentDestinationByteLineAddress) = ImageTask.CalculateOverlayPixel(Color.FromArgb(*((int*)currentReferenceByteLineAddress)), Color.FromArgb(255, 255, 255, 255), alpha, transparency).ToArgb();
							}
							else
							{
								*((int*)currentDestinationByteLineAddress) = *((int*)currentReferenceByteLineAddress);
							}
							
							++x;
							// Pointers advance by each image's BytesPerPixel, while each write
							// moves four bytes as an int.
							currentReferenceByteLineAddress += reference.BytesPerPixel;
							currentDestinationByteLineAddress += destination.BytesPerPixel;
						}

						currentReferenceAddress += lineOffset4Bpp;
						currentDestinationAddress += lineOffset4Bpp;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same bands as DrawOutsidePdf, but processes rows in parallel and copies plain
		/// rows with memcpy.
		/// </summary>
		private void DrawOutsidePdf_optimized(ImagePointer reference, ImagePointer destination, System.Drawing.Rectangle intersection, Size size, bool onWhite, double alpha, double transparency)
		{
			System.Drawing.Rectangle[] regions = new System.Drawing.Rectangle[4];
			// Tile 1
			regions[0] = new System.Drawing.Rectangle(0, 0, size.Width, intersection.Top);
			// Tile 2
			regions[1] = new System.Drawing.Rectangle(0, intersection.Bottom, size.Width, size.Height - intersection.Bottom);
			// Tile 3
			regions[2] = new System.Drawing.Rectangle(0, intersection.Top, intersection.Left, intersection.Height);
			// Tile 4
			regions[3] = new System.Drawing.Rectangle(intersection.Right, intersection.Top, size.Width - intersection.Right, intersection.Height);

#pragma warning disable 168
			// ReSharper disable once UnusedVariable, RedundantAssignment
			Color TransparentWhite = Color.FromArgb(255, 255, 255, 255);
#pragma warning restore 168

			for (int i = 0; i < regions.Length; i++)
			{
				var tile = regions[i];
				// A band is empty when the intersection touches that edge; for example, Top 0
				// gives the top band a height of 0.
				if (tile.Width == 0 || tile.Height == 0)
				{
					continue;
				}


				unsafe
				{
					var currentReferenceAddress = reference.GetLocationPointer(tile.Location);
					var currentDestinationAddress = destination.GetLocationPointer(tile.Location);
					int lineOffset4Bpp = reference.ImageStride;
					int lines = tile.Bottom - tile.Top;
					if (onWhite)
					{
						double Alphax255 = 255 * alpha;
						// Each row takes its pointers from the band start plus y × stride, so
						// iterations can run in any order.
						Parallel.For(0, lines, y =>
						{
							var currentReferenceByteLineAddress = currentReferenceAddress + (lineOffset4Bpp * y);
							var currentDestinationByteLineAddress = currentDestinationAddress + (lineOffset4Bpp * y);
							int x = tile.Left;

							while (x < tile.Right)
							{
								*currentDestinationByteLineAddress = (byte)(Alphax255 + (*currentReferenceByteLineAddress * transparency));
								currentDestinationByteLineAddress[1] = (byte)(Alphax255 + (currentReferenceByteLineAddress[1] * transparency));
								currentDestinationByteLineAddress[2] = (byte)(Alphax255 + (currentReferenceByteLineAddress[2] * transparency));
								currentDestinationByteLineAddress[3] = 255;
								++x;
								currentReferenceByteLineAddress += reference.BytesPerPixel;
								currentDestinationByteLineAddress += destination.BytesPerPixel;
							}
						});
					}
					else
					{
						// Width × 4 bytes per row; for example, a strip 10 pixels wide copies 40
						// bytes.
						int lineCopySize = (tile.Right - tile.Left) * 4;
						Parallel.For(0, lines, y =>
						{
							var currentReferenceByteLineAddress = currentReferenceAddress + (lineOffset4Bpp * y);
							var currentDestinationByteLineAddress = currentDestinationAddress + (lineOffset4Bpp * y);
							Brilato.Core.ImageProcessing.WinApi.memcpy((IntPtr)currentDestinationByteLineAddress, (IntPtr)currentReferenceByteLineAddress, lineCopySize);
						});
					}
				}
			}
		}
	} // end class BitmapMergeMask
} // end namespace JalbeNix.PdfValidation.BitmapMerge
