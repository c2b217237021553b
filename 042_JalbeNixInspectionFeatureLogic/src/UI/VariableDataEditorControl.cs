using System.Windows;

using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;

using TubeContracts;
using TubeContracts.Enums;

namespace JalbeNix.InspectionFeatureLogic.UI
{
	/// <summary>
	/// Provides GUI elements for parameter configuration
	/// Presents zones in orange only if the shape has not been saved
	/// Allows configuration of size and location for the defined windows in Channel 1,
	/// for now, using TubeInspectionConfig
	/// Changes to location and size are triggered up to the Channel 1 implementation
	/// Zone selector un-selects anything currently selected
	/// </summary>
	public abstract class VariableDataEditorControl : ZoneEditorControl
	{
		protected bool m_SelectingAll;

		/// <summary>
		/// Mode constant that enables resizing this control
		/// </summary>
		public abstract ZoneEditorDrawingMode MyDrawingMode { get; }

		/// <summary>
		/// Flag to enable and disable allowing the new zone up button 
		/// allow other conditions in subclasses
		/// </summary>
        public bool CanCreateZone
        {
            // Sets the drawing mode based on canCreate.
            // Maintains state of previously selected zone for future zone creation.
            get => DrawingMode == MyDrawingMode;
            // Turning creation off sets the mode to None; turning it on restores this control's
            // own mode.
            set => DrawingMode = value ? MyDrawingMode : ZoneEditorDrawingMode.Generic;
        }

		/// <summary>
		/// SelectAll is used when packing push windows, to ensure all windows
		/// move together, because we don't allow resizing in ui in this case
		/// </summary>
		public void SelectAll()
		{
			// While set, OnShapeSelected skips the base handler, so selecting each shape here does
			// not deselect the others.
			m_SelectingAll = true;
			shapes.ForEach(s =>
			{
				// All shapes are locked against resizing so they can only move together.
				s.CanResize = false;
				s.IsSelected = true;
			});
			m_SelectingAll = false;
		}

		/// <summary>
		/// UnselectAll is really only called externally only in weird circumstances
		/// required to unsize a push-to-move window that is also selected
		/// </summary>
		public void UnselectAll()
		{
			shapes.ForEach(s =>
			{
				// Resizing is allowed again for every shape, whether or not SelectAll ran first.
				s.CanResize = true;
				s.IsSelected = false;
			});
		}

		// Raise on mouse up to send final position to TI, only if the user initiated it!
		public event System.Action<Point> ShapeStoppedMoving = delegate { };

		// Raise on mouse down to get things ready for sending the 
		// new position when the user releases the mouse
		public event System.Action ShapeMoving = delegate { };

		// In case we need to handle this... let the subclass handle it
		public event System.Action ShapeResized = delegate { };

		// Event raised if the button on the editor is click to switch from small
		// pass windows (iconified) to large debugging windows (head-up display mode)
		public event System.Action ToggleSize = delegate { };

		protected void OnImageButtonToggleSize(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ToggleSize();
		}

		// sets select all flag to avoid selecting other windows when selecting
		// one (current limitation of how we want ZoneEditorControl to behave)
		protected override void OnShapeSelected(IShape elem)
		{
			if (!m_SelectingAll)
			{
				base.OnShapeSelected(elem);
			}
		}

		protected override ZoneType ZoneTypeFromShapeLayout(ShapeBase shape)
		{
			// Shapes in this editor never map to a zone type.
			return ZoneType.None;
		}

		// If this control is 'in flight', allow the subclass to do what it wants with the point
		protected override bool OnShapeMoving(Point p)
		{
			bool result = base.OnShapeMoving(p);
			// Raised after the base handler has processed the point, on every move step.
			ShapeMoving();
			return result;
		}

		// Use base behavior
		protected override bool OnShapeStartMove(Point p)
		{
			return base.OnShapeStartMove(p);
		}

		// Raise event up to subclass
		protected void OnShapeStopMove(Point p)
		{
			ShapeStoppedMoving(p);
		}

		protected void OnShapeResize()
		{
			ShapeResized();
		}

		/// <summary>
		/// Handlers for the zone shapes of this editor; stop-move and resize are raised to the subclass.
		/// </summary>
		protected ShapeActions Handler => new ShapeActions(OnShapeSelected, OnShapeStartMove, OnShapeMoving, OnShapeStopMove, null, null, OnShapeResize);
	}
}
