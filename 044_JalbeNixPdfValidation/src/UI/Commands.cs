/*
 * Declares the seven routed UI commands of the confirmation window, each with display text, a name
 * and Commands as its owner type. CommandHandler attaches their execute and can-execute handlers
 * to the window.
 */
using System.Windows.Input;

namespace JalbeNix.PdfValidation.UI
{
	public static class Commands
	{
		/// <summary>
		/// The setters are private, so these instances stay fixed after type initialization.
		/// </summary>
		static Commands()
		{
			OpenSettings = new RoutedUICommand("open settings", "OpenSettings", typeof(Commands));
			Cancel = new RoutedUICommand("cancel", "Cancel", typeof(Commands));
			Accept = new RoutedUICommand("accept", "Accept", typeof(Commands));
			StartStopAnimation = new RoutedUICommand("start / stop animation", "StartStopAnimation", typeof(Commands));
			Previous = new RoutedUICommand("previous", "Previous", typeof(Commands));
			Next = new RoutedUICommand("next", "Next", typeof(Commands));
			ToggleDefects = new RoutedUICommand("toggle defects", "ToggleDefects", typeof(Commands));
		}

		public static RoutedUICommand OpenSettings { get; private set; }
		public static RoutedUICommand Cancel { get; private set; }
		public static RoutedUICommand Accept { get; private set; }
		public static RoutedUICommand StartStopAnimation { get; private set; }
		public static RoutedUICommand Previous { get; private set; }
		public static RoutedUICommand Next { get; private set; }
		public static RoutedUICommand ToggleDefects { get; private set; }
	}
}
