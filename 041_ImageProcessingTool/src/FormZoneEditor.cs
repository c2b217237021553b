/*
 * Drives an interactive zone editor over one image. At construction it derives a gray edge map
 * from a smoothed copy, locks the working images for the form's lifetime, and may rotate the
 * source image vertically so that a detected horizontal passage becomes the top row. ExtractLabels
 * is the central pipeline: it renders the drawn strokes into a 32bpp scratch image, thresholds the
 * edge map into the contour image, burns stroke colors into it, extracts separated components into
 * the label image and traces their contours. FillOverlayBuffer then composes source, labels and
 * strokes into the WPF overlay bitmap. Drawing callbacks, undo/redo, the threshold slider and the
 * settings controls all feed this pipeline, and the BitmapData fields stay locked from
 * PrepareForImageWriting until CleanUpImages runs on close.
 */
using ImageUI;
using ImageUI.Common;
using ImageUI.WpfControls;
using Brilato.Core.Commands;
using Brilato.Core.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using TubeForms;

namespace ImageProcessingTool
{
	public partial class FormZoneEditor : Form
	{
		#region Private Fields

		/// <summary>
		/// The image passed to the constructor; edges are first computed from it, and CleanUpImages
		/// does not dispose it.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image originalImage;
		/// <summary>
		/// Gray edge map built by CreateEdgeImage; the thresholding step of ExtractLabels reads it
		/// as input.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image edgeImage;
		/// <summary>
		/// Image drawn beneath the overlay. ApplyVerticalLabelShift may replace it with a
		/// vertically rotated copy, and CreateEdgeImage is then rerun on it.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image sourceImage;
		/// <summary>
		/// Scratch bitmap that strokes and end point markers are drawn into with GDI+. It is only
		/// locked around single pipeline runs, which is why CleanUpImages passes null for its data.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image temporaryImage32bpp;
		/// <summary>
		/// Working buffer reused at several stages: thresholded edges, contours of labels, and the
		/// ping-pong target of PostProcess.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image contourImage;
		/// <summary>
		/// Output of component extraction; FillOverlayBuffer always reads it as the overlay's
		/// result map.
		/// </summary>
		private Brilato.Core.ImageProcessing.Image extractedLabel8bppImage;

		private WriteableBitmap overlayBitmap;
		private OverlayFromThreshold drawOverlayTask;
		/// <summary>
		/// Holds the drawn contour lines and pixel strokes. Its EdgeStrokes also serve as snap
		/// targets in OnNewEdgeDrawn.
		/// </summary>
		private Brilato.Core.Commands.ZoneEditorUndoRedo ZoneEditorUndoRedo = new Brilato.Core.Commands.ZoneEditorUndoRedo();
		private ParallelTaskManager<Thresholding> parallelThresholding;
		private ParallelTaskManager<ColorToGray> parallelColorToGray;
		private ParallelTaskManager<BinaryGetSeparatedComponents32> parallelLabelExtract;
		private ParallelTaskManager<BinaryContour> parallelContour;
		private ParallelTaskManager<GrayToGray> parallelGrayToGray;
		private BinaryContour contourTask = new BinaryContour();
		/// <summary>
		/// Configured like each task of parallelGrayToGray, but used sequentially by PostProcess.
		/// </summary>
		private GrayToGray grayToGrayTask = new GrayToGray()
		{
			CheckTargetPixelForBackground = true,
			GrayValuesToCheck = new List<byte> { 0 },
			GrayValuesToSet = new List<byte> { ZoneEditorSettings.Instance.PixelMapOverlayTransparency }
		};
		private BinaryFindEndPoints endPointFinder = new BinaryFindEndPoints();
		/// <summary>
		/// Paired by index with drawnEdgeGrayValuesToSet: pixels of the erase color become 255 and
		/// pixels of the contour drawing color become 0 in the contour image.
		/// </summary>
		private static List<Color> drawnEdgeColorsFromOverlay = new List<Color> { DrawContourCommand.EraseDrawingColor, DrawContourCommand.ContourDrawingColorBefore };
		private static List<byte> drawnEdgeGrayValuesToSet = new List<byte> { 255, 0 };

		/// <summary>
		/// These four locks are taken in PrepareForImageWriting and kept open; their Scan0 pointers
		/// are passed to native-style tasks throughout the form.
		/// </summary>
		private BitmapData sourceImageData;
		private BitmapData edgeImageData;
		private BitmapData contourImageData;
		private BitmapData extractedLabel8bppImageData;

		/// <summary>
		/// Covers the whole image; it sizes every working image created in the constructor.
		/// </summary>
		private System.Windows.Int32Rect roi;

		private int strideGray;
		private int strideColor;

		/// <summary>
		/// Set by PostProcess so FillOverlayBuffer reuses the scratch image instead of redrawing
		/// strokes over the post-processed result.
		/// </summary>
		private bool hideDrawnEdges;

		private FormWait formWait = new FormWait();

		/// <summary>
		/// Passed to the overlay task on each FillOverlayBuffer call, so this order (mask,
		/// secondary, matrix) is the one that takes effect.
		/// </summary>
		private Color[] overlayColors;

		private bool ShowGrayImage;

		private BinaryOpening openingTask = new BinaryOpening();
		private BinaryErode erosionTask = new BinaryErode();

		private List<ButtonStrip> strips;

		/// <summary>
		/// Lower bound of the edge threshold; it follows the track bar, whose range is 10 to 180,
		/// so the byte cast never overflows.
		/// </summary>
		private byte AutoMatrixThreshold
		{
			get;
			set;
		}
		/// <summary>
		/// Returns a new instance on each read, so tasks that stored an earlier instance must be
		/// reassigned when the threshold changes, as TrackbarValueChanged does.
		/// </summary>
		private ColorThresholds AutoMatrixColorThreshold
		{
			get
			{
				return new ColorThresholds(AutoMatrixThreshold, 255);
			}
		}

		#endregion Private Fields

		#region Constructor, Dispose

		public FormZoneEditor(Brilato.Core.ImageProcessing.Image image)
		{
			InitializeComponent();
			var settings = ZoneEditorSettings.Instance;
			// Settings are applied before any image work so that the control and overlay colors
			// match the settings instance.
			ZoneEditorControl.ApplySettings(settings);
			overlayColors = new Color[]
				{
					settings.MaskColor,
					settings.SecondaryZoneColor,
					settings.MatrixColor
				};
			// Tags must be set before any zone type button can be clicked, because
			// buttonZoneType_Click casts the Tag.
			InitializeButtons();

			roi = new System.Windows.Int32Rect(0, 0, image.Width, image.Height);
			originalImage = image;
			temporaryImage32bpp = new Brilato.Core.ImageProcessing.Image(roi.Width, roi.Height, isGray: false, name: "temp32bpp", convertToGrayAutomatically: false, convertToColorAutomatically: true);
			contourImage = new Brilato.Core.ImageProcessing.Image(roi.Width, roi.Height, isGray: true, name: "contour", convertToGrayAutomatically: false, convertToColorAutomatically: true);
			extractedLabel8bppImage = new Brilato.Core.ImageProcessing.Image(roi.Width, roi.Height, isGray: true, name: "label", convertToGrayAutomatically: false, convertToColorAutomatically: true);
			// Starts fully white and opaque; the first FillOverlayBuffer call overwrites its back
			// buffer.
			overlayBitmap = new WpfImage(roi.Width, roi.Height, Color.FromArgb(255, Color.White)).Writeable;
			zoneEditingControl1.Source = overlayBitmap;
			zoneEditingControl1.NewEdgeDrawnAction = OnNewEdgeDrawn;
			zoneEditingControl1.NewPixelBasedStrokeDrawnAction = OnNewPixelBasedStrokeDrawn;
			zoneEditingControl1.PixelBasedDrawingFinishedAction = OnPixelBasedDrawingFinished;
			zoneEditingControl1.AllZonesMovingAction = OnAllZonesMoving;
			// The undo stack is cleared before subscribing, so OnUpdateAfterCommand only reacts to
			// this editor's commands.
			ZoneEditorUndoRedo.Clear();
			ZoneEditorUndoRedo.UpdateAfterCommandAction += OnUpdateAfterCommand;

			// Seeds the threshold from the designer default (40) before PrepareForImageWriting
			// copies it into the threshold tasks.
			AutoMatrixThreshold = (byte)trackBarContourThreshold.Value;
			CreateEdgeImage(originalImage);

			if (ShowGrayImage)
			{
				sourceImage = image.ToGray(convertMode: Brilato.Core.ImageProcessing.ImageTask.ColorToGrayConversionMode.LuminanceLinear);
			}
			else
			{
				sourceImage = image.Clone("clone");
			}

			// Locks the images and builds the task managers; ExtractLabels and FindLabelGaps read
			// the locked pointers, so this must come first.
			PrepareForImageWriting();
			ExtractLabels();

			// FindLabelGaps works on the contour image just produced by ExtractLabels, so it
			// depends on that first extraction.
			var updatedEdges = FindLabelGaps();
			if (updatedEdges)
			{
				// Both images are unlocked because the edge image is about to be replaced by one
				// rebuilt from the shifted source; the relock afterwards makes the BitmapData
				// fields point at the new buffers.
				sourceImage.Unlock(sourceImageData);
				edgeImage.Unlock(edgeImageData);

				CreateEdgeImage(sourceImage);
				edgeImageData = edgeImage.Lock();
				sourceImageData = sourceImage.Lock();

				// Zeroes the whole contour buffer (stride times height bytes) so nothing from the
				// unshifted pass survives into the second extraction.
				Brilato.Core.ImageProcessing.ImageTask.FillImageData(contourImageData.Scan0, 0, contourImageData.Stride * contourImageData.Height);

				ExtractLabels();
			}

			InitializationReady();
		}

		private void OnAllZonesMoving(System.Windows.Point moved)
		{
		}

		/// <summary>
		/// Smooths with the value 3, computes edges, and converts a color edge result to gray by
		/// per-pixel maxima. Intermediate images are disposed, and the field is assigned the final
		/// gray image.
		/// </summary>
		private void CreateEdgeImage(Brilato.Core.ImageProcessing.Image source)
		{
			Brilato.Core.ImageProcessing.Image smoothImage = source.CreateSmoothImage(3);
			Brilato.Core.ImageProcessing.Image edgeImage = smoothImage.CreateEdgeImage();
			smoothImage.Dispose();

			this.edgeImage = edgeImage;
			if (!edgeImage.IsGray)
			{
				this.edgeImage = edgeImage.ToGray(convertMode: Brilato.Core.ImageProcessing.ImageTask.ColorToGrayConversionMode.ByMaxima);
				edgeImage.Dispose();
			}
		}

		/// <summary>
		/// Detects continuous horizontal and vertical passages in the contour image and, when the
		/// chosen label top lies inside the allowed band, rotates the source image. Returns true
		/// only when a shift was applied, which tells the constructor to rebuild edges and labels.
		/// </summary>
		private bool FindLabelGaps()
		{
			var autoMatrixSettings = ZoneEditorSettings.Instance;
			int imageWidth = sourceImage.Width;
			int imageHeight = sourceImage.Height;

			var passageDetector = new BinaryContinuousLineDetector()
			{
				MinimumQualityPercentage = autoMatrixSettings.AutoMatrixDetectionSettings.ContinuousLineQualityPercentage,
			};
			TraceResult(passageDetector.Run(contourImageData.Scan0, IntPtr.Zero, contourImageData.Stride, contourImageData.Width, contourImageData.Height));

			passageDetector.HorizontalMatches.ForEach(y =>
				AuxiliaryFunctions.InternalTrace.WriteLine("Horizontal passage found at y = {0}; height = {1}", y.FinalPosition, y.NumberOfConsecutiveMatches));

			passageDetector.VerticalMatches.ForEach(x =>
				AuxiliaryFunctions.InternalTrace.WriteLine("Vertical passage found at x = {0}; height = {1}", x.FinalPosition, x.NumberOfConsecutiveMatches));

			var laneDividerPositions = new List<int>();
			int labelTop = GetNewLabelTopAndLaneDividerPositions(passageDetector, imageWidth, ref laneDividerPositions);

			// The band excludes half the configured minimum shift at each edge. Example: setting
			// 40 gives cutHeight 20; with height 600 only a labelTop of 21 to 579 triggers a
			// shift, and a labelTop of 0 (no horizontal match) never does.
			int cutHeight = autoMatrixSettings.AutoMatrixDetectionSettings.LabelTopCorrectionMinimumVerticalShiftInPixel / 2;
			if (labelTop > cutHeight && labelTop < imageHeight - cutHeight)
			{
				ApplyVerticalLabelShift(labelTop);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rotates the image vertically so row labelTop becomes row 0. Example: height 100,
		/// labelTop 30: rows 30 to 99 move up by 30 to rows 0 to 69, and rows 0 to 29 move down by
		/// 70 to rows 70 to 99. The old source is unlocked and disposed, and the new one stays
		/// locked in its place.
		/// </summary>
		private void ApplyVerticalLabelShift(int labelTop)
		{
			int imageWidth = sourceImage.Width;
			int imageHeight = sourceImage.Height;

			// Shift label out of lower image region
			Brilato.Core.ImageProcessing.Image newSourceImage = new Brilato.Core.ImageProcessing.Image(imageWidth, imageHeight, sourceImage.IsGray, "source", false, true);
			BitmapData newSourceImageData = newSourceImage.Lock();

			CopyImagePart copyTask = new CopyImagePart();
			copyTask.TargetImageSize = new System.Drawing.Size(imageWidth, imageHeight);

			System.Drawing.Rectangle topRect = new System.Drawing.Rectangle(0, 0, imageWidth, labelTop);
			System.Drawing.Rectangle bottomRect = new System.Drawing.Rectangle(0, labelTop, imageWidth, imageHeight - labelTop);

			copyTask.Roi = bottomRect;
			copyTask.TargetImageOffset = new System.Drawing.Point(0, -topRect.Height);
			copyTask.Run(sourceImageData.Scan0, newSourceImageData.Scan0, sourceImageData.Stride, sourceImageData.Width, sourceImageData.Height);

			copyTask.Roi = topRect;
			copyTask.TargetImageOffset = new System.Drawing.Point(0, bottomRect.Height);
			copyTask.Run(sourceImageData.Scan0, newSourceImageData.Scan0, sourceImageData.Stride, sourceImageData.Width, sourceImageData.Height);

			sourceImage.Unlock(sourceImageData);
			sourceImage.Dispose();
			sourceImage = newSourceImage;
			sourceImageData = newSourceImageData;
		}

		/// <summary>
		/// The label top is the FinalPosition of the first horizontal match with the largest run
		/// count, moved up by LabelTopShiftInPixel and clamped at 0. Example: runs of 15 at 120 and
		/// at 300 pick 120; a shift of 5 gives 115. Without horizontal matches it returns 0.
		/// </summary>
		private int GetNewLabelTopAndLaneDividerPositions(BinaryContinuousLineDetector passageDetector, int imageWidth, ref List<int> laneDividerPositions)
		{
			var autoMatrixSettings = ZoneEditorSettings.Instance;
			int newLabelTop = 0;
			if (passageDetector.HorizontalMatches.Count > 0)
			{
				int bestTopMatchIndex = passageDetector.HorizontalMatches.Max(x => x.NumberOfConsecutiveMatches);
				newLabelTop = passageDetector.HorizontalMatches.Where(x => x.NumberOfConsecutiveMatches == bestTopMatchIndex).First().FinalPosition;
				newLabelTop = Math.Max(0, newLabelTop - autoMatrixSettings.AutoMatrixDetectionSettings.LabelTopShiftInPixel);
			}

			// Ignore all lane passages if they are too close to the left or right image border
			// Detect the lane divider positions
			var verticalPassages = passageDetector.VerticalMatches;
			Match macthNearImageBorder = null;
			Match macthBeforeImageCenter = null;
			int labelMinDistanceInPixel = autoMatrixSettings.AutoMatrixDetectionSettings.MinimumLabelWidthInPixel;
			for (int i = 0; i < verticalPassages.Count; i++)
			{
				var currentMatch = verticalPassages[i];
				// Matches within the minimum label width of the left border are skipped. At the
				// right border the loop stops at the first match that is too close, so matches
				// listed after it are not examined.
				if (currentMatch.FinalPosition <= labelMinDistanceInPixel)
				{
					continue;
				}
				if (currentMatch.FinalPosition >= imageWidth - labelMinDistanceInPixel)
				{
					break;
				}

				if (macthNearImageBorder == null)
				{
					// Set lane divider to first position
					laneDividerPositions.Add(currentMatch.FinalPosition - currentMatch.NumberOfConsecutiveMatches / 2);
					macthBeforeImageCenter = currentMatch;
				}
				else
				{
					if (currentMatch.FinalPosition - macthNearImageBorder.FinalPosition > labelMinDistanceInPixel)
					{
						// Capsule cannot be too short; -> new lane divider
						laneDividerPositions.Add(currentMatch.FinalPosition - currentMatch.NumberOfConsecutiveMatches / 2);
						macthBeforeImageCenter = currentMatch;
					}
					else
					{
						// Capsule is too short; -> extend last lane capsule
						int lastMatchStart = macthBeforeImageCenter.FinalPosition - macthBeforeImageCenter.NumberOfConsecutiveMatches;
						laneDividerPositions[laneDividerPositions.Count - 1] = lastMatchStart + (currentMatch.FinalPosition - lastMatchStart) / 2;
					}
				}
				// Updated for every accepted match, while macthBeforeImageCenter only changes when
				// a new divider is started; the distance test compares with the previous accepted
				// match.
				macthNearImageBorder = currentMatch;
			}

			return newLabelTop;
		}

		private void InitializationReady()
		{
			// Re-enters itself on the UI thread because closing the wait form must happen there.
			if (this.InvokeRequired)
			{
				this.Invoke(new Action(() =>
				{
					InitializationReady();
				}));
				return;
			}

			formWait.CanClose = true;
			formWait.Close();
		}

		/// <summary>
		/// With a positive auto-distance, the drawn line is first snapped to an existing stroke; if
		/// that leaves it unchanged, its endpoints move to the nearest contour pixels within the
		/// same distance. Text that is not a number yields 0 and disables snapping.
		/// </summary>
		private void OnNewEdgeDrawn(LineStruct line)
		{
			int clickMaxDistance;
			int.TryParse(comboBoxAutoDistance.Text, out clickMaxDistance);
			LineStruct finalLine = line;
			if (clickMaxDistance > 0)
			{
				var snapLines = ZoneEditorUndoRedo.EdgeStrokes;
				finalLine = GraphicCalculations.ConnectToClosestLine(line, snapLines, clickMaxDistance);
				if (finalLine == line) // No drawn line was close → snap to closest contour pixels
				{
					var snapLine = finalLine;
					int startX = snapLine.X1, startY = snapLine.Y1, endX = snapLine.X2, endY = snapLine.Y2;
					BinaryImageTask.GetClosestForegroundPixelToLine(ref startX, ref startY, ref endX, ref endY, clickMaxDistance, contourImageData.Scan0, contourImageData.Stride, contourImageData.Width, contourImageData.Height);
					finalLine = new LineStruct(startX, startY, endX, endY);
				}
			}
			ZoneEditorUndoRedo.AddCommand(new DrawContourCommand(new DrawingLineInfo(finalLine)));
			ExtractLabels();
		}

		/// <summary>
		/// Pixel strokes are only accumulated into a combined command and the overlay is refreshed,
		/// without rerunning extraction for each stroke.
		/// </summary>
		private void OnNewPixelBasedStrokeDrawn(DrawingLineInfo info, bool isFromEraser, TubeContracts.Enums.ZoneType zoneType)
		{
			ZoneEditorUndoRedo.AddLineInfoForCombinedCommand(info, isFromEraser, zoneType);
			DrawLabels();
		}

		private void OnPixelBasedDrawingFinished()
		{
			// Closes the combined command started by the stroke callbacks so the whole drawing
			// undoes as one step.
			ZoneEditorUndoRedo.FinishCommand();
			DrawLabels();
		}

		/// <summary>
		/// Fills every byte of the scratch image with 255 (white, opaque), then draws 6 by 6 yellow
		/// circles centered on found end points and finally the recorded strokes. The buffer is
		/// unlocked before GDI+ draws into the same bitmap.
		/// </summary>
		private void UpdateDrawnObjects(bool beforeLabelExtraction)
		{
			// Clear temp image
			BitmapData tempImageData = temporaryImage32bpp.Lock();
			Brilato.Core.ImageProcessing.ImageTask.FillImageData(tempImageData.Scan0, 255, tempImageData.Stride * tempImageData.Height);
			temporaryImage32bpp.Unlock(tempImageData);

			// Draw current line list
			using (Graphics graph = Graphics.FromImage(temporaryImage32bpp.Bitmap))
			{
				int rectSize = 6;

				foreach (var endPoint in endPointFinder.PointsFound)
				{
					graph.DrawEllipse(Pens.Yellow, new Rectangle(endPoint.X - rectSize / 2, endPoint.Y - rectSize / 2, rectSize, rectSize));
				}
				// The extraction pipeline uses a separate rendering of the strokes, whose colors
				// are the ones that ColorToGray maps into the contour image.
				if (beforeLabelExtraction)
				{
					ZoneEditorUndoRedo.DoBeforeLabelExtraction(graph);
				}
				else
				{
					ZoneEditorUndoRedo.Do(graph);
				}
			}
		}

		/// <summary>
		/// Writes nothing when the file name is empty; otherwise it encodes the bitmap as one PNG
		/// frame, overwriting any existing file.
		/// </summary>
		private void SaveWriteableAsPng(WriteableBitmap wb, string filename) // For debug purpose
		{
			if (filename != string.Empty)
			{
				using (var fs = new FileStream(filename, FileMode.Create))
				{
					var encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(wb));
					encoder.Save(fs);
				}
			}
		}

		private void PrepareForImageWriting()
		{
			sourceImageData = sourceImage.Lock();
			edgeImageData = edgeImage.Lock();
			contourImageData = contourImage.Lock();
			extractedLabel8bppImageData = extractedLabel8bppImage.Lock();

			// FillOverlayBuffer replaces OverlayColors before every run, so the colors given here
			// do not decide the final overlay order.
			drawOverlayTask = new OverlayFromThreshold(
						new Color[]
						{
							ZoneEditorSettings.Instance.MatrixColor,
							ZoneEditorSettings.Instance.SecondaryZoneColor,
							ZoneEditorSettings.Instance.MaskColor,
						},
										ZoneEditorSettings.Instance.PixelMapOverlayTransparency,
										0.5);
			int imageWidth = sourceImageData.Width;
			int imageHeight = sourceImageData.Height;

			// The threshold tasks keep the threshold instance current at this moment; later
			// changes reach them only through TrackbarValueChanged.
			parallelThresholding = new ParallelTaskManager<Thresholding>(3, 3, imageWidth, imageHeight);
			parallelThresholding.Tasks.ForEach(x =>
			{
				x.Thresholds = AutoMatrixColorThreshold;
			});

			parallelColorToGray = new ParallelTaskManager<ColorToGray>(3, 3, imageWidth, imageHeight);
			parallelColorToGray.Tasks.ForEach(x =>
			{
				x.ColorsToCheck = drawnEdgeColorsFromOverlay;
				x.GrayValuesToSet = drawnEdgeGrayValuesToSet;
			});

			parallelLabelExtract = new ParallelTaskManager<BinaryGetSeparatedComponents32>(1, 1, imageWidth, imageHeight);
			parallelContour = new ParallelTaskManager<BinaryContour>(1, 1, imageWidth, imageHeight);
			parallelGrayToGray = new ParallelTaskManager<GrayToGray>(3, 3, imageWidth, imageHeight);
			parallelGrayToGray.Tasks.ForEach(x =>
			{
				x.CheckTargetPixelForBackground = true;
				x.GrayValuesToCheck = new List<byte> { 0 };
				x.GrayValuesToSet = new List<byte> { ZoneEditorSettings.Instance.PixelMapOverlayTransparency };
			});

			strideGray = sourceImageData.Stride;
			// Four bytes per pixel for 32bpp rows, without padding.
			strideColor = imageWidth * 4;
		}

		private void DrawEdges()
		{
			FillOverlayBuffer(edgeImageData.Scan0, 1.0);
		}

		/// <summary>
		/// Redraws strokes unless hidden, then composes the source image, the label image as result
		/// map and the scratch image as pixel map into the WPF back buffer. The back buffer is only
		/// written between Lock and Unlock, and the full-size dirty rectangle makes WPF re-render
		/// the whole bitmap.
		/// </summary>
		private void FillOverlayBuffer(IntPtr thresholdImagePointer, double opaqueness)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Action(() =>
				{
					FillOverlayBuffer(thresholdImagePointer, opaqueness);
				}));
				return;
			}
			TraceMethodName(MethodInfo.GetCurrentMethod().Name);
			BitmapData imageData = sourceImageData;

			if (!hideDrawnEdges)
			{
				UpdateDrawnObjects(beforeLabelExtraction: false);
			}
			drawOverlayTask.ResultImagePointer = extractedLabel8bppImageData.Scan0;
			drawOverlayTask.OverlayOpaqueness = opaqueness;
			drawOverlayTask.OverlayColors = overlayColors;
			BitmapData tempImageData = temporaryImage32bpp.Lock();
			drawOverlayTask.PixelMap = tempImageData.Scan0;
			overlayBitmap.Lock();

			TraceResult(drawOverlayTask.Run(imageData.Scan0, overlayBitmap.BackBuffer, imageData.Stride, imageData.Width, imageData.Height));
			FormMain.SaveDebugImage(extractedLabel8bppImage, "OverlayResult");

			overlayBitmap.AddDirtyRect(new Int32Rect(0, 0, imageData.Width, imageData.Height));
			overlayBitmap.Unlock();
			temporaryImage32bpp.Unlock(tempImageData);
			DrawOverlay();
		}

		private void DrawOverlay()
		{
			zoneEditingControl1.Redraw();
		}

		/// <summary>
		/// Steps must stay in this order: strokes are rendered before the scratch buffer is locked,
		/// thresholded edges are written before stroke colors override them, labels are extracted
		/// from that combined map, and their contours then overwrite the contour buffer. Each
		/// component task seeds at its own ROI corner and writes label colors into the scratch
		/// image.
		/// </summary>
		private void ExtractLabels()
		{
			TraceMethodName(MethodInfo.GetCurrentMethod().Name);
			int stride = edgeImageData.Stride;
			int imageWidth = edgeImageData.Width;
			int imageHeight = edgeImageData.Height;

			UpdateDrawnObjects(beforeLabelExtraction: true);
			BitmapData tempImage32Data = temporaryImage32bpp.Lock();

			TraceResult(parallelThresholding.Process(edgeImageData.Scan0, contourImageData.Scan0, stride, imageWidth, imageHeight));
			TraceResult(parallelColorToGray.Process(tempImage32Data.Scan0, contourImageData.Scan0, stride, imageWidth, imageHeight));
			parallelLabelExtract.Tasks.ForEach(x =>
			{
				x.Inverted = true;
				x.LabelImage32bpp = tempImage32Data.Scan0;
				x.Seed = x.Roi.Value.Location;
			});
			TraceResult(parallelLabelExtract.Process(contourImageData.Scan0, extractedLabel8bppImageData.Scan0, stride, imageWidth, imageHeight));
			FormMain.SaveDebugImage(temporaryImage32bpp, "ExtractLabels_temp32bpp_extract");
			FormMain.SaveDebugImage(contourImage, "ExtractLabels_contour_extract");
			TraceResult(parallelContour.Process(extractedLabel8bppImageData.Scan0, contourImageData.Scan0, stride, imageWidth, imageHeight));
			FormMain.SaveDebugImage(contourImage, "ExtractLabels_contour_contour");
			TraceResult(parallelGrayToGray.Process(extractedLabel8bppImageData.Scan0, contourImageData.Scan0, stride, imageWidth, imageHeight));
			FormMain.SaveDebugImage(contourImage, "ExtractLabels_contour_gtg");
			FormMain.SaveDebugImage(temporaryImage32bpp, "ExtractLabels_temp32bpp_3");
			temporaryImage32bpp.Unlock(tempImage32Data);
			DrawLabels();
		}

		private void DrawLabels()
		{
			FillOverlayBuffer(contourImageData.Scan0, 1.0);
		}

		private void TraceMethodName(string methodName)
		{
			AuxiliaryFunctions.InternalTrace.WriteLine("");
			AuxiliaryFunctions.InternalTrace.WriteLine(methodName);
			AuxiliaryFunctions.InternalTrace.WriteLine(new string('-', methodName.Length));
		}

		private void TraceResult(ParallelTaskResult result)
		{
			AuxiliaryFunctions.InternalTrace.WriteLine("{0} parallel tasks of '{1}' required {2} ms (instead of {3} ms)",
													   result.NumberOfTasks,
													   result.TaskName,
													   result.MillisecondsElapsedParallel,
													   result.MillisecondsElapsedSequential);
		}

		private void TraceResult(ImageTaskResult result)
		{
			AuxiliaryFunctions.InternalTrace.WriteLine("'{0}' required {1} ms", result.TaskName, result.ProcessingTime.TotalMilliseconds);
		}

		/// <summary>
		/// A kernel text that is not a number aborts before any state changes. The four steps
		/// alternate between the label and contour buffers so no task reads and writes the same
		/// buffer: opening into contour, erosion back into label, contour into contour, then gray
		/// mapping into contour.
		/// </summary>
		private void PostProcess()
		{
			int kernelSize;
			try
			{
				kernelSize = GetKernelSize();
			}
			catch (FormatException)
			{
				return;
			}
			hideDrawnEdges = true;
			TraceMethodName(MethodInfo.GetCurrentMethod().Name);
			int stride = extractedLabel8bppImageData.Stride;
			int imageWidth = extractedLabel8bppImageData.Width;
			int imageHeight = extractedLabel8bppImageData.Height;

			openingTask.SetNewKernel(kernelSize);
			erosionTask.SetNewKernel(kernelSize);

			IntPtr scan0In = extractedLabel8bppImageData.Scan0;
			IntPtr scan0Out = contourImageData.Scan0;

			TraceResult(openingTask.Run(scan0In, scan0Out, stride, imageWidth, imageHeight));
			TraceResult(erosionTask.Run(scan0Out, scan0In, stride, imageWidth, imageHeight));
			TraceResult(contourTask.Run(scan0In, scan0Out, stride, imageWidth, imageHeight));
			TraceResult(grayToGrayTask.Run(scan0In, scan0Out, stride, imageWidth, imageHeight));

			DrawLabels();
			hideDrawnEdges = false;
		}

		private int GetKernelSize()
		{
			return int.Parse(comboBoxKernelSize.Text);
		}

		/// <summary>
		/// Every image held locked since PrepareForImageWriting is unlocked before disposal; the
		/// scratch image has no open lock.
		/// </summary>
		private void CleanUpImages()
		{
			CleanUpImage(edgeImage, edgeImageData);
			CleanUpImage(sourceImage, sourceImageData);
			CleanUpImage(contourImage, contourImageData);
			CleanUpImage(extractedLabel8bppImage, extractedLabel8bppImageData);
			CleanUpImage(temporaryImage32bpp, null);
		}

		private void CleanUpImage(Brilato.Core.ImageProcessing.Image image, BitmapData bitmapData)
		{
			if (image != null)
			{
				if (bitmapData != null)
					image.Unlock(bitmapData);
				image.Dispose();
			}
		}

		#endregion Constructor, Dispose

		#region Events

		/// <summary>
		/// Only the overlay is refreshed while the slider moves; labels are re-extracted on
		/// MouseUp.
		/// </summary>
		private void TrackbarValueChanged()
		{
			parallelThresholding.Tasks.ForEach(x =>
			{
				x.Thresholds = AutoMatrixColorThreshold;
			});
			UpdateThresholdTextbox();
			DrawEdges();
		}

		#endregion Events

		private void trackBarContourThreshold_Scroll(object sender, EventArgs e)
		{
			TrackbarValueChanged();
		}

		private void FormContourEditor_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Unsubscribed first so a late undo/redo notification cannot run ExtractLabels on
			// disposed images.
			ZoneEditorUndoRedo.UpdateAfterCommandAction -= OnUpdateAfterCommand;
			CleanUpImages();
		}

		private void checkBoxCheckContourPixel_CheckedChanged(object sender, EventArgs e)
		{
			parallelLabelExtract.Tasks.ForEach(x =>
			{
				x.CheckAllContourPixel = checkBoxCheckContourPixel.Checked;
			});
			ExtractLabels();
		}

		private void comboBoxKernelSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			PostProcess(); // PostProcess makes threshold invalid → no need for ExtractLabels();
		}

		private void textBoxContourThreshold_TextChanged(object sender, EventArgs e)
		{
			int value;
			// Entries that do not parse or lie outside the 10 to 180 slider range are ignored.
			// Example: "5" or "200" changes nothing, "70" sets the threshold and moves the slider,
			// whose ValueChanged then runs TrackbarValueChanged.
			if (!int.TryParse(textBoxContourThreshold.Text, out value))
			{
				return;
			}
			if (value < trackBarContourThreshold.Minimum)
			{
				return;
			}
			if (value > trackBarContourThreshold.Maximum)
			{
				return;
			}
			this.AutoMatrixThreshold = (byte)value;
			this.trackBarContourThreshold.Value = value;
		}

		private void UpdateThresholdTextbox()
		{
			// The handler is detached while the text is rewritten so the update does not loop back
			// into textBoxContourThreshold_TextChanged.
			textBoxContourThreshold.TextChanged -= textBoxContourThreshold_TextChanged;
			this.AutoMatrixThreshold = (byte)trackBarContourThreshold.Value;
			this.textBoxContourThreshold.Text = AutoMatrixThreshold.ToString();
			textBoxContourThreshold.TextChanged += textBoxContourThreshold_TextChanged;
		}
		/// <summary>
		/// First throws if no strip was created for the panel; strips exists only after the Load
		/// handler has run.
		/// </summary>
		private ButtonStrip StripZoneSelect { get { return strips.Where(x => x.Panel == panelZoneSelect).First(); } }
		private ButtonStrip StripToolSelect { get { return strips.Where(x => x.Panel == panelToolSelect).First(); } }

		private void FormContourEditor_Load(object sender, EventArgs e)
		{
			UpdateThresholdTextbox();
			SetEraserSize();
			// Each strip names the button it shows while collapsed: Matrix for zone types and
			// Rectangle for tools, matching the drawing mode set below.
			strips = new List<ButtonStrip>
			{
				new ButtonStrip(panelZoneSelect, dominantButtonName: "buttonZoneTypeMatrix", this),
				new ButtonStrip(panelToolSelect, dominantButtonName: "buttonToolRectangle", this),
			};
			strips.ForEach(x => x.Collapse());

			zoneEditingControl1.ControlTouchedAction = OnContourControlTouched;
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Rectangle);
		}

		private void FormContourEditor_Shown(object sender, EventArgs e)
		{
			// Runs on Shown so the whole control tree exists; controls added later get no
			// MouseDown handler.
			RecursiveAttachMouseDown(this);
		}

		// To collapse strips
		private void RecursiveAttachMouseDown(Control control)
		{
			control.MouseDown += new MouseEventHandler(Control_MouseDown);
			foreach (var control1 in control.Controls)
			{
				if (control1 is Control)
				{
					RecursiveAttachMouseDown(control1 as Control);
				}
			}
		}

		private void OnContourControlTouched()
		{
			HandleStripsAfterUserInteraction(null);
		}

		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			HandleStripsAfterUserInteraction(sender);
		}

		/// <summary>
		/// Collapses each strip whose ItsMe check fails for the sender; a sender that is not a
		/// Control is passed as null.
		/// </summary>
		private void HandleStripsAfterUserInteraction(object sender)
		{
			foreach (var strip in strips)
			{
				if (!strip.ItsMe(sender as Control))
				{
					strip.Collapse();
				}
			}
		}

		private void SetEraserSize()
		{
			// Parses the selected entry, so a selection must exist when this runs; every list
			// entry is an integer string.
			zoneEditingControl1.DrawingIndicatorSize = int.Parse(comboBoxEraserSize.SelectedItem.ToString());
		}

		private void trackBarContourThreshold_ValueChanged(object sender, EventArgs e)
		{
			TrackbarValueChanged();
		}

		private void SetCheckboxProgrammatically(CheckBox checkbox, bool isChecked, EventHandler handler)
		{
			// avoid calling derived events
			checkbox.CheckedChanged -= handler;
			checkbox.Checked = isChecked;
			checkbox.CheckedChanged += handler;
		}

		#region Settings

		private void buttonPostProcessRun_Click(object sender, EventArgs e)
		{
			PostProcess();
		}

		private void trackBarContourThreshold_MouseUp(object sender, MouseEventArgs e)
		{
			ExtractLabels();
		}

		/// <summary>
		/// Runs after each undo, redo or added command so the button states and the extracted
		/// labels match the command stack.
		/// </summary>
		private void OnUpdateAfterCommand(bool canUndo, bool canRedo)
		{
			buttonUndo.Enabled = canUndo;
			buttonRedo.Enabled = canRedo;

			ExtractLabels();
		}

		private void buttonUndo_Click(object sender, EventArgs e)
		{
			ZoneEditorUndoRedo.Undo();
		}

		private void buttonRedo_Click(object sender, EventArgs e)
		{
			ZoneEditorUndoRedo.Redo();
		}

		private void comboBoxEvalMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 1 is "AND"; "OR" turns on the width-or-height exclusion criterion for every
			// extraction task.
			bool isEvalAnd = comboBoxEvalMode.SelectedIndex == 1;
			parallelLabelExtract.Tasks.ForEach(x =>
			{
				x.IsExclusionCriterionWidthOrHeight = !isEvalAnd;
			});
			ExtractLabels();
		}

		private void comboBoxMinSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			// All list entries are integer strings, so parsing the selected item succeeds whenever
			// a selection exists.
			var minSize = int.Parse(comboBoxMinSize.SelectedItem.ToString());
			parallelLabelExtract.Tasks.ForEach(x =>
			{
				x.MinimumSize = minSize;
			});
			ExtractLabels();
		}

		private void checkBoxInverted_CheckedChanged(object sender, EventArgs e)
		{
			ExtractLabels();
		}

		private void comboBoxEraserSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetEraserSize();
		}

		private void buttonShowSettings_Click(object sender, EventArgs e)
		{
			panelSettings.Visible = !panelSettings.Visible;
		}

		private void buttonToolContour_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.ContourLines);
		}

		private void buttonToolPen_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Pen);
		}

		private void buttonToolEraser_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Eraser);
		}

		private void buttonToolRectangle_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Rectangle);
		}

		private void buttonToolEllipse_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Ellipse);
		}

		private void buttonToolPolygon_Click(object sender, EventArgs e)
		{
			zoneEditingControl1.SetDrawingMode(TubeContracts.Enums.ZoneEditorDrawingMode.Polygon);
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void buttonZoneType_Click(object sender, EventArgs e)
		{
			var button = sender as Button;
			// The contour tool is only available while the Matrix zone type is active.
			buttonToolContour.Enabled = button == buttonZoneTypeMatrix;
			zoneEditingControl1.CurrentZoneType = (TubeContracts.Enums.ZoneType)button.Tag;
		}

		/// <summary>
		/// Only these three buttons have the Click handler that reads Tag, so each one needs a
		/// ZoneType here.
		/// </summary>
		private void InitializeButtons()
		{
			buttonZoneTypeSecondary.Tag = TubeContracts.Enums.ZoneType.Secondary;
			buttonZoneTypeMask.Tag = TubeContracts.Enums.ZoneType.Mask;
			buttonZoneTypeMatrix.Tag = TubeContracts.Enums.ZoneType.Matrix;
		}

		private void checkBox_MoveAllShapes_CheckedChanged(object sender, EventArgs e)
		{
			zoneEditingControl1.MoveAllShapes = checkBox_MoveAllShapes.Checked;
		}

		#endregion Settings
	}
}
