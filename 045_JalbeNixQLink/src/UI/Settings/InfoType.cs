/*
 * Four kinds of settings information: archive, destination folder, connection name and local
 * press.
 */
namespace JalbeNix.QLink.UI.Settings
{
	public enum InfoType
	{
		Archive,
		DestinationFolder,
		NameOfConnection,
		LocalPress
	}
}
