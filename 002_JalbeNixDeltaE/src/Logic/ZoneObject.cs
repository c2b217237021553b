/*
 * Represents one deltaE zone: a region of interest on the reference image, an image processing
 * object built from that region, and an optional UI shape. The processing object is recreated
 * whenever the region changes, and the reference and live colours are read from it. ProcessLive
 * maps the region into a live ring-buffer image, handling 180-degree rotation and a horizontal
 * register shift. It then saves an optional debug crop and returns the processing result.
 */
using Brilato.Core;
using Brilato.Core.ImageProcessing;
using JalbeNix.DeltaE.UI;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using ImageUI.WpfControls;
using ImagingCore;
using ImagingCore.Contracts;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.DeltaE;
using Size = System.Drawing.Size;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace JalbeNix.DeltaE.Logic
{
	public class ZoneObject : ZoneObjectBase
	{
		private IDeltaE ipObject;

		internal DeltaEZone UIZone { get; set; }
		public LaneImageMask LanesMask { get; internal set; }

		public Rectangle InspectionRect
		{
            get
            {
                // When the service reports a rotated image, the region is turned by 180 degrees
                // within the reference image size; without a reference image it is returned
                // unchanged.
                if (Service.Rotated && m_referenceImage != null)
                {
                    return m_roi.RotateInImage180(m_referenceImage.Width, m_referenceImage.Height);
                } else
                {
                    return m_roi;
                }
			}
		}

		public ZoneObject(DeltaEZone zone, WpfImage reference)
		{
			m_referenceImage = reference;
			UIZone = zone;
			// The region is taken from the UI shape, so the shape must already be positioned.
			NewFromReference();
		}

		public ZoneObject(WpfImage reference, WpfImage referenceCalibrated, Point center, int size)
		{
			Initialize(reference, referenceCalibrated, center);
			m_referenceImageCalibrated = referenceCalibrated;

			// Without a UI shape, the region is a square of the given size around the centre, and
			// UIZone stays null.
			m_roi = center.SquareFromCenter(size).ToGdiRectangle();

			ipObject = CreateImageProcessingObject();
		}

		public DeltaEService Service => ServiceExtensions.Services[ServiceType.DeltaE] as DeltaEService;

		public void RefreshUILayout()
		{
			UIZone.FillProcessingArea(ReferenceColor);
			UIZone.LabelData = ReferenceLabColor;
		}

		public void NewFromReference()
		{
			// Must run after the shape moves, because the processing object is tied to the region
			// it was created with.
			m_roi = UIZone.ProcessingArea.ToGdiRectangle();

			ipObject = CreateImageProcessingObject();
			RefreshUILayout();
		}

		public IDeltaE CreateImageProcessingObject()
		{
			// The bitmap is locked only while its back buffer pointer is handed to the processing
			// object.
			m_referenceImage.Lock();

			var sz = new Size(m_referenceImage.Width, m_referenceImage.Height);

			var ip = new DeltaEAvx2(m_referenceImage.Writeable.BackBuffer, sz, m_roi);

			m_referenceImage.Unlock();

			return ip;
		}

		public void CreateReferenceDebugImage()
		{
			m_referenceImage.Lock();

			var size = new Size(m_referenceImage.Width, m_referenceImage.Height);
			SaveDebugImage("Reference", m_referenceImage.Writeable.BackBuffer, size, m_roi);

			m_referenceImage.Unlock();
		}

		public double ProcessLive(nint liveImagePointer, int regX, bool rotate, int numberOfUnusedPixelsPerLine, Size imageSize, long topLine, long rowMask, int repeat, ref IDeltaEInspectionResult result)
		{
			m_stopWatch.Restart();

			var inspectionRect = m_roi;

			// Unused pixels are left out of the width used for rotation, but the horizontal clip
			// below uses the full width.
			var imageWidthEffective = imageSize.Width - numberOfUnusedPixelsPerLine;

			if (rotate)
			{
				inspectionRect = m_roi.RotateInImage180(imageWidthEffective, imageSize.Height);
			}

			// The result records the unshifted and possibly rotated rectangle, not the clipped one
			// used for processing.
			result.LaneMask = LanesMask;
			result.InspectedRect = inspectionRect;
			// Shifts by regX and clips only horizontally: a region from 5 to 25 with a regX of -10
			// becomes 0 to 15.
			var clippedInspectionRect = Rectangle.FromLTRB(
				left: System.Math.Max(0, inspectionRect.Left + regX),
				top: inspectionRect.Top,
				right: System.Math.Min(imageSize.Width, inspectionRect.Right + regX),
				bottom: inspectionRect.Bottom);

			result.ProcessingTime_ms = m_stopWatch.Elapsed.TotalMilliseconds;

			SaveDebugImage("Live", liveImagePointer, imageSize, clippedInspectionRect, repeat, topLine, rowMask);

			return ipObject.Process(liveImagePointer, imageSize, clippedInspectionRect, topLine, rowMask);
		}

		public Color ReferenceColor
		{
            get
            {
                ipObject.GetReferenceRGB(out var r, out var g, out var b);
                return Color.FromRgb(r, g, b);
			}
		}

		public string ReferenceLabColor
		{
			get
			{
				ipObject.GetReferenceLab(out var l, out var a, out var b);
				// Formats each value with one decimal in the current culture, for example "L=52.3
				// a=1.2 b=-4.0".
				return $"L={l.ToString("N1")} a={a.ToString("N1")} b={b.ToString("N1")}";
			}
		}

		public Color LiveColor
		{
			get
			{
				ipObject.GetLiveRGB(out var r, out var g, out var b);
				return Color.FromRgb(r, g, b);
			}
		}

		private void SaveDebugImage(string prefix, System.IntPtr imagePointer, Size imageSize, Rectangle roi, int repeat = 0, long topLine = 0, long rowMask = 0L)
		{
			// Saving runs under the shared debug lock, and the DoSave check inside it makes the
			// method do nothing when saving is off.
			lock (Service.DebugImageControl.LockObject)
			{
				var saver = Service.DebugImageControl.Saver;
				if (!saver.DoSave)
				{
					return;
				}

				Brilato.Core.ImageProcessing.Image sourceImage;
				string filename;
				// Live crops are named with the repeat and the zone index, as in Live_7_2.png;
				// reference crops carry only the index, as in Reference_2.png.
				if (prefix == "Live")
				{
					sourceImage = new Brilato.Core.ImageProcessing.Image(imagePointer, imageSize.Width, imageSize.Height, topLine, rowMask, "ringBufferImage");
					filename = $"{prefix}_{repeat}_{ShapeControl.Instance.GetIndexOfZone(this)}.png";
				}
				else
				{
					sourceImage = new Brilato.Core.ImageProcessing.Image(imagePointer, imageSize.Width, imageSize.Height, false, "tempImageFromBuffer"); // it is a static image, we dont care about the topline
					filename = $"{prefix}_{ShapeControl.Instance.GetIndexOfZone(this)}.png";
				}

				var tempImage = sourceImage.Crop(roi, "temp");

				saver.SaveFromImage(tempImage, filename);
			}
		}

		protected override void HandleZoneData<T>(T zoneData)
		{

		}
	}
}
