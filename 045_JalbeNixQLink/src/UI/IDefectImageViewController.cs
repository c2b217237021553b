/*
 * Controls the defect image view: it shows an image from rewinder buffers with optional rotation
 * and zoom bounds, and can show, hide or reset the view.
 */
using System.Windows;

using Brilato.Core;
using TubeContracts.Inspection;

namespace JalbeNix.QLink.UI
{
	public interface IDefectImageViewController
	{
		void ShowDefectImage(RewinderImageBuffer buffers, IWasteInfo wasteInfo, bool rotate, Rect? zoomBounds, bool isParentVisisble = true);

		void ShowImageView(bool isParentVisible = true);

		void HideImageView();

		void ResetView();

		void SetZoomWindowState(bool show);
	}
}
