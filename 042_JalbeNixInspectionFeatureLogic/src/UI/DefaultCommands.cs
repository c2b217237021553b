/*
 * Declares the shared routed commands for zone editing and dialog actions. They are created once
 * in the static constructor with DefaultCommands as owner type, so every binding refers to the
 * same instances.
 */
using System.Windows.Input;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    public static class DefaultCommands
    {
        public static RoutedUICommand Add { get; private set; }
        public static RoutedUICommand Remove { get; private set; }
        public static RoutedUICommand SelectAll { get; private set; }
        public static RoutedUICommand OpenSettings { get; private set; }
        public static RoutedUICommand Cancel { get; private set; }
        public static RoutedUICommand Accept { get; private set; }
        /// <summary>
        /// Each command gets display text and a name; the private setters mean only this class can
        /// replace them.
        /// </summary>
        static DefaultCommands()
        {
            Add = new RoutedUICommand("add zone", "AddZone", typeof(DefaultCommands));
            Remove = new RoutedUICommand("remove zone", "RemoveZone", typeof(DefaultCommands));
            SelectAll = new RoutedUICommand("select all", "SelectAll", typeof(DefaultCommands));
            OpenSettings = new RoutedUICommand("open settings", "OpenSettings", typeof(DefaultCommands));
            Cancel = new RoutedUICommand("cancel", "Cancel", typeof(DefaultCommands));
            Accept = new RoutedUICommand("accept", "Accept", typeof(DefaultCommands));
        }
    }
}
