/*
 * Keeps one lazily created debug image storage for barcode code and passes the name "Barcode" to
 * its base storage.
 */
using ImageUI.WpfControls;
using JalbeNix.InspectionFeatureLogic;

namespace JalbeNix.Barcode.Logic
{
	class BarcodeDebugImages : DebugImageStorage
	{
		#region Members
		public static BarcodeDebugImages Instance
		{
			get { return instance ?? (instance = new BarcodeDebugImages()); }
		}

		private static BarcodeDebugImages instance;
		#endregion Members

		public BarcodeDebugImages() : base("Barcode") { }
	}
}
