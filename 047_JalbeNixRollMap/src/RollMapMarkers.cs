/*
 * Markers for the roll map, each carrying a frozen Pen, plus a named collection of them. A
 * RollMapMarker keeps a position, a relation, a visibility flag and a pen built from its color and
 * width. When a setter changes a value while the marker is visible, it raises
 * RollMapPropertyChanged(false). nqRollMapMarkerCollection wraps a Dictionary, subscribes to the
 * markers it adds and re-raises their changes as its own event, so a consumer can watch one event
 * for the whole set. The collection starts with a red "Position" marker of width 2.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace JalbeNix.RollMap
{
	public class RollMapMarker :	IWpfRollMapPropertyChanged
	{
		private RollMapMarkerRelation m_Relation;
		private double m_Distance;
  		private Color mColor;
        /// <summary>
        /// Rebuilt by _createPen on every Color or Width change, and never modified afterwards
        /// because it is frozen.
        /// </summary>
        protected internal Pen Pen;
		public RollMapMarkerRelation Relation
		{
			get
			{
				return m_Relation;
			}
			set
			{
				if (m_Relation != value)
				{
					m_Relation = value;
					_firePropertyChangedEvent();
				}
			}
		}
		/// <summary>
		/// Backed by m_Distance. The collection's Reset writes -1 here.
		/// </summary>
		public double Value
		{
			get
			{
				return m_Distance;
			}
			set
			{
				if (value != m_Distance)
				{
					m_Distance = value;
					_firePropertyChangedEvent();
				}
			}
		}
		private bool m_Visible = true;
		public bool Visible
		{
			get
			{
				return m_Visible;
			}
			set
			{
				// The notification checks Visible after the assignment, so hiding a marker raises
				// no event while showing one does.
				if (m_Visible != value)
				{
					m_Visible = value;
					_firePropertyChangedEvent();
				}
			}
		}
		public Color Color
		{
			get
			{
				return mColor;
			}
			set
			{
                if (value != mColor)
				{
					mColor = value;
					_createPen();
					_firePropertyChangedEvent();
				}
			}
		}
        /// <summary>
        /// Set before the constructor body runs, so the Color setter in the constructor builds its
        /// first Pen with width 0.5 before the Width setter replaces it.
        /// </summary>
        private double mWidth = 0.5;
        [System.ComponentModel.DefaultValue(0.5)]
        public double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                if (value != mWidth)
                {
                    mWidth = value;
                    _createPen();
                    _firePropertyChangedEvent();
                }
            }
        }
        /// <summary>
        /// Starts with an empty delegate so the event can be raised without a null check, even with
        /// no subscribers.
        /// </summary>
        public event Action<bool> RollMapPropertyChanged = delegate {};


        /// <summary>
        /// Each assignment goes through its setter, so every value that differs from the field
        /// default notifies. No outside handler can be attached yet at this point.
        /// </summary>
        public RollMapMarker(double value, Color color, double width, RollMapMarkerRelation relation = RollMapMarkerRelation.Relative)
		{
			Value = value;
			Color = color;
            Width = width;
			Relation = relation;
		}

		protected void _createPen()
		{
            Pen = new Pen(new SolidColorBrush(mColor), mWidth);
            // Freeze makes the Pen read-only, which lets WPF use it from threads other than the
            // one that created it.
            Pen.Freeze();
		}
		protected void _firePropertyChangedEvent()
		{
			// The argument is always false for marker changes.
			if (Visible == true)
				RollMapPropertyChanged(false);
        }
	}
    /// <summary>
    /// Named markers whose changes are forwarded as a single RollMapPropertyChanged(false). Only
    /// markers added through AddMarker or the Add overloads are subscribed.
    /// </summary>
    public class nqRollMapMarkerCollection : System.Collections.Generic.IDictionary<string, RollMapMarker>, IWpfRollMapPropertyChanged
    {
        public event Action<bool> RollMapPropertyChanged = delegate { };
        /// <summary>
        /// Ignores changesSize and always forwards false.
        /// </summary>
        private void item_PropertyChanged(bool changesSize)
        {
            _firePropertyChanged();
        }
        private void _firePropertyChanged()
        {
            RollMapPropertyChanged(false);
        }

        private System.Collections.Generic.Dictionary<string, RollMapMarker> Markers = new Dictionary<string, RollMapMarker>();
        /// <summary>
        /// Goes through Add(key, value), so the Position marker is subscribed like any other.
        /// </summary>
        public nqRollMapMarkerCollection()
        {
            // There's one marker that is required
            Add("Position", new RollMapMarker(0.0, Colors.Red, 2.0, RollMapMarkerRelation.Relative));
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name before the marker is
        /// subscribed, unlike Add(key, value), which ignores duplicates. Visible is set before the
        /// subscription, so the single notification here comes from _firePropertyChanged.
        /// </summary>
        public void AddMarker(string markerName, double value, Color color, double width, RollMapMarkerRelation relation = RollMapMarkerRelation.Relative, bool visible = true)
        {
            RollMapMarker marker = new RollMapMarker(value, color, width, relation)
            {
                Visible = visible
            };
            Markers.Add(markerName, marker);
            marker.RollMapPropertyChanged += item_PropertyChanged;
            _firePropertyChanged();
        } 
        /// <summary>
        /// Unknown names are ignored. Because Value is set before Visible, moving a hidden marker
        /// with visible true forwards only the Visible change. Moving a visible marker with visible
        /// false forwards only the Value change.
        /// </summary>
        public void SetPosition(string markerName, double position, bool visible = true)
        {
            if (!Markers.ContainsKey(markerName))
                return;
            RollMapMarker marker = Markers[markerName];
            marker.Value = position;
            marker.Visible = visible;
        }
        /// <summary>
        /// Moves each named marker to -1 with the given visibility. Names not in the collection are
        /// skipped by SetPosition.
        /// </summary>
        public void Reset(bool visible, params string[] markers)
        {
            foreach ( string markerName in markers )
            {
                SetPosition(markerName, -1, visible);
            }
        }
        /// <summary>
        /// Returns null for an unknown name, which keeps it distinct from a marker at position 0.
        /// </summary>
        public Double? GetMarkerValue(string markerName)
        {
            if (!Markers.ContainsKey(markerName))
                return null;
            return Markers[markerName].Value;
        }
        public void HideMarker( string markerName )
        {
            if (!Markers.ContainsKey(markerName))
                return;
            Markers[markerName].Visible = false;
        }
        public void ShowMarker(string markerName)
        {
            if (!Markers.ContainsKey(markerName))
                return;
            Markers[markerName].Visible = true;
        }
        #region IDictionary<string,RollMapMarker> members
        public int Count
        {
            get
            {
                return Markers.Count;
            }
        }
        public ICollection<string> Keys
        {
            get
            {
                return Markers.Keys;
            }
        }
        public ICollection<RollMapMarker> Values
        {
            get
            {
                return Markers.Values;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return (Markers as ICollection<KeyValuePair<string, RollMapMarker>>).IsReadOnly;
            }
        }
        public RollMapMarker this[string key]
        {
            get
            {
                return Markers[key];
            }
            // Stores the marker without subscribing to it or raising the event, and without
            // unsubscribing any marker it replaces.
            set
            {
                Markers[key] = value;
            }
        }
        public bool ContainsKey(string key)
        {
            return Markers.ContainsKey(key);
        }
        public void Add(string key, RollMapMarker value)
        {
            if (Markers.ContainsKey(key))
                return;
            // Removing the handler before adding it keeps one handler per marker even when the
            // same instance is added under several keys, so each change is forwarded once.
            value.RollMapPropertyChanged -= item_PropertyChanged;
            value.RollMapPropertyChanged += item_PropertyChanged;
            Markers.Add(key, value);
            _firePropertyChanged();
        }
        public bool Remove(string key)
        {
            RollMapMarker val;
            // A key mapped to null stays in place and the call reports false.
            if ( Markers.TryGetValue(key, out val) && val != null )
            {
                val.RollMapPropertyChanged -= item_PropertyChanged;
                bool removed = Markers.Remove(key);
                _firePropertyChanged();
                return removed;
            }
            return false;
        }
        public bool TryGetValue(string key, out RollMapMarker value)
        {
            return Markers.TryGetValue(key,out value);
        }
        public void Add(KeyValuePair<string, RollMapMarker> item)
        {
            if (Markers.ContainsKey(item.Key))
                return;
            var val = item.Value;
            val.RollMapPropertyChanged -= item_PropertyChanged;
            val.RollMapPropertyChanged += item_PropertyChanged;
            Markers.Add(item.Key, item.Value);
            _firePropertyChanged();
        }
        /// <summary>
        /// Unsubscribes every marker so removed markers stop forwarding changes. Unlike Remove, no
        /// event is raised, and the Position marker is removed as well.
        /// </summary>
        public void Clear()
        {
            foreach (var val in Markers.Values)
                val.RollMapPropertyChanged -= item_PropertyChanged;
            Markers.Clear();
        }
        #endregion
        #region ICollection<KeyValuePair<string,RollMapMarker> members
        public bool Contains(KeyValuePair<string, RollMapMarker> item)
        {
            return (Markers as ICollection<KeyValuePair<string, RollMapMarker>>).Contains(item);
        }
        public void CopyTo(KeyValuePair<string, RollMapMarker>[] array, int arrayIndex)
        {
            (Markers as ICollection<KeyValuePair<string, RollMapMarker>>).CopyTo(array, arrayIndex);
        }
        public bool Remove(KeyValuePair<string, RollMapMarker> item)
        {
            if (item.Value != null)
            {
                item.Value.RollMapPropertyChanged -= item_PropertyChanged;
                // Removes only when both key and marker match. The marker is compared with the
                // default equality comparer, which for RollMapMarker is reference equality since
                // it does not override Equals.
                bool removed = (Markers as ICollection<KeyValuePair<string, RollMapMarker>>).Remove(item);
                _firePropertyChanged();
                return removed;
            }
            return false;
        }
        #endregion
        #region IEnumerable<KeyValuePair<string,RollMapMarker>> members
        public IEnumerator<KeyValuePair<string, RollMapMarker>> GetEnumerator()
        {
            return Markers.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Markers.GetEnumerator();
        }
        #endregion
    }
}
