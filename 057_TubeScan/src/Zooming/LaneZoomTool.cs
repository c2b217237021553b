/*
 * Wraps a WPF zoom window used to drag one lane divider precisely. Show must be called first,
 * because it stores the divider that the window's move and remove callbacks act on; hiding the
 * window makes that divider refresh. StoreButtonMouseDownInfo and LaneButtonDidMove work as a pair
 * that tells a drag of a WinForms button from a click by comparing its Left before and after.
 */
using System.Windows;
using TubeContracts.Configuration;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Zooming;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using Point = System.Drawing.Point;
using Button = System.Windows.Forms.Button;
using Form = System.Windows.Forms.Form;

namespace TubeScan.Zooming
{
    internal class LaneZoomTool
    {
        private readonly LaneZoomToolWindow laneZoomWindow = new LaneZoomToolWindow();
        private readonly IDistortionService distortionService = ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;
        private readonly IUserIOConversionService conversionService = ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;
        private ILaneDivider currentDivider;
        private int lastButtonLeft;

        public bool IsLaneMoving => laneZoomWindow.IsVisible;

        public LaneZoomTool(Form parent)
        {
            laneZoomWindow.Initialize(ServiceExtensions.Settings[SettingsType.LaneZoomTool] as ILaneZoomToolConfiguration, parent);
            laneZoomWindow.LaneSeparatorPositionChangingAction = OnLaneSeparatorChanging;
            laneZoomWindow.LaneSeparatorRemoveAction = OnLaneSeparatorRemove;
            laneZoomWindow.IsVisibleChanged += OnVisibilityChanged;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!laneZoomWindow.IsVisible)
            {
                currentDivider.ForceRefresh();
            }
        }

        private void OnLaneSeparatorRemove()
        {
            laneZoomWindow.Hide();
            currentDivider.Remove();
        }

        /// <summary>
        /// The window position is rounded to a whole number for Reference, for example 12.6 becomes
        /// 13. Reference is then read back so the window shows the value the divider actually kept.
        /// </summary>
        private void OnLaneSeparatorChanging(double newPosition, out double acceptedPosition)
        {
            currentDivider.Reference = (int)System.Math.Round(newPosition);
            laneZoomWindow.UpdateLabelText(GetLanePositionToDisplay(currentDivider.MM));
            acceptedPosition = currentDivider.Reference;
        }

        public void Show(System.Drawing.Bitmap image, ILaneDivider div, double windowPosCenterX, double windowPosBottom)
        {
            currentDivider = div;
            laneZoomWindow.Visibility = Visibility.Visible;
            laneZoomWindow.Source = image.ToBitmapSource();
            laneZoomWindow.UpdateLanePosition(div.Reference, 0, int.MaxValue, windowPosCenterX, windowPosBottom, GetLanePositionToDisplay(div.MM));
            laneZoomWindow.InvalidateArrange();
        }

        public void StoreButtonMouseDownInfo(Button buttonPressed)
        {
            lastButtonLeft = buttonPressed.Left;
        }

        public bool LaneButtonDidMove(Button buttonPressed)
        {
            // True when the button's Left differs from the value stored at mouse down.
            return !(buttonPressed.Left == lastButtonLeft);
        }

        /// <summary>
        /// Both callers pass the divider's MM value; the result is that value in the user's unit,
        /// followed by a space and the unit name.
        /// </summary>
        private string GetLanePositionToDisplay(double lanePositionInImagePixel)
        {
            string unit = conversionService.UserUnitMM;
            return conversionService.MMToUser(lanePositionInImagePixel) + " " + unit;
        }
    }
}
