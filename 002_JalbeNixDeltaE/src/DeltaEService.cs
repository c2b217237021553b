/*
 * Runs the DeltaE colour-difference inspection as one inspection feature service, over the zones
 * held by ShapeControl. Initialize reloads the zone and system settings and stops early if either
 * is missing or the feature is unlicensed. StartUI creates the editor and result window only when
 * Enabled, so most other methods check Enabled or null before touching them. Inspect measures
 * every zone of one repeat in parallel, marks zones whose absolute DeltaE is above the threshold,
 * then writes the CSV row, stores the defects and raises Inspected. VDP regions replace the
 * configured zones, and each region's content is kept per zone.
 */
using Brilato.Licensing;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.Data;
using JalbeNix.DeltaE.Logic;
using JalbeNix.DeltaE.UI;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.Lanes;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.RollCounter;

namespace JalbeNix.DeltaE
{
	public class DeltaEService : InspectionFeatureService
	{
		/// <summary>
		/// Created only by StartUI when Enabled and null otherwise.
		/// </summary>
		private DeltaEEditor m_editor;
		private DeltaEInspectionResultsWindow m_resultWindow;

		/// <summary>
		/// Maps each zone built from a VDP region to that region's Content; emptied and refilled on
		/// every OnNewVDPRegions call.
		/// </summary>
		private Dictionary<DeltaEZoneData, IEnumerable<string>> m_variableData = new Dictionary<DeltaEZoneData, IEnumerable<string>>();
		/// <summary>
		/// Field initializers read the settings at construction, and Initialize reads them again,
		/// so the values present at Initialize time win; "as" yields null when the entry has
		/// another type.
		/// </summary>
		private DeltaEZoneSettings m_deltaEZoneSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DeltaEZones] as DeltaEZoneSettings;
		private DeltaESystemSettings m_deltaESystemSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DeltaE] as DeltaESystemSettings;

		#region Overrides

		/// <summary>
		/// Arguments are the per-zone results, the running defect count and the summed processing
		/// time in ms; the empty delegate lets Inspect raise the event without a null check.
		/// </summary>
		public event Action<ViewableInspectionResult[], int, double> Inspected = delegate { };

		public override ServiceType ServiceType => ServiceType.DeltaE;

		/// <summary>
		/// Needs both the DeltaE and the master software license features.
		/// </summary>
		public override bool Enabled => m_licenseService.IsLicenseFeatureEnabled(Licenses.DeltaE) && m_licenseService.IsLicenseFeatureEnabled(Licenses.MasterSoftware);

		protected override ShapeControlBase ZoneControl => DeltaE.Logic.ShapeControl.Instance;

		protected override EditorWindowBase EditorWindow => m_editor;

		protected override InspectionFeatureSettingsBase Settings => m_deltaESystemSettings;

		/// <summary>
		/// Builds a new list on each read, with headers looked up by key in CsvColumnHeaderNames.
		/// </summary>
		public override List<string> DynamicCsvColumns
		{
			get
			{
				return new List<string>()
				{
					CsvColumnHeaderNames["zoneid"],
					CsvColumnHeaderNames["errorid"],
					CsvColumnHeaderNames["deltae"],
				};
			}
		}

		public override DebugImageStorage DebugImageControl { get; protected set; }


		public override List<string> SupportedVDPTypes { get; protected set; } = new List<string>()
		{
			"deltae"
		};


		/// <summary>
		/// Serializes the parallel zone iterations in Inspect while they update the shared
		/// hasDefect, accumulatedTime and defectiveLanesMask.
		/// </summary>
		private object m_ProcessingLock = new object();

		public override void Initialize()
		{
			m_deltaEZoneSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DeltaEZones] as DeltaEZoneSettings;
			m_deltaESystemSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DeltaE] as DeltaESystemSettings;

			// Returning before base.Initialize leaves DebugImageControl unset.
			if (m_deltaEZoneSettings == null || m_deltaESystemSettings == null) return;

			base.Initialize();

			if (!Initialized) return;

			if (!Enabled) return;

			DebugImageControl = new DeltaEDebugImages();
		}

		public bool Inspect(IntPtr liveImagePointer, int repeatIndex, int registrationX, bool rotate, int numberOfUnusedPixelsPerLine,
										System.Drawing.Size imageSize, long topLine, long rowMask, IFeatureInspectionResults result, bool isInspectionDefect)

		{
			var zones = ShapeControl.Instance.Zones;

			bool hasDefect = false;
			double accumulatedTime = 0;

			// Repeat numbers in the CSV are 1-based, as are the zone IDs below.
			StartCsvLineOnNewRepeat(repeatIndex + 1, isInspectionDefect);

			int numberOfCollectionItems = zones.Count;

			FlagedMasks<DeltaEDefectType> defectiveLanesMask = new FlagedMasks<DeltaEDefectType>();
			// Each parallel iteration writes only its own slot i, so the array needs no lock,
			// while the shared totals do.
			ViewableInspectionResult[] viewableResults = new ViewableInspectionResult[numberOfCollectionItems];

			System.Threading.Tasks.Parallel.For(0, numberOfCollectionItems, i =>
			{
				viewableResults[i] = new ViewableInspectionResult
				{
					ID = i + 1
				};

				var viewableResult = viewableResults[i];
				viewableResult.Repeat = repeatIndex + 1;

				// A ref argument must match the parameter type exactly, so the result is passed
				// through an interface-typed local.
				IDeltaEInspectionResult temp = viewableResult;
				var zone = zones[i];

				viewableResult.DeltaE = zone.ProcessLive(liveImagePointer, registrationX, rotate, numberOfUnusedPixelsPerLine,
																				imageSize, topLine, rowMask, repeatIndex, ref temp);

				lock (m_ProcessingLock)
				{
					// The threshold is read from DeltaESystemSettings.Instance, not from
					// m_deltaESystemSettings; with threshold 2.0, a DeltaE of -2.5 gives 2.5 and
					// is out of tolerance, while exactly 2.0 passes.
					if (Math.Abs(viewableResult.DeltaE) > DeltaESystemSettings.Instance.DeltaEDefectThreshold)
					{
						viewableResult.DefectCode = DeltaEDefectType.OutOfTolerance;
						defectiveLanesMask.Or(viewableResult.DefectCode, zone.LanesMask);
					}
					else
					{
						viewableResult.DefectCode = DeltaEDefectType.Success;
					}

					accumulatedTime += viewableResult.ProcessingTime_ms;
					hasDefect |= viewableResult.IsDefect;
				}
			});

			// Rows are appended after the parallel loop so that they follow zone order, since the
			// iterations can finish in any order.
			if (m_csvWriter != null)
			{
				for (int i = 0; i < numberOfCollectionItems; i++)
				{
					var entry = viewableResults[i];
					m_csvEntryBuilder.Append(entry.CreateCsvString(i + 1));
				}
			}

			if (hasDefect)
			{
				// Counts repeats with at least one defective zone, not defective zones.
				m_defectCount++;

				m_RollCounter.AddDeltaEResults(viewableResults, repeatIndex);
				result.SetZoneResults(viewableResults, numberOfCollectionItems, defectiveLanesMask);
			}

			// Writes the line begun by StartCsvLineOnNewRepeat, with any zone rows added above.
			m_csvWriter?.WriteEntry(m_csvEntryBuilder.ToString(), hasDefect);

			Inspected(viewableResults, m_defectCount, accumulatedTime);

			return hasDefect;
		}

		public void SetOfflineResults(IRollCounterReadService rollCounter, int repeat)
		{
			if (!IsActive) return;

			m_resultWindow.SetOfflineData(rollCounter.GetDeltaEDefects(repeat), repeat);
		}

		public void SetOfflineResults(IInspectionResult res, int repeat)
		{
			if (!IsActive) return;

			m_resultWindow.SetOfflineData(res, repeat);
		}

		public override void StopOffline()
		{
			if (!Enabled) return;

			m_resultWindow?.StopOffline();
		}

		public override void SetResultWindowState(ResultWindowState state)
		{
			if (!Enabled) return;

			if (state == ResultWindowState.Visible)
			{
				// A Visible request becomes Hidden when no zones are configured.
				if (DeltaEZoneSettings.Instance.Zones.Count == 0) state = ResultWindowState.Hidden;
			}

			m_resultWindow?.SetWindowState(state);
		}

		public override void OnRepeatSequenceDiscontinued()
		{
		}

		public override void ClearAllZones()
		{
			if (!Enabled) return;

			// Clears both the live shapes and the settings list, so they stay in step.
			ShapeControl.Instance.RemoveAllZones();
			DeltaEZoneSettings.Instance.Zones.Clear();
		}

		/// <summary>
		/// The editor shows the reference image the zones are placed on.
		/// </summary>
		public override void OpenEditor(System.Drawing.Size windowSize, System.Drawing.Point location)
		{
			if (!Enabled) return;

			// With no calibrated reference the editor gets a null source.
			m_editor.Source = ReferenceWpfCalibrated?.Writeable;
			base.OpenEditor(windowSize, location);
		}

		public override void StartUI()
		{
			if (Enabled)
			{
				m_editor = new DeltaEEditor();
				m_resultWindow = new DeltaEInspectionResultsWindow();
			}
		}

		protected override void OnNewVDPRegions(List<IVDPRegion> deltaERegions)
		{
			if (!Enabled) return;

			// The configured zones are replaced entirely, and live shapes are rebuilt from them
			// only when a reference image exists.
			var settingZones = new List<IDeltaEZoneData>();

			m_variableData.Clear();

			deltaERegions.ForEach(b =>
			{
				settingZones.Add(DeltaEZoneFromVDPRegion(b));
			});

			m_deltaEZoneSettings.Zones = settingZones;

			if (ReferenceWpf != null) ShapeControl.Instance.ZonesFromSettings(ReferenceWpf, ReferenceWpfCalibrated);
		}

		private DeltaEZoneData DeltaEZoneFromVDPRegion(IVDPRegion region)
		{
			// Only the centre is kept: a rect at Left 10, Top 20, Width 100, Height 50 gives
			// halves 50 and 25 and a centre of (60, 45).
			Size innerRadius = new Size(region.Rect.Width / 2, region.Rect.Height / 2);
			var zone = new DeltaEZoneData()
			{
				Center = new Point(region.Rect.Left + innerRadius.Width, region.Rect.Top + innerRadius.Height)
			};

			m_variableData.Add(zone, region.Content);

			return zone;
		}

		protected override void OnInspectionServiceInspectionChanged(object sender, InspectionChangedEventArgs args)
		{
		}

		protected override void CreateCsvWriter()
		{
			if (Enabled && HasZones)
			{
				// The writer is created only when the feature is enabled and zones exist, and it
				// receives the zone count with the column lists.
				m_csvWriter = new Brilato.Core.Inspection.CsvFileWriter(m_deltaESystemSettings, FixedCsvColumns,
																								DynamicCsvColumns, m_deltaEZoneSettings.Zones.Count);
			}
		}

		protected override void ClearHistory()
		{
			if (m_resultWindow != null)
			{
				m_resultWindow.ClearHistory();
			}
		}

		protected override void ApplyCalibrationOnZoneData()
		{
			ApplyCalibrationToVariableZoneData<IDeltaEZoneData>(m_deltaEZoneSettings.Zones);
		}



		public override void RecalculateLaneMasks()
		{
			foreach (var zone in ShapeControl.Instance.Zones)
			{
				// Inspect ORs these masks together for the out-of-tolerance zones, so they must be
				// recomputed when zone rectangles change.
				var dim = zone.InspectionRect;

				zone.LanesMask = MaskExtensions.ImageMaskFromRectangle(dim);
			}
		}
		#endregion
	}
}
