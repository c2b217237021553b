/*
 * Keeps the repeats of one roll in a list capped at maxRepeats and answers counting and defect
 * queries over them. m_Count is the number of repeats the roll has seen and may exceed the list,
 * while the list may also hold entries past m_Count that RemoveRepeat took back and RestoreRepeat
 * can return. Every add goes through Next, which picks the slot and updates LastHandledRepeat;
 * every query goes through Stored, which limits the caller's repeatCount to repeats that are both
 * counted and kept, or through Get, which gives null for any ID outside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilato.Licensing;
using JalbeNix.RollCounter.Objects;
using JalbeNix.ServiceRegistry;
using RollCounter.Interfaces;
using RollCounter.Objects;
using TubeContracts.Enums;
using TubeContracts.Extensions;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.Infrastructure;

namespace JalbeNix.RollCounter
{
	/// <summary>
	/// The repeats of one roll in the order they were added; a repeat ID is its index. At most
	/// maxRepeats repeats are kept: later ones are still counted and evaluated, but not stored.
	/// </summary>
	internal class Repeats : IRepeats
	{
		private readonly int m_MaxRepeats;
		private readonly List<Repeat> m_Repeats = new List<Repeat>();
		/// <summary>
		/// Repeats of the roll so far, stored or not; with maxRepeats 1000 and 1200 added it is
		/// 1200 while the list holds 1000.
		/// </summary>
		private int m_Count;
		/// <summary>
		/// How many list entries just past m_Count are removed but restorable; any new repeat sets
		/// it back to 0.
		/// </summary>
		private int m_Removed;

		public Repeats(int maxRepeats)
		{
			m_MaxRepeats = maxRepeats;
		}

		public int Count => m_Count;

		public int RollNumber { get; set; }

		public IRepeat LastHandledRepeat { get; private set; }

		public bool LastRepeatInspected => LastHandledRepeat?.Inspected ?? false;

		/// <summary>
		/// Sums over stored repeats only, so repeats past the cap add nothing.
		/// </summary>
		public int MeasurementDefectCount => Stored(m_Count).Sum(r => r.MeasurementDefectCount);

		#region IRepeats

		public IRepeat AddInspectedRepeat(LaneDefectSize[] laneDefects, int imageCount, ref LaneType laneDefectMask, int[,] inspectionResults, ILane[] laneStates, bool[] imageLineDefectDetected)
		{
			var repeat = Next();
			repeat.SetInspectionResult(laneDefects, imageCount, ref laneDefectMask, inspectionResults, laneStates, imageLineDefectDetected);
			return repeat;
		}

		public IRepeat DuplicateLast(ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification maxLaneDefectSize)
		{
			// LastHandledRepeat is set by Next even for a repeat beyond the cap, so the last
			// repeat can be copied whether or not it was stored.
			var last = LastHandledRepeat as Repeat;
			if (last == null)
				return null;

			var repeat = Next();
			repeat.SetResult(last, ref laneDefectMask, imageLineDefectDetected, maxLaneDefectSize);
			return repeat;
		}

		public IRepeat AddNotInspectedRepeat(int imageCount, int laneCount, LaneType laneNotInspectedMask)
		{
			var repeat = Next();
			repeat.SetNotInspected(imageCount, laneCount, laneNotInspectedMask);
			return repeat;
		}

		public IRepeat RestoreRepeat()
		{
			if (m_Removed == 0)
				return null;

			// After removing two of five stored repeats, m_Count is 3 and m_Removed 2; a restore
			// makes them 4 and 1 and brings back entry 3, still in the list because Next was not
			// called in between.
			m_Removed--;
			m_Count++;
			LastHandledRepeat = m_Repeats[m_Count - 1];
			return LastHandledRepeat;
		}

		public IRepeat RemoveRepeat()
		{
			// Only stored repeats can be restored later.
			if (m_Count == 0 || m_Count > m_Repeats.Count)
				return null;

			var repeat = m_Repeats[m_Count - 1];
			m_Count--;
			m_Removed++;
			// The new last is the one before the removed repeat, or none when the roll is empty
			// again.
			LastHandledRepeat = m_Count > 0 ? m_Repeats[m_Count - 1] : null;
			return repeat;
		}

		public void Clear()
		{
			m_Repeats.Clear();
			m_Count = 0;
			m_Removed = 0;
			LastHandledRepeat = null;
		}

		#endregion

		#region IRollCounterWrite

		public IRepeat AddMeasurementResults(IMeasurementResult[] results, int repeatID)
		{
			// Results for an ID past the cap or not yet added are dropped and null is returned.
			var repeat = Get(repeatID);
			repeat?.AddMeasurementResults(results);
			return repeat;
		}

		public IRepeat AddDeltaEResults(IDeltaEInspectionResult[] results, int repeatID)
		{
			var repeat = Get(repeatID);
			repeat?.AddDeltaEResults(results);
			return repeat;
		}

		public IRepeat AddBarcodeResults(IBarcodeInspectionResult[] results, int repeatID)
		{
			var repeat = Get(repeatID);
			repeat?.AddBarcodeResults(results);
			return repeat;
		}

		public IRepeat AddNumberRecognitionResults(INumberRecognitionResult[] results, int repeatID)
		{
			var repeat = Get(repeatID);
			repeat?.AddNumberRecognitionResults(results);
			return repeat;
		}

		#endregion

		#region IRollCounterRead

		/// <summary>
		/// currentRoll is not read; both cases give RollNumber.
		/// </summary>
		public int GetRollNumber(bool currentRoll) => RollNumber;

		public int GetRepeatCount() => m_Count;

		public int GetLabelCount(int repeatCount) => Stored(repeatCount).Sum(r => r.LabelCount);

		/// <summary>
		/// A repeat counts for the lane only when it has more labels than the lane index.
		/// </summary>
		public int GetLabelCountOfLane(int lane, int repeatCount) => Stored(repeatCount).Count(r => lane < r.LabelCount);

		public int GetImageCount(int repeatCount) => Stored(repeatCount).Sum(r => r.ImageCount);

		/// <summary>
		/// Images one lane passes through over the counted repeats, whatever its index.
		/// </summary>
		public int GetImageCountOfLane(int repeatCount) => Stored(repeatCount).Sum(r => r.ImageCountPerLane);

		public int GetDefectiveRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			return Stored(repeatCount).Count(r => r.IsDefective(filter, inspectionOffAsDefect));
		}

		public int GetDefectiveLabelCount(bool defectForNotInspected, LaneDefectSize size, int repeatCount)
		{
			return Stored(repeatCount).Sum(r => r.GetDefectiveLabelCount(size, defectForNotInspected));
		}

		public int GetDefectiveImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			return Stored(repeatCount).Sum(r => r.GetDefectiveImageCount(filter, inspectionOffAsDefect));
		}

		public int GetDefectiveImageCountOfSize(LaneDefectSize size, int repeatCount)
		{
			return Stored(repeatCount).Sum(r => r.GetDefectiveImageCountOfSize(size));
		}

		public int GetDefectiveImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			return Stored(repeatCount).Sum(r => r.GetDefectiveImageCountPerLane(lane, inspectionOffAsDefect, filter));
		}

		public int GetDefectiveImageCountOfLaneOfSize(int lane, LaneDefectSize small, int repeatCount)
		{
			return Stored(repeatCount).Sum(r => r.GetDefectiveImageCountOfLaneOfSize(lane, small));
		}

		public int GetGoodRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			// Good repeats are the rest of the counted ones, e.g. 10 counted with 3 defective
			// leaves 7.
			return Stored(repeatCount).Count() - GetDefectiveRepeatCount(inspectionOffAsDefect, filter, repeatCount);
		}

		public int GetGoodImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			return GetImageCount(repeatCount) - GetDefectiveImageCount(inspectionOffAsDefect, filter, repeatCount);
		}

		public int GetGoodImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
		{
			return GetImageCountOfLane(repeatCount) - GetDefectiveImageCountOfLane(lane, inspectionOffAsDefect, filter, repeatCount);
		}

		public int GetNotInspectedRepeatCount(int repeatCount) => Stored(repeatCount).Count(r => !r.Inspected);

		public int GetNotInspectedLabelCount(int repeatCount) => Stored(repeatCount).Sum(r => r.GetNotInspectedLabelCount());

		public int GetNotInspectedImageCount(int repeatCount) => Stored(repeatCount).Sum(r => r.GetNotInspectedImageCount());

		public int GetNotInspectedImageCountOfLane(int lane, int repeatCount) => Stored(repeatCount).Sum(r => r.GetNotInspectedImageCountOfLane(lane));

		#endregion

		#region IRollCounterObjectQueries

		/// <summary>
		/// Ranges in images of a lane along the roll, as the defects of GetDefects are placed.
		/// </summary>
		public IInterval[] GetNotInspectedIntervals(int repeatCount) => GetIntervals(repeatCount, r => !r.Inspected);

		/// <summary>
		/// A repeat joins a lane's interval when that lane was not inspected in it.
		/// </summary>
		public IInterval[] GetNotInspectedLaneIntervals(int lane, int repeatCount) => GetIntervals(repeatCount, r => !r.LaneInspected(lane));

		/// <summary>
		/// (lane, image, size) of each defective image; the image is counted along the roll.
		/// </summary>
		public (int, int, LaneDefectSize)[] GetDefects(LaneDefectSize? sizeFilter, int repeatCount)
		{
			var defects = new List<(int, int, LaneDefectSize)>();
			int offset = 0;
			foreach (var repeat in Stored(repeatCount))
			{
				// Image indices within a repeat are shifted by the images per lane of the repeats
				// before it: with 4 per lane, image 1 of the second repeat becomes 5.
				foreach (var (lane, image, size) in repeat.GetDefects(sizeFilter))
					defects.Add((lane, offset + image, size));
				offset += repeat.ImageCountPerLane;
			}
			return defects.ToArray();
		}

		public (double, int)[] GetMeasurementDefects(int repeat) => Get(repeat)?.MeasurementDefects;

		public (double, int)[] GetDeltaEDefects(int repeat) => Get(repeat)?.DeltaEDefects;

		public (string, string, int)[] GetBarcodeDefects(int repeat) => Get(repeat)?.BarcodeDefects;

		public (string, int)[] GetNumberRecognitionDefects(int repeat) => Get(repeat)?.NumberRecognitionDefects;

		#endregion

		private IEnumerable<Repeat> Stored(int repeatCount)
		{
			// repeatCount 1500 with m_Count 1200 and 1000 stored takes the first 1000; repeatCount
			// 0 or less takes none.
			return m_Repeats.Take(Math.Min(Math.Min(repeatCount, m_Count), m_Repeats.Count));
		}

		private Repeat Get(int repeatID)
		{
			return repeatID >= 0 && repeatID < m_Count && repeatID < m_Repeats.Count ? m_Repeats[repeatID] : null;
		}

		/// <summary>
		/// A new repeat ends what RestoreRepeat could bring back. Repeat objects are not reused:
		/// Repeat.Reset keeps the feature defect counts.
		/// </summary>
		private Repeat Next()
		{
			m_Removed = 0;
			var repeat = new Repeat(ServiceExtensions.Services[ServiceType.License] as ILicenseService);
			// A slot freed by RemoveRepeat is overwritten, so the removed repeat is gone; past the
			// cap nothing is stored.
			if (m_Count < m_Repeats.Count)
				m_Repeats[m_Count] = repeat;
			else if (m_Count < m_MaxRepeats)
				m_Repeats.Add(repeat);

			// Counted even when not stored, so repeat IDs keep matching the position in the roll.
			m_Count++;
			LastHandledRepeat = repeat;
			return repeat;
		}

		/// <summary>
		/// Runs of consecutive not-inspected repeats merge into one interval of image positions
		/// along the roll.
		/// </summary>
		private static IInterval[] GetIntervals(IEnumerable<Repeat> repeats, Func<Repeat, bool> notInspected)
		{
			var intervals = new List<IInterval>();
			Interval current = null;
			int offset = 0;
			foreach (var repeat in repeats)
			{
				int end = offset + repeat.ImageCountPerLane - 1;
				// With 3 images per lane and repeats inspected, not, not, inspected, this yields
				// one interval from 3 to 8; an inspected repeat ends the run.
				if (!notInspected(repeat))
					current = null;
				else if (current != null)
					current.Stop = end;
				else
					intervals.Add(current = new Interval { Start = offset, Stop = end });
				offset = end + 1;
			}
			return intervals.ToArray();
		}

		private IInterval[] GetIntervals(int repeatCount, Func<Repeat, bool> notInspected) => GetIntervals(Stored(repeatCount), notInspected);
	}
}
