using Brilato.Core;
using Brilato.Core.Coating;
using QIPCustomControls.SimpleZoomPan;
using QLinkLib.Helpers;
using QLinkLib.Main;
using TubeContracts.QLink;
using TubeUtilities.Helpers;

namespace JalbeNix.QLink.UI
{
	/// <summary>
	/// Raised when a split-screen target has been synced.
	/// </summary>
	public delegate void TargetSyncedEventHandler(object sender, TargetSyncedEventArgs args);
}
