/*
 * Holds the inspection outcome of one repeat: lane and label results kept in a Lanes object, plus
 * per-zone results of measurement, DeltaE, barcode and number recognition. Lane results arrive
 * through SetInspectionResult, SetNotInspected or SetResult. Feature results arrive through the
 * Add methods, which write by zone position and count failures. The Inspected flag steers the
 * count queries: while it is false, most of them return lane, label or image totals instead of
 * asking Lanes. Reset clears the flag, the lane data and the feature arrays so the object can be
 * reused.
 */
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Inspection.RollCounter;

namespace JalbeNix.RollCounter.Objects
{
	[System.Diagnostics.DebuggerDisplay("Inspected: {Inspected}")]
	internal class Repeat : IRepeat
	{
		/// <summary>
		/// One slot per zone; the enum codes are stored as int. Each array is created once in the
		/// constructor and only overwritten or zeroed afterwards.
		/// </summary>
		private (double Diff, int Error)[] m_MeasurementDefects;
		private (double DeltaE, int DefectCode)[] m_DeltaEDefects;
		private (string Data, string GradingResult, int DefectCode)[] m_BarcodeDefects;
		private (string Data, int DefectCode)[] m_NumberRecognitionDefects;
		private Lanes m_Lanes = new Lanes();

		public Repeat(ILicenseService licenseService)
		{
			var distanceMonitoringSettings = ServiceExtensions.Settings[SettingsType.DistanceMonitoring] as IDistanceMonitoringSettings;
			// Zone capacity comes from settings. Add methods index by result position, so a result
			// array must not be longer than this.
			m_MeasurementDefects = new (double, int)[distanceMonitoringSettings.MaximumNumberOfZonesAllowed];

			// Each optional feature needs both its own licence and the label-inspection licence.
			// Without them, its array stays null.
			bool deltaEFeatureEnabled = licenseService.IsLicenseFeatureEnabled(Licenses.DeltaEFeatureCode) && licenseService.IsLicenseFeatureEnabled(Licenses.LabelInspectionLicenseFeatureCode);
			bool barcodeFeatureEnabled = licenseService.IsLicenseFeatureEnabled(Licenses.BarcodeFeatureCode) && licenseService.IsLicenseFeatureEnabled(Licenses.LabelInspectionLicenseFeatureCode);
			bool numberingFeatureEnabled = licenseService.IsLicenseFeatureEnabled(Licenses.NumberRecognitionFeatureCode) && licenseService.IsLicenseFeatureEnabled(Licenses.LabelInspectionLicenseFeatureCode);

			if (deltaEFeatureEnabled)
			{
				var deltaESettings = ServiceExtensions.Settings[SettingsType.DeltaE] as IDeltaESystemSettings;
				m_DeltaEDefects = new (double, int)[deltaESettings.MaximumNumberOfZones];
			}

			if (barcodeFeatureEnabled)
			{
				var barcodeSettings = ServiceExtensions.Settings[SettingsType.Barcode] as IBarcodeSystemSettings;
				m_BarcodeDefects = new (string, string, int)[barcodeSettings.MaximumNumberOfZones];
			}

			if (numberingFeatureEnabled)
			{
				var numberRecognitionSettings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as INumberRecognitionSystemSettings;
				m_NumberRecognitionDefects = new (string, int)[numberRecognitionSettings.MaximumNumberOfZones];
			}
		}

		/// <summary>
		/// Set only by SetInspectionResult, copied by SetResult and cleared by Reset.
		/// SetNotInspected leaves it as it is.
		/// </summary>
		public bool Inspected { get; private set; }

		public int ImageCount => m_Lanes.ImageCount;

		public int ImageCountPerLane => m_Lanes.ImageCountPerLane;

		public int LabelCount => m_Lanes.LabelCount;

		public int MeasurementDefectCount { get; private set; }
		public int DeltaEDefectCount { get; private set; }
		public int BarcodeDefectCount { get; private set; }
		public int NumberRecognitionDefectCount { get; private set; }

		#region IRepeat

		/// <summary>
		/// Each getter returns a fresh copy, so callers cannot change the stored results.
		/// </summary>
		public (double, int)[] MeasurementDefects => m_MeasurementDefects.ToArray();
		public (double, int)[] DeltaEDefects => m_DeltaEDefects.ToArray();
		public (string, string, int)[] BarcodeDefects => m_BarcodeDefects.ToArray();
		public (string, int)[] NumberRecognitionDefects => m_NumberRecognitionDefects.ToArray();

		/// <summary>
		/// A lane counts as inspected unless its bit is set in the not-inspected mask that Lanes
		/// holds.
		/// </summary>
		public bool LaneInspected(int lane)
		{
			return !m_Lanes.LaneNotInspectedMask.IsSet(lane);
		}

		public bool IsDefective(LaneDefectSize size, bool defectForNotInspected, bool measurementAsDefect, bool deltaEAsDefect, bool numberingAsDefect, bool barcodeAsDefect)
		{
			// For an uninspected repeat, the caller's flag alone decides, and no lane or feature
			// result is checked.
			if (!Inspected)
				return defectForNotInspected;

			// Each feature counts only when its flag asks for it, and evaluation stops at the
			// first hit. For example, clean lanes with measurementAsDefect true and one failed
			// zone return true.
			return HasInspectionDefect(size, defectForNotInspected) ||
				(measurementAsDefect && HasMeasurementDefect) ||
				(barcodeAsDefect && HasBarcodeDefect) ||
				(deltaEAsDefect && HasDeltaEDefect) ||
				(numberingAsDefect && HasNumberRecognitionDefect);
		}

		public bool HasInspectionDefect(LaneDefectSize size, bool defectForNotInspected)
		{
			return m_Lanes.HasDefect(size, defectForNotInspected);
		}

		public bool HasMeasurementDefect => MeasurementDefectCount > 0;
		public bool HasDeltaEDefect => DeltaEDefectCount > 0;
		public bool HasBarcodeDefect => BarcodeDefectCount > 0;
		public bool HasNumberRecognitionDefect => NumberRecognitionDefectCount > 0;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetInspectionResult(LaneDefectSize[] laneDefects, int images, ref LaneType laneDefectMask, int[,] inspectionResults, ILane[] laneStates, bool[] imageLineDefectDetected)
		{
			// Marking the repeat inspected makes the count queries use lane data instead of
			// totals.
			Inspected = true;
			m_Lanes.SetInspectionResult(laneDefects, images, ref laneDefectMask, inspectionResults, laneStates, imageLineDefectDetected);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetNotInspected(int images, int lanes, LaneType lanesNotInspectedMask)
		{
			// Passes lanes before images, the reverse of this method's own parameter order.
			// Inspected is not changed.
			m_Lanes.SetNotInspected(lanes, images, lanesNotInspectedMask);
		}

		public void SetResult(Repeat other, ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification sizes)
		{
			// Copies only the inspected flag and the lane results. Feature results and their
			// counters stay as they are.
			Inspected = other.Inspected;
			m_Lanes.Set(other.m_Lanes, ref laneDefectMask, imageLineDefectDetected, sizes);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddMeasurementResults(IMeasurementResult[] results)
		{
			// Results fill slots from zone 0 upward. Each non-Success error adds one to the
			// counter, which keeps growing across calls. Three zones with one failure add 1.
			for (int i = 0; i < results.GetLength(0); i++)
			{
				var result = results[i];
				var error = result.MeasurementError;

				m_MeasurementDefects[i] = (result.DifferenceInMillimeter, (int)error);

				if (error != MeasurementFailure.Success)
					MeasurementDefectCount++;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddDeltaEResults(IDeltaEInspectionResult[] results)
		{
			for (int i = 0; i < results.GetLength(0); i++)
			{
				var result = results[i];
				var defect = result.DefectCode;

				// Same pattern as measurement: every result is stored, but only codes other than
				// Success are counted.
				m_DeltaEDefects[i] = (result.DeltaE, (int)defect);

				if (defect != DeltaEDefectType.Success)
					DeltaEDefectCount++;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddBarcodeResults(IBarcodeInspectionResult[] results)
		{
			for (int i = 0; i < results.GetLength(0); i++)
			{
				var result = results[i];
				var defect = result.DefectCode;

				// Everything except NoError is counted as a barcode defect. Data and grading are
				// kept for every zone.
				m_BarcodeDefects[i] = (result.Data, result.GradingResult, (int)defect);

				if (defect != BarcodeDetectionErrorId.NoError)
					BarcodeDefectCount++;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddNumberRecognitionResults(INumberRecognitionResult[] results)
		{
			for (int i = 0; i < results.GetLength(0); i++)
			{
				var result = results[i];
				var defect = result.DefectCode;

				// Everything except NoError is counted as a number-recognition defect.
				m_NumberRecognitionDefects[i] = (result.Data, (int)defect);

				if (defect != NumberRecognitionErrorId.NoError)
					NumberRecognitionDefectCount++;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetDefectiveLabelCount(LaneDefectSize size = LaneDefectSize.Small, bool defectForNotInspected = false)
		{
			// no inspection or not inspected labels count as defective label -> all labels are defective
			if (defectForNotInspected && !Inspected)
			{
				return m_Lanes.LabelCount;
			}

			// When inspected, or when not-inspected labels are not treated as defects, Lanes
			// counts them using the size filter and passes the flag on.
			return m_Lanes.GetDefectiveLabelCount(size, defectForNotInspected);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetDefectiveImageCount(LaneDefectSize size = LaneDefectSize.Small, bool defectForNotInspected = false)
		{
			// no inspection or not inspected labels count as defective label -> all labels are defective
			if (defectForNotInspected && !Inspected)
			{
				return m_Lanes.ImageCount;
			}

			// Mirrors the label count: the Lanes totals apply only when the repeat is uninspected
			// and the flag is set.
			return m_Lanes.GetDefectiveImageCount(size, defectForNotInspected);
		}

		#endregion

		#region private

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetNotInspectedLabelCount()
		{
			// A repeat that was never inspected reports all of its labels as not inspected.
			if (!Inspected)
			{
				return m_Lanes.LabelCount;
			}
			return m_Lanes.NotInspectedLabelCount;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetNotInspectedImageCount()
		{
			if (!Inspected)
			{
				return m_Lanes.ImageCount;
			}
			return m_Lanes.NotInspectedImageCount;
		}

		internal int GetNotInspectedImageCountOfLane(int lane)
		{
			if (!Inspected)
			{
				// Without inspection, every image of the lane counts as not inspected.
				return m_Lanes.ImageCountPerLane;
			}
			return m_Lanes.NotInspectedImageCountOfLane(lane);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public (int, int, LaneDefectSize)[] GetDefects(LaneDefectSize? sizeFilter)
		{
			return m_Lanes.GetDefects(sizeFilter);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetDefectiveImageCountPerLane(int laneID, bool inspectionOffAsDefect, LaneDefectSize sizeFilter)
		{
			// Only an uninspected repeat with inspection-off treated as a defect reports every
			// image of the lane. All other cases ask Lanes.
			if (Inspected || !inspectionOffAsDefect)
			{
				return m_Lanes.GetDefectiveImageCountPerLane(laneID, inspectionOffAsDefect, sizeFilter);
			}
			return m_Lanes.ImageCountPerLane;
		}

		internal int GetDefectiveImageCountOfSize(LaneDefectSize size)
		{
			return m_Lanes.GetDefectiveImageCountOfSize(size);
		}

		internal int GetDefectiveImageCountOfLaneOfSize(int lane, LaneDefectSize size)
		{
			return m_Lanes.GetDefectiveImageCountOfLaneOfSize(lane, size);
		}

		internal void Reset()
		{
			// Arrays are zeroed in place and kept. The null checks skip the features that have no
			// licence.
			Array.Clear(m_MeasurementDefects, 0, m_MeasurementDefects.Length);
			if (m_DeltaEDefects != null)
				Array.Clear(m_DeltaEDefects, 0, m_DeltaEDefects.Length);
			if (m_BarcodeDefects != null)
				Array.Clear(m_BarcodeDefects, 0, m_BarcodeDefects.Length);
			if (m_NumberRecognitionDefects != null)
				Array.Clear(m_NumberRecognitionDefects, 0, m_NumberRecognitionDefects.Length);

			Inspected = false;
			m_Lanes.Reset();
		}

		#endregion
	}
}
