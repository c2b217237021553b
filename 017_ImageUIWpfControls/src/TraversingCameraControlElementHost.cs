/*
 * Hosts a TraversingCameraControl inside a Windows Forms ElementHost so that Windows Forms code
 * can use the WPF control. Every property and method forwards to the one control created with the
 * host. The wrapper adds only a few conversions: a bool for the processing area's visibility, a
 * nullable bool that chooses among three zoom calls, and a vertical-only offset for moving the
 * detail view.
 */
using System;
using System.ComponentModel;
using TubeContracts.Configuration;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Point = System.Windows.Point;
using System.Windows;
using Rect = System.Windows.Rect;
using System.Windows.Controls;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// These designer attributes let the Windows Forms designer treat the host as an ordinary
    /// control and serialize it into code.
    /// </summary>
    [Designer( "System.Windows.Forms.Design.ControlDesigner, System.Design" )]
    [System.ComponentModel.Design.Serialization.DesignerSerializer( "System.ComponentModel.Design.Serialization.TypeCodeDomSerializer , System.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design" )]
    public class TraversingCameraControlElementHost : ElementHost
    {
        /// <summary>
        /// Created together with the host and never replaced in this class, so every member below
        /// talks to the same instance. It is protected, so subclasses can reach the control
        /// directly.
        /// </summary>
        protected TraversingCameraControl traversingCameraControl = new TraversingCameraControl();

        public TraversingCameraControlElementHost()
        {
            // Setting Child places the WPF control inside the Windows Forms host; without it the
            // host shows nothing.
            Child = traversingCameraControl;
        }

        public ImageSource CylinderImage
        {
            get { return traversingCameraControl.Source; }
            set { traversingCameraControl.Source = value; }
        }

        public ImageSource DetailImage
        {
            get { return traversingCameraControl.DetailImage; }
            set { traversingCameraControl.DetailImage = value; }
        }


        public void ForceOnDetailViewLocationChanged()
        {
            traversingCameraControl.FireOnDetailViewLocationChanged();
        }


        public ITraversingCameraConfiguration Settings
        {
            get { return traversingCameraControl.Settings; }
            set { traversingCameraControl.Settings = value; }
        }

        public bool ProcessingAreaVisible
        {
            // Only Visible reads as true; Hidden and Collapsed both read as false.
            get { return traversingCameraControl.DetailProcessingAreaVisibility == Visibility.Visible; }
            // False maps to Hidden rather than Collapsed, so the element keeps its layout space
            // while invisible.
            set { traversingCameraControl.DetailProcessingAreaVisibility = value ? Visibility.Visible : Visibility.Hidden; }
        }


        /// <summary>
        /// The callback delegates live on the inner control, so a value set here replaces one set
        /// directly on the control, and the reverse.
        /// </summary>
        public Action<bool> ControlResizeAction
        {
            get { return traversingCameraControl.ControlResizeAction; }
            set { traversingCameraControl.ControlResizeAction = value; }
        }

        public Action OnDetailHit
        {
            get { return traversingCameraControl.OnDetailHit; }
            set { traversingCameraControl.OnDetailHit = value; }
        }

        public Action<string> DebugOnUserInteractionInfoAction
        {
            get { return traversingCameraControl.DebugOnUserInteractionInfoAction; }
            set { traversingCameraControl.DebugOnUserInteractionInfoAction = value; }
        }

        public Action<DetailViewLocationChangedArguments> OnDetailViewPositionChangedAction
        {
            get { return traversingCameraControl.OnDetailViewPositionChangedAction; }
            set { traversingCameraControl.OnDetailViewPositionChangedAction = value; }
        }

        public Action OnAoiZoomSettingsChanged
        {
            get { return traversingCameraControl.OnAoiZoomSettingsChanged; }
            set { traversingCameraControl.OnAoiZoomSettingsChanged = value; }
        }

        public ZoomPanel DetailZoomAreaPanel
        {
            get { return traversingCameraControl.DetailZoomAreaPanel; }
            set { traversingCameraControl.DetailZoomAreaPanel = value; }
        }

        public void ToggleRotation()
        {
            traversingCameraControl.ToggleRotation();
        }


        public void Zoom(bool? zoomIn = null)
        {
            // Null calls ZoomFull, true calls ZoomIn and false calls ZoomOut; both ZoomIn and
            // ZoomOut receive null as their argument.
            if( zoomIn == null )
            {
                traversingCameraControl.ZoomFull();
            }
            else if( zoomIn.Value )
            {
                traversingCameraControl.ZoomIn( null );
            }
            else
            {
                traversingCameraControl.ZoomOut( null );
            }
        }

        public void Redraw()
        {
            traversingCameraControl.Redraw();
        }

        public void MoveZoomToDetailCenter()
        {
            traversingCameraControl.MoveZoomToDetailCenter();
        }

        public void HideZoomAreaOnDetailView()
        {
            traversingCameraControl.DetailZoomAreaVisibility = Visibility.Hidden;
        }

        public void SetZoomAreaOnDetailView( Rect zoomArea )
        {
            traversingCameraControl.SetZoomAreaOnDetailView( zoomArea );
        }

        public void MoveZoomAreaOnDetailView( Vector offset )
        {
            traversingCameraControl.MoveZoomAreaOnDetailView( offset );
        }

        public void UndoLastDetailMove()
        {
            traversingCameraControl.UndoLastDetailMove();
        }

        public void ChangeRegistrationArea(double left, double width)
        {
            traversingCameraControl.ChangeRegistrationArea(left, width);
        }

        public void MoveDetailView(double verticalOffset)
        {
            // Only vertical moves pass through the host: the horizontal part is always zero, so an
            // offset of 5 becomes Vector(0, 5).
            traversingCameraControl.MoveDetail(new Vector(0, verticalOffset));
        }


        public Point GetDetailCenter()
        {
            return traversingCameraControl.GetDetailCenter();
        }

        public void SetDetailImagePosition(Rect position)
        {
            traversingCameraControl.SetDetailImagePosition(position);
        }
    }
}
