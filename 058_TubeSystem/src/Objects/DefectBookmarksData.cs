using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using TubeContracts.Rollmap;
using TubeStorage.Binary;

namespace TubeSystem.Objects
{
	/// <summary>
	/// Class DefectBookmarksData.
	/// </summary>
	public class DefectBookmarksData : IBinaryAccess, IDefectBookmarksData
	{
		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public DefectsData Parent { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DefectBookmarksData"/> class.
		/// </summary>
		/// <param name="aParent"></param>
		public DefectBookmarksData(DefectsData aParent)
		{
			// Starts with a single open interval from 0 to double.MaxValue, so inspection counts
			// as off from the start until an on entry closes it.
			InspectionOffOnCollection = new ListOffOn(200, 0)
			{
				new OffOn {Off = 0, On = double.MaxValue}
			};
			// -1 is returned as the storage size because the serialized list has variable length.
			_fixedStorageSize = -1;

			this.OffOnBookmarksLock = new object();

			this.Parent = aParent;
		}

		/// <summary>
		/// 
		/// </summary>
		public ListOffOn InspectionOffOnCollection;

		private int _fixedStorageSize;

		private bool m_ReverseDirection;
		/// <summary>
		/// Gets or sets a value indicating whether the direction of the defect bookmarks was inverted over the tube length.
		/// </summary>
		/// <value></value>
		public bool ReverseDirection
		{
			get
			{
				return m_ReverseDirection;
			}
			set
			{
				if (value != m_ReverseDirection)
				{
					m_ReverseDirection = value;
				}
			}
		}

		/// <summary>
		/// The _off on bookmarks lock
		/// </summary>
		public object OffOnBookmarksLock = null;

		/// <summary>
		/// Adds the new inspection off entry.
		/// </summary>
		/// <param name="offBookmarkPosition">The off bookmark position.</param>
		public void AddNewInspectionOffEntry(double offBookmarkPosition)
		{
			lock (OffOnBookmarksLock)
			{
				if (InspectionOffOnCollection.Count > 0)
				{
					var last = InspectionOffOnCollection[InspectionOffOnCollection.Count - 1];
					// A position past the last On starts a new open interval; otherwise the last
					// interval is closed just before this position.
					if (offBookmarkPosition > last.On)
					{
						InspectionOffOnCollection.Add(new OffOn { Off = offBookmarkPosition, On = double.MaxValue });
					}
					else
					{
						last.On = offBookmarkPosition - 1;
					}
				}
				else
				{
					InspectionOffOnCollection.Add(new OffOn { Off = offBookmarkPosition, On = double.MaxValue });
				}
			}
		}

		/// <summary>
		/// Adds the new inspection on entry.
		/// </summary>
		/// <param name="onBookmarkPosition">The on bookmark position.</param>
		public void AddNewInspectionOnEntry(double onBookmarkPosition)
		{
			// Unlike the off path this takes no lock, so callers touching the collection
			// concurrently must lock OffOnBookmarksLock themselves.
			if (InspectionOffOnCollection.Count > 0)
			{
				var last = InspectionOffOnCollection[InspectionOffOnCollection.Count - 1];
				// An interval that would start and end at the same position is dropped instead of
				// kept with zero length.
				if (last.Off == onBookmarkPosition)
				{
					// Whenever the begin and the end are the same position, we remove that entry as it is completely useless info for
					// the marked and waste calculation.
					InspectionOffOnCollection.Remove(last);
				}
				else
				{
					last.On = onBookmarkPosition;
				}
			}
		}

		/// <summary>
		/// Clears the specified leavetNotInspected.
		/// </summary>
		/// <param name="leavetNotInspected">if set to <c>true</c> [leavet not inspected].</param>
		public void Clear(bool leavetNotInspected = true)
		{
			lock (OffOnBookmarksLock)
			{
				bool leaveNot = true;
				if (this.InspectionOffOnCollection.Count == 0)
				{
					leaveNot = false;
				}
				else if (this.InspectionOffOnCollection[this.InspectionOffOnCollection.Count - 1].On != double.MaxValue)
				{
					leaveNot = false;
				}
				this.InspectionOffOnCollection.Clear();
				if (leavetNotInspected & leaveNot)
				{
					this.InspectionOffOnCollection.Add(new OffOn { Off = 0, On = double.MaxValue });
				}
			}
		}

		/// <summary>
		/// This is used by the line cam server to make a clone.
		/// </summary>
		/// <param name="other">The other.</param>
		public void AssignFrom(DefectBookmarksData other)
		{
			// Clear(false) leaves the collection empty, so only the copied entries remain.
			Clear(false);
			lock (this.OffOnBookmarksLock)
			{
				foreach (var entry in other.InspectionOffOnCollection)
				{
					// Rebuilds entries through the add methods, so an open On of double.MaxValue
					// is set as is and intervals with Off equal to On are dropped.
					this.AddNewInspectionOffEntry(entry.Off);
					this.AddNewInspectionOnEntry(entry.On);
				}
			}

			Parent = other.Parent;
			m_ReverseDirection = other.ReverseDirection;
		}

		/// <summary>
		/// Truncates the OffOnCollection to repeat.
		/// </summary>
		/// <param name="repeat">The repeat.</param>
		public void TruncateToRepeat(int repeat)
		{
			lock (this.OffOnBookmarksLock)
			{
				// Intervals starting at or beyond repeat are dropped, and a last interval that
				// reaches past repeat becomes open again.
				this.InspectionOffOnCollection.RemoveAll(x => x.Off >= repeat);
				var lastItem = this.InspectionOffOnCollection.LastOrDefault();
				if (lastItem != null)
					if (lastItem.On >= repeat)
						lastItem.On = Double.MaxValue;

			}
		}

		#region IBinaryAccess
		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="reader"></param>
		/// <param name="aObjectVersion"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
		{
			// Replaces the list instance without taking OffOnBookmarksLock.
			InspectionOffOnCollection = io.BinaryRead(reader);
			return _fixedStorageSize;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="writer"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
		{
			io.BinaryWrite(writer, InspectionOffOnCollection);
			return _fixedStorageSize;
		}
		#endregion


		#region IDefectBookmarksData (ReadOnly Interface)
		/// <summary>
		/// Always reports version 0, and the setter ignores any value.
		/// </summary>
		short TubeContracts.IO.IBinaryBase.Version { get => 0; set { } }

		bool TubeContracts.IO.IBinaryBase.IsFixedSize => false;

		int TubeContracts.IO.IBinaryBase.StorageSize => _fixedStorageSize;
		#endregion

	}

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	[DataContract]
	public class LaneDisabledStartStop : IBinaryAccess, TubeContracts.IO.IAssignable
	{
		/// <summary>
		/// The start
		/// </summary>
		[DataMember]
		public double Start;
		/// <summary>
		/// The stop
		/// </summary>
		[DataMember]
		public double Stop;

		private short _version;
		/// <summary>
		/// Two doubles, 16 bytes; the read and write below must stay in this order.
		/// </summary>
		private int _storageSize = sizeof(double) * 2; // = 16;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="from"></param>
		public void AssignFrom(TubeContracts.IO.IAssignable from)
		{
			var other = (LaneDisabledStartStop)from;
			Start = other.Start;
			Stop = other.Stop;
		}

		#region IBinaryAccess
		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="reader"></param>
		/// <param name="aObjectVersion"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
		{
			Start = reader.ReadDouble();
			Stop = reader.ReadDouble();
			return _storageSize;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="writer"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
		{
			writer.Write(Start);
			writer.Write(Stop);
			return _storageSize;
		}
		short TubeContracts.IO.IBinaryBase.Version { get => _version; set { } }

		bool TubeContracts.IO.IBinaryBase.IsFixedSize => true;

		int TubeContracts.IO.IBinaryBase.StorageSize => _storageSize;
		#endregion
	}

	/// <summary>
	/// Class OffOn.
	/// </summary>
	public class OffOn : IBinaryAccess, TubeContracts.IO.IAssignable
	{
		/// <summary>
		/// 
		/// </summary>
		public double Off;
		/// <summary>
		/// 
		/// </summary>
		public double On;

		private short _version;
		/// <summary>
		/// Off then On, 16 bytes; the field order is part of the file format.
		/// </summary>
		private int _storageSize = sizeof(double) * 2; // = 16;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="from"></param>
		public void AssignFrom(TubeContracts.IO.IAssignable from)
		{
			var other = (OffOn)from;
			Off = other.Off;
			On = other.On;
		}

		#region IBinaryAccess
		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="reader"></param>
		/// <param name="aObjectVersion"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
		{
			Off = reader.ReadDouble();
			On = reader.ReadDouble();
			return _storageSize;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="io"></param>
		/// <param name="writer"></param>
		/// <returns></returns>
		int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
		{
			writer.Write(Off);
			writer.Write(On);
			return _storageSize;
		}

		short TubeContracts.IO.IBinaryBase.Version { get => _version; set { } }

		bool TubeContracts.IO.IBinaryBase.IsFixedSize => true;

		int TubeContracts.IO.IBinaryBase.StorageSize => _storageSize;
		#endregion
	}

	/// <summary>
	/// This user ignore zone is NOT the waste zone.
	/// Manual zones can be acknowledged, so they will be shown as OK ones.
	/// </summary>
	public class nqUserIgnoreZone : nqUserZone
	{
		/// <summary>
		/// Marks the zone as dealed with
		/// </summary>
		[XmlIgnore]
		public bool IsMarkedAsAcceptedState;

		/// <summary>
		/// Hide default constructor now
		/// </summary>
		protected nqUserIgnoreZone() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="nqUserIgnoreZone"/> class.
		/// </summary>
		/// <param name="startPosition">The start position.</param>
		/// <param name="stopPosition">The stop position.</param>
		/// <param name="startLane">The start lane.</param>
		/// <param name="stopLane">The stop lane.</param>
		public nqUserIgnoreZone(double startPosition, double stopPosition, int startLane, int stopLane)
			: base(startPosition, stopPosition)
		{
			this.LaneStart = startLane;
			this.LaneStop = stopLane;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			var curr = this;

			return string.Format(
				"Start lane: {0}, Stop lane: {1}, Start repeat: {2}, Stop repeat: {3} .",
				curr.LaneStart, curr.LaneStop, curr.Start,
				curr.Stop);
		}

		/// <summary>
		/// Assigns from.
		/// </summary>
		/// <param name="from">From.</param>
		public override void AssignFrom(TubeContracts.IO.IAssignable from)
		{
			base.AssignFrom(from);
			var other = (nqUserIgnoreZone)from;
			LaneStart = other.LaneStart;
			LaneStop = other.LaneStop;
		}

	}

	/// <summary>
	/// Class UserWasteZone.
	/// </summary>
	public class UserWasteZone : nqUserZone
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UserWasteZone"/> class.
		/// </summary>
		public UserWasteZone() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="UserWasteZone"/> class.
		/// </summary>
		/// <param name="startPosition">The start position.</param>
		/// <param name="stopPosition">The stop position.</param>
		/// <param name="startLane">The start lane.</param>
		/// <param name="stopLane">The stop lane.</param>
		public UserWasteZone(double startPosition, double stopPosition, int startLane, int stopLane)
			: base(startPosition, stopPosition)
		{
			this.LaneStart = startLane;
			this.LaneStop = stopLane;
		}

		/// <summary>
		/// Web zone (zones escluded)
		/// </summary>
		/// <param name="startPosition"></param>
		/// <param name="stopPosition"></param>
		public UserWasteZone(double startPosition, double stopPosition)
			: base(startPosition, stopPosition)
		{
			this.IsWebZone = true;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return string.Format(
				"CutOut: {5}, IsWebZone: {0}, Start lane: {1}, Stop lane: {2}, Start repeat: {3}, Stop repeat: {4}.",
				this.IsWebZone, this.LaneStart, this.LaneStop, this.Start,
				this.Stop, CutOut);
		}

		/// <summary>
		/// Determines whether this instance is ignored.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance is ignored; otherwise, <c>false</c>.
		/// </returns>
		public bool Ignore(LaneState[] laneStates)
		{
			bool ignore = true;
			// Lanes LaneStart..LaneStop are indexed directly, so laneStates must cover them; the
			// zone is ignored only when every lane in it is user-disabled.
			for (int i = LaneStart; i <= LaneStop; i++)
			{
				if (!laneStates[i].HasFlag(LaneState.UserDisabled))
				{
					ignore = false;
					break;
				}
			}
			return ignore;
		}

		/// <summary>
		/// Determines whether the specified error is included in this instance.
		/// </summary>
		/// <param name="error">The error.</param>
		/// <returns><c>true</c> if the specified error is included; otherwise, <c>false</c>.</returns>
		public bool Includes(LaneError error)
		{
			// Both the lane and position bounds are inclusive.
			return error.Lane >= this.LaneStart &&
				error.Lane <= this.LaneStop &&
				error.DefectPosition >= this.Start &&
				error.DefectPosition <= this.Stop;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="from"></param>
		public override void AssignFrom(TubeContracts.IO.IAssignable from)
		{
			base.AssignFrom(from);
			// For any other nqUserZone only the base fields are copied.
			if (from is UserWasteZone)
			{
				var other = (UserWasteZone)from;
				LaneStart = other.LaneStart;
				LaneStop = other.LaneStop;
				CutOut = other.CutOut;
			}
		}


	}
}
