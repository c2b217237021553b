using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeStorage.Binary;
using TubeStorage.Binary.BaseGenericClasses;

namespace TubeSystem.Objects
{
	/// <summary>
	/// 
	/// </summary>
	public class LaneError : IBinaryAccess, IAssignable, IEquatable<LaneError>, ILaneError, IComparable<LaneError>
	{
		private bool m_Accepted;
		/// <summary>
		/// 
		/// </summary>
		public bool Accepted
		{
			get { return m_Accepted; }
		}

		private int m_Lane = -1;
		/// <summary>
		/// 
		/// </summary>
		public int Lane
		{
			get { return m_Lane; }
			set { m_Lane = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public LaneType LaneMask
		{
			get { return LaneType.Get(m_Lane); }
		}

		private int m_Track = -1;
		/// <summary>
		/// 
		/// </summary>
		public int Track
		{
			get { return m_Track; }
			set { m_Track = value; }
		}

		public ILaneImageDefectMatrix DefectMatrix { get; private set; } = NullLaneImageDefectMatrix.Instance;

		/// <summary>
		/// 
		/// </summary>
		public LaneDefectSize DefectSize = LaneDefectSize.Small;

		private double m_DefectPosition = -1;
		/// <summary>
		/// 
		/// </summary>
		public double DefectPosition
		{
			get { return m_DefectPosition; }
		}

		private InspectionDefectType m_DefectType;
		/// <summary>
		/// 
		/// </summary>
		public InspectionDefectType DefectType
		{
			get { return m_DefectType; }
			set { m_DefectType = value; }
		}

		private int m_DefectStorageIndex = -1;
		/// <summary>
		/// 
		/// </summary>
		public int DefectStorageIndex
		{
			get { return m_DefectStorageIndex; }
		}

		private int m_EventStorageIndex = -1;
		/// <summary>
		/// 
		/// </summary>
		public int EventStorageIndex
		{
			get { return m_EventStorageIndex; }
		}

		/// <summary>
		/// 
		/// </summary>
		public short Version { get; set; } = 2;

		/// <summary>
		/// Initializes a new instance of the <see cref="LaneError"/> class.
		/// </summary>
		public LaneError()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LaneError"/> class.
		/// </summary>
		/// <param name="lane">The lane.</param>
		/// <param name="track">The track.</param>
		/// <param name="defectMatrix"></param>
		public LaneError(int lane, int track, ILaneImageDefectMatrix defectMatrix)
		{
			m_Lane = lane;
			m_Track = track;
			this.DefectMatrix = defectMatrix;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LaneError"/> class.
		/// </summary>
		/// <param name="lane">The lane.</param>
		/// <param name="track">The track.</param>
		/// <param name="defectPosition">The defect position.</param>
		/// <param name="defectMatrix">The defect matrix.</param>
		public LaneError(int lane, int track, double defectPosition, ILaneImageDefectMatrix defectMatrix)
			: this(lane, track, defectMatrix)
		{
			m_DefectPosition = defectPosition;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="lane"></param>
		/// <param name="track"></param>
		/// <param name="defectPosition"></param>
		/// <param name="defectMatrix"></param>
		/// <param name="defectStorageIndex"></param>
		/// <param name="eventStorageIndex"></param>
		public LaneError(int lane, int track, double defectPosition, ILaneImageDefectMatrix defectMatrix, int defectStorageIndex, int eventStorageIndex)
			: this(lane, track, defectPosition, defectMatrix)
		{
			m_DefectStorageIndex = defectStorageIndex;
			m_EventStorageIndex = eventStorageIndex;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="toggleTo">To.</param>
		/// <returns>System.Boolean.</returns>
		public bool Toggle(bool? toggleTo = null)
		{
			if (toggleTo.HasValue)
			{
				m_Accepted = toggleTo.Value;
			}
			else
			{
				m_Accepted = !m_Accepted;
			}
			return m_Accepted;
		}

		/// <summary>
		/// Inverts the LaneError according to the flipped coordinate system.
		/// </summary>
		/// <param name="maximum"></param>
		/// <param name="lanes"></param>
		public void Invert(double maximum, int lanes)
		{
			// Mirrors the position about the length, e.g. maximum 100 and position 30 give 70;
			// calling it twice restores the original.
			m_DefectPosition = maximum - m_DefectPosition;
			// Mirrors the lane index, e.g. with 8 lanes lane 0 becomes 7 and lane 7 becomes 0.
			m_Lane = lanes - m_Lane - 1;
		}

		/// <summary>
		/// Equalses the specified other.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns><c>true</c> if equal, <c>false</c> otherwise.</returns>
		public bool Equals(LaneError other)
		{
			if (other == null)
			{
				return false;
			}
			// Equality looks only at DefectPosition, so two errors in different lanes at the same
			// position count as equal.
			return other.DefectPosition == this.DefectPosition;
		}

		/// <summary>
		/// Determines whether this error lies in any zone of the specified zonelist.
		/// </summary>
		/// <param name="zonelist">The zonelist.</param>
		/// <returns><c>true</c> if a zone of the specified zonelist includes this error; otherwise, <c>false</c>.</returns>
		public bool Intersects(ListUserWasteZone zonelist)
		{
			if (zonelist == null)
				return false;
			// The zone list is enumerated untyped, so each item is cast back to UserWasteZone
			// before testing.
			foreach (var _ in zonelist)
			{
				var iz = (UserWasteZone)_;
				if (iz.Includes(this))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the [is closer than] [the specified other].
		/// </summary>
		/// <param name="refPos">The ref position.</param>
		/// <param name="other">The other.</param>
		/// <returns><c>true</c> if [is closer than] [the specified other]; otherwise, <c>false</c>.</returns>
		public bool IsCloserThan(double refPos, double other)
		{
			// The absolute difference is used, so a defect on either side of refPos is measured alike.
			if (Math.Abs(this.DefectPosition - refPos) < other)
				return true;
			return false;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return string.Format("DefectPosition: {0}, Accepted: {1}, DefectStorageIndex: {2}, EventStorageIndex: {3}",
				this.DefectPosition, this.Accepted, this.DefectStorageIndex, this.EventStorageIndex);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator <(LaneError left, LaneError right)
		{
			// A null right operand makes this and the other comparison operators return true; a
			// null left operand throws.
			return right == null || left.DefectPosition < right.DefectPosition;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator >(LaneError left, LaneError right)
		{
			return right == null || left.DefectPosition > right.DefectPosition;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator <=(LaneError left, LaneError right)
		{
			return right == null || left.DefectPosition <= right.DefectPosition;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator >=(LaneError left, LaneError right)
		{
			return right == null || left.DefectPosition >= right.DefectPosition;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public LaneError Clone()
		{
			var clone = new LaneError();
			clone.AssignFrom(this);
			// AssignFrom does not copy Accepted, so the clone copies it here.
			clone.m_Accepted = m_Accepted;
			return clone;
		}

		/// <summary>
		/// Serialized size in bytes: 8 + 4 * 6 + 2 = 34; it must match the fields written and read
		/// below.
		/// </summary>
		const int m_storageSize = sizeof(double) + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(short) + sizeof(int) + sizeof(int);
		
		#region IBinaryAccess
		/// <summary>
		/// Reads the binary.
		/// </summary>
		/// <param name="io">The io.</param>
		/// <param name="reader">The reader.</param>
		/// <param name="aObjectVersion">The object version.</param>
		int IBinaryAccess.BinaryRead(TubeStorage.Binary.IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
		{
			// Fields are read in exactly the order BinaryWrite writes them; changing either side
			// breaks existing files.
			m_DefectPosition = reader.ReadDouble();
			m_DefectStorageIndex = reader.ReadInt32();
			m_EventStorageIndex = reader.ReadInt32();
			m_Lane = reader.ReadInt32();
			m_Track = reader.ReadInt32();
			// The stored version overwrites the in-memory default, and aObjectVersion is not
			// consulted.
			Version = reader.ReadInt16();
			m_DefectType = (InspectionDefectType)reader.ReadInt32();
			DefectSize = (LaneDefectSize)reader.ReadInt32();
			return m_storageSize;
		}

		/// <summary>
		/// Writes the binary.
		/// </summary>
		/// <param name="io">The io.</param>
		/// <param name="writer">The writer.</param>
		int IBinaryAccess.BinaryWrite(TubeStorage.Binary.IBinaryTypeIO io, BinaryWriter writer)
		{
			writer.Write(DefectPosition); // 8
			writer.Write(DefectStorageIndex); // 4
			writer.Write(EventStorageIndex); // 4
			writer.Write(Lane); // 4
			writer.Write(Track); // 4
			writer.Write(Version); //2
			writer.Write((int)DefectType); // 4
			writer.Write((int)DefectSize); // 4
			return m_storageSize;
		}
		#endregion

		#region IComparable<LaneError> Members

		/// <summary>
		/// 
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>System.Int32.</returns>
		public int CompareTo(LaneError other)
		{
			// Throws when other is null, unlike the comparison operators.
			if (this.DefectPosition > other.DefectPosition)
				return 1;
			else if (this.DefectPosition == other.DefectPosition)
				return 0;
			else
				return -1;
		}

		#endregion

		#region IAssignable Members

		/// <summary>
		/// 
		/// </summary>
		/// <param name="from">From.</param>
		public void AssignFrom(IAssignable from)
		{
			// Throws InvalidCastException for any type other than LaneError.
			var other = (LaneError)from;
			m_DefectPosition = other.DefectPosition;
			m_DefectStorageIndex = other.DefectStorageIndex;
			m_EventStorageIndex = other.EventStorageIndex;
			m_Lane = other.Lane;
			m_Track = other.Track;
			DefectSize = other.DefectSize;
			DefectType = other.DefectType;
			DefectMatrix = other.DefectMatrix;
		}

		#endregion

		#region IBinaryBase
		bool IBinaryBase.IsFixedSize => true;

		int IBinaryBase.StorageSize => m_storageSize;
		#endregion
	}

	/// <summary>
	/// 
	/// </summary>
	public class ListOffOn : BinaryList<OffOn>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListOffOn"/> class.
		/// </summary>
		public ListOffOn() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListOffOn"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		protected ListOffOn(int capacity) : base(capacity) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListOffOn"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="remoteUpdateBit">The remote update bit.</param>
		public ListOffOn(int capacity, int remoteUpdateBit) : base(capacity, remoteUpdateBit) { }


		/// <summary>
		/// Gets the full type.
		/// </summary>
		/// <value>The type of the full.</value>
		public override Type FullType { get { return typeof(ListOffOn); } }

		/// <summary>
		/// Inverts the entries.
		/// </summary>
		/// <param name="maximum">The maximum.</param>
		/// <param name="lanes">The lanes.</param>
		public override void InvertEntries(double maximum, int lanes)
		{
			foreach (var entry in this)
			{
				// An open end (On at double.MaxValue) is clamped to maximum first, so the mirrored
				// Off stays finite.
				double tmp = entry.On > maximum ? maximum : entry.On;
				// A negative Off is clamped to 0 so the mirrored On does not exceed maximum.
				entry.On = maximum - (entry.Off < 0 ? 0 : entry.Off);
				entry.Off = maximum - tmp;
			}
			// Mirroring turns ascending order into descending order, so the list is reversed to
			// restore it.
			base.Reverse();
		}
	}

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	[CollectionDataContract]
	public class ListLaneDisabled : BinaryList<LaneDisabledStartStop>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneDisabled"/> class.
		/// </summary>
		public ListLaneDisabled() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneDisabled"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		protected ListLaneDisabled(int capacity) : base(capacity) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneDisabled"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="remoteUpdateBit">The remote update bit.</param>
		public ListLaneDisabled(int capacity, int remoteUpdateBit) : base(capacity, remoteUpdateBit) { }

		/// <summary>
		/// Gets the full type.
		/// </summary>
		/// <value>The type of the full.</value>
		public override Type FullType { get { return typeof(ListLaneDisabled); } }
		/// <summary>
		/// Inverts the entries.
		/// </summary>
		/// <param name="maximum">The maximum.</param>
		/// <param name="lanes">The lanes.</param>
		public override void InvertEntries(double maximum, int lanes)
		{
			foreach (var entry in this)
			{
				// Start and Stop swap roles when mirrored, so the old Stop is held before it is
				// overwritten.
				double tmp = entry.Stop;
				entry.Stop = maximum - entry.Start;
				entry.Start = maximum - tmp;
			}
			base.Reverse(); // keep entries ordered by Start
		}
	}

	/// <summary>
	/// 
	/// </summary>
	public class ListLaneWaste : BinaryList<WasteStartStop>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneWaste"/> class.
		/// </summary>
		public ListLaneWaste() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneWaste"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		protected ListLaneWaste(int capacity) : base(capacity) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneWaste"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="remoteUpdateBit">The remote update bit.</param>
		public ListLaneWaste(int capacity, int remoteUpdateBit) : base(capacity, remoteUpdateBit) { }

		/// <summary>
		/// Determines if the specified position is marked as waste.
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public WasteStartStop IsWaste(double position)
		{
			return Find(x => x.Start <= position && position <= x.Stop);
		}

		/// <summary>
		/// Gets the full type.
		/// </summary>
		/// <value>The type of the full.</value>
		public override Type FullType { get { return typeof(ListLaneWaste); } }
		/// <summary>
		/// Inverts the entries.
		/// </summary>
		/// <param name="maximum">The maximum.</param>
		/// <param name="lanes">The lanes.</param>
		public override void InvertEntries(double maximum, int lanes)
		{
			foreach (var entry in this)
			{
				// Stop is clamped to maximum and Start to 0 before mirroring, so both mirrored
				// ends stay within 0..maximum.
				double tmp = entry.Stop > maximum ? maximum : entry.Stop;
				entry.Stop = maximum - (entry.Start < 0 ? 0 : entry.Start);
				entry.Start = maximum - tmp;
			}
			base.Reverse();
		}
	}

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	[CollectionDataContract]
	public class ListLaneError : BinaryList<LaneError>
	{
		/// <summary>
		/// Gets a value indicating whether this instance is inverted.
		/// </summary>
		/// <value><c>true</c> if inverted; otherwise, <c>false</c>.</value>
		public bool IsInverted { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneError"/> class.
		/// </summary>
		public ListLaneError() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneError"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		public ListLaneError(int capacity) : base(capacity) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListLaneError"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="remoteUpdateBit">The remote update bit.</param>
		public ListLaneError(int capacity, int remoteUpdateBit) : base(capacity, remoteUpdateBit) { }

		/// <summary>
		/// Gets the full type.
		/// </summary>
		/// <value>The type of the full.</value>
		public override Type FullType { get { return typeof(ListLaneError); } }
		/// <summary>
		/// Inverts the entries.
		/// </summary>
		/// <param name="maximum"></param>
		/// <param name="lanes">The lanes.</param>
		public override void InvertEntries(double maximum, int lanes)
		{
			foreach (var entry in this)
			{
				entry.Invert(maximum, lanes);
			}
			base.Reverse(); // keep entries ordered by Start
			// Flips on each call, so two inversions bring the list back to its original
			// orientation.
			IsInverted = !IsInverted;
		}

		/// <summary>
		/// Reset to.
		/// </summary>
		/// <param name="repeat">The repeat.</param>
		public void ResetTo(int repeat)
		{
			// Iterates backwards so RemoveAt does not shift entries that have not been visited
			// yet.
			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this[i].DefectPosition >= repeat)
				{
					this.RemoveAt(i);
				}
			}
			// Runs after the removals, so those removals are not kept as pending local changes.
			ResetLocalChanges();
		}
	}

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	[CollectionDataContract]
	public class ListUserWasteZone : BinaryList<UserWasteZone>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListUserWasteZone"/> class.
		/// </summary>
		public ListUserWasteZone() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListUserWasteZone"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		public ListUserWasteZone(int capacity) : base(capacity) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ListUserWasteZone"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="remoteUpdateBit">The remote update bit.</param>
		public ListUserWasteZone(int capacity, int remoteUpdateBit) : base(capacity, remoteUpdateBit) { }

		/// <summary>
		/// Gets the full type.
		/// </summary>
		/// <value>The type of the full.</value>
		public override Type FullType { get { return typeof(ListUserWasteZone); } }

		/// <summary>
		/// Inverts the entries.
		/// </summary>
		/// <param name="maximum">The maximum.</param>
		/// <param name="lanes">The lanes.</param>
		public override void InvertEntries(double maximum, int lanes)
		{
			foreach (var entry in this)
			{
				double tmp = entry.Stop;
				entry.Stop = maximum - entry.Start;
				entry.Start = maximum - tmp;
				// Lanes are mirrored like LaneError.Invert, and Min/Max keep LaneStart no greater
				// than LaneStop.
				var low = lanes - entry.LaneStart - 1;
				var high = lanes - entry.LaneStop - 1;
				entry.LaneStart = Math.Min(low, high);
				entry.LaneStop = Math.Max(low, high);
			}
			base.Reverse(); // keep entries ordered by Start
		}
	}
}
