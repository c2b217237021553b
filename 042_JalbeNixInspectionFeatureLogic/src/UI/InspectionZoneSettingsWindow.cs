using System;
using System.Windows;
using System.Windows.Controls;

using AuxiliaryFunctions;

namespace JalbeNix.InspectionFeatureLogic.UI
{
	/// <summary>
	/// Manages hosted ZoneEditor GUI instances for VDP Channels
	/// </summary>
	public class InspectionZoneSettingsWindow : Window
	{
        protected void ShowAdditionalWindowFromButton(Button buttonToStartFrom, Window additionalWindow)
		{
			// Get the absolute position of the button in parent coordinates
			Point buttonXY = buttonToStartFrom.TransformToAncestor(this).Transform(new Point());

			// ... new window is auto-centered, so w.ShowDialog() will almost 
			// always overlay the main window
			Window w = additionalWindow;
			w.Show();
			
			// Reposition the displayed window and guard against usually 
			// untested edge cases that move the new window off the screen
			double xcenter = Left + buttonXY.X + buttonToStartFrom.ActualWidth;
			double left = xcenter;
			double right = xcenter + w.Width;
			xcenter -= Math.Max(right - nqConst.PrimaryMonitorRectangle.Width, 0);
			w.Left = Math.Max(nqConst.PrimaryMonitorRectangle.Left, xcenter);

			// Do the same for the vertical:  We need the button to be exposed...
			double ycenter = Top + buttonXY.Y + buttonToStartFrom.ActualHeight
				+ SystemParameters.CaptionHeight + 8;

			double top = ycenter;
			double bottom = ycenter + w.Height;
			// Same clamp vertically: pulled up by any overflow below the primary monitor, but not
			// above its top.
			ycenter -= Math.Max(bottom - nqConst.PrimaryMonitorRectangle.Height, 0);
			w.Top = Math.Max(ycenter, nqConst.PrimaryMonitorRectangle.Top);
		}
	}
}
