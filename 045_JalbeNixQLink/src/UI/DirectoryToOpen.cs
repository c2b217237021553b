/*
 * The two kinds of directory that can be opened: Ticket or Database.
 */
namespace JalbeNix.QLink.UI
{
	public enum DirectoryToOpen
	{
		Ticket,
		Database
	}
}
