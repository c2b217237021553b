/*
 * Immutable event payloads for a rectangle drawn over the roll map: its position and size, the
 * size of the area it was drawn in, and whether inverse zoom was asked for.
 * UserZoneDefinitionEventArgs adds a Start/Stop range, and the waste and ignore variants add a
 * lane range. Each derived class takes the geometry from an existing DefinitionEventArgs through
 * the base copy constructor and then sets its own range. Values are set only in constructors, and
 * every property is read-only.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TubeWpfControls;
namespace JalbeNix.RollMap
{
	public class DefinitionEventArgs
	{
        /// <summary>
        /// Left edge of the rectangle, in the same units as AreaWidth. The selection canvas fills
        /// it from Canvas.GetLeft of its drag border.
        /// </summary>
        private double mX;
        private double mY;
        private double mWidth;
        private double mHeight;
        private double mAreaWidth;
        private double mAreaHeight;
        private bool mInverseZoom;

        public double X { get { return mX; } }
        public double Y { get { return mY; } }
        public double Width { get { return mWidth; } }
        public double Height { get { return mHeight; } }
        public double AreaWidth { get { return mAreaWidth; } }
        public double AreaHeight { get { return mAreaHeight; } }
        public bool InverseZoom { get { return mInverseZoom; } }

        public DefinitionEventArgs(double x, double y, double width, double height, double areaWidth, double areaHeight, bool inverseZoom)
		{
			mX = x;
			mY = y;
            mWidth = width;
            mHeight = height;
            mAreaHeight = areaHeight;
            mAreaWidth = areaWidth;
            mInverseZoom = inverseZoom;
        }
        /// <summary>
        /// A null source returns early without throwing, so every value stays 0 and InverseZoom
        /// stays false.
        /// </summary>
        public DefinitionEventArgs(DefinitionEventArgs e)
        {
            if (e == null)
                return;
            mX = e.mX;
            mY = e.mY;
            mWidth = e.mWidth;
            mHeight = e.mHeight;
            mAreaHeight = e.mAreaHeight;
            mAreaWidth = e.mAreaWidth;
            mInverseZoom = e.mInverseZoom;
        }
    }
    /// <summary>
    /// Represents a box with user ranges.
    /// </summary>
    public class UserZoneDefinitionEventArgs : DefinitionEventArgs
    {
        protected double mStart;
        protected double mStop;

        public double Start { get { return mStart; } }
        public double Stop { get { return mStop; } }

        public UserZoneDefinitionEventArgs(double start, double stop, double x, double y, double width, double height, double areaWidth, double areaHeight, bool inverseZoom) : 
            base(x,y, width, height, areaWidth, areaHeight, inverseZoom)
        {
            mStart = start;
            mStop = stop;
        }
        /// <summary>
        /// Geometry comes from e and the range from the arguments. If e is null, the geometry stays
        /// zero.
        /// </summary>
        public UserZoneDefinitionEventArgs(double start, double stop, DefinitionEventArgs e) :
            base(e)
        {
            mStart = start;
            mStop = stop;
        }
        public UserZoneDefinitionEventArgs(UserZoneDefinitionEventArgs e)
            : base(e)
        {
            // The base copy constructor tolerates null, but this line dereferences e directly, so
            // a null argument throws NullReferenceException here.
            mStart = e.mStart;
            mStop = e.mStop;
        }
        /// <summary>
        /// Copies only the geometry, so Start and Stop stay 0.
        /// </summary>
        public UserZoneDefinitionEventArgs(DefinitionEventArgs e)
            : base(e)
        {
        }
        
    }
    /// <summary>
    /// Represents a box with user ranges.
    /// </summary>
    public class UserWasteZoneDefinitionEventArgs : UserZoneDefinitionEventArgs
    {
        protected bool mIsWebZone;
        private int mStartLane;
        private int mStopLane;

        public bool IsWebZone { get { return mIsWebZone; } }
        public int LaneStart { get { return mStartLane; } }
        public int LaneStop { get { return mStopLane; } }

        /// <summary>
        /// Lane-less form: IsWebZone becomes true, and LaneStart and LaneStop stay 0.
        /// </summary>
        public UserWasteZoneDefinitionEventArgs(double start, double stop,  DefinitionEventArgs e) : base (e)
        {
            // base(e) leaves Start and Stop at 0, so the range is written straight into the
            // protected fields.
            mStart = start;
            mStop = stop;
            mIsWebZone = true;
        }
        /// <summary>
        /// Lane form: IsWebZone is false and the lanes are stored as given. Nothing checks that
        /// startLane is not above stopLane.
        /// </summary>
        public UserWasteZoneDefinitionEventArgs(double start, double stop, DefinitionEventArgs e, int startLane, int stopLane) :
            base(e)
        {
            mStart = start;
            mStop = stop;
            mIsWebZone = false;
            mStartLane = startLane;
            mStopLane = stopLane;
        }
    }
    /// <summary>
    /// Represents a box with user ranges.
    /// </summary>
    public class UserIgnoreZoneDefinitionEventArgs : UserZoneDefinitionEventArgs
    {
        private int mStartLane;
        private int mStopLane;

        public int LaneStart { get { return mStartLane; } }
        public int LaneStop { get { return mStopLane; } }

        /// <summary>
        /// Unlike the waste zone, there is no lane-less form, so an ignore zone always carries a
        /// lane range.
        /// </summary>
        public UserIgnoreZoneDefinitionEventArgs(double start, double stop, DefinitionEventArgs e, int startLane, int stopLane) :
            base(e)
        {
            mStart = start;
            mStop = stop;
            mStartLane = startLane;
            mStopLane = stopLane;
        }
    }

}
