/*
 * Handler signature for target-synced events, which carry a TargetSyncedEventArgs payload.
 */
using Brilato.Core;
using TubeContracts.QLink;

namespace JalbeNix.QLink.UI
{
	public delegate void TargetSyncedEventHandler(object sender, TargetSyncedEventArgs args);
}
