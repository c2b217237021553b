/*
 * Holds the PDF report options as a change-notifying settings object registered under
 * SettingsType.PdfReport: company address lines, machine number, creation and grouping flags, a
 * defect size choice and the recent operators. Each setter compares with its stored field and
 * raises PropertyChanged only on a real change. CurrentOperator is derived from the head of
 * RecentOperators and is announced from the RecentOperators setter. LastReportName is kept out of
 * XML serialization and raises no notification.
 */
namespace JalbeNix.PdfReport.Settings
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using JalbeNix.ServiceRegistry;
	using JalbeNix.Serialization.Xml;
	using TubeContracts.Configuration;
	using TubeContracts.Enums;
	using TubeContracts.Infrastructure;
	using TubeContracts.IO;
	using TubeContracts.Pattern;
	using System.Xml.Serialization;

	[StoreIn(StoreIn.System)]
	public class PdfReportSettings : NotifyPropertyChanged, ISettings, IPdfReportSettings
	{
		/// <summary>
		/// A new single-element array is built on every read.
		/// </summary>
		public IEnumerable<SettingsType> Types => new[] { SettingsType.PdfReport };

		#region constructor
		public PdfReportSettings()
		{
		}
		#endregion

		#region public string AddressLine1
		public string AddressLine1
		{
			get => this.m_AddressLine1;
			set
			{
				// String != is ordinal and case-sensitive, so changing only the letter case still
				// counts as a change and raises the event.
				if (value != this.m_AddressLine1)
				{
					this.m_AddressLine1 = value;
					this.NotifyPropertyChange(nameof(this.AddressLine1));
				}
			}
		}
		#endregion

		#region public string AddressLine2
		public string AddressLine2
		{
			get => this.m_AddressLine2;
			set
			{
				if (value != this.m_AddressLine2)
				{
					this.m_AddressLine2 = value;
					this.NotifyPropertyChange(nameof(this.AddressLine2));
				}
			}
		}
		#endregion

		#region public string AddressLine3
		public string AddressLine3
		{
			get => this.m_AddressLine3;
			set
			{
				if (value != this.m_AddressLine3)
				{
					this.m_AddressLine3 = value;
					this.NotifyPropertyChange(nameof(this.AddressLine3));
				}
			}
		}
		#endregion

		#region public string CompanyName
		public string CompanyName
		{
			get => this.m_CompanyName;
			set
			{
				if (value != this.m_CompanyName)
				{
					this.m_CompanyName = value;
					this.NotifyPropertyChange(nameof(this.CompanyName));
				}
			}
		}
		#endregion


		#region public bool GroupByJobName
		public bool GroupByJobName
		{
			get => this.m_GroupByJobName;
			set
			{
				if (value != this.m_GroupByJobName)
				{
					this.m_GroupByJobName = value;
					this.NotifyPropertyChange(nameof(this.GroupByJobName));
				}
			}
		}
		#endregion

		#region public LaneDefectSize InspectionDefectSizeToPdfReport
		[StoreAsUser]
		public LaneDefectSize InspectionDefectSizeToPdfReport
		{
			get => this.m_InspectionDefectSizeToPdfReport;
			set
			{
				if (value != this.m_InspectionDefectSizeToPdfReport)
				{
					this.m_InspectionDefectSizeToPdfReport = value;
					this.NotifyPropertyChange(nameof(this.InspectionDefectSizeToPdfReport));
				}
			}
		}
		#endregion

		#region public bool UseLastReportName
		public bool UseLastReportName
		{
			get => this.m_UseLastReportName;
			set
			{
				if (this.m_UseLastReportName != value)
				{
					this.m_UseLastReportName = value;
					this.NotifyPropertyChange(nameof(this.UseLastReportName));
				}
			}
		}
		#endregion

		#region public bool CreateInMakeReady
		public bool CreateInMakeReady
		{
			get => this.m_CreateInMakeReady;
			set
			{
				if (this.m_CreateInMakeReady != value)
				{
					this.m_CreateInMakeReady = value;
					this.NotifyPropertyChange(nameof(this.CreateInMakeReady));
				}
			}
		}
		#endregion

		#region public bool AskToCreateAfterReset
		public bool AskToCreateAfterReset
		{
			get => this.m_AskToCreateAfterReset;
			set
			{
				if (this.m_AskToCreateAfterReset != value)
				{
					this.m_AskToCreateAfterReset = value;
					this.NotifyPropertyChange(nameof(this.AskToCreateAfterReset));
				}
			}
		}
		#endregion

		#region public bool AutomaticallyCreateReportOnRollReset
		public bool AutomaticallyCreateReportOnRollReset
		{
			get => this.m_AutomaticallyCreateReportOnRollReset;
			set
			{
				if (value != this.m_AutomaticallyCreateReportOnRollReset)
				{
					this.m_AutomaticallyCreateReportOnRollReset = value;
					this.NotifyPropertyChange(nameof(this.AutomaticallyCreateReportOnRollReset));
				}
			}
		}
		#endregion

		#region public string MachineNumber
		public string MachineNumber
		{
			get => this.m_MachineNumber;
			set
			{
				if (value != this.m_MachineNumber)
				{
					this.m_MachineNumber = value;
					this.NotifyPropertyChange(nameof(this.MachineNumber));
				}
			}
		}
		#endregion

		#region public string CurrentOperator
		/// <summary>
		/// Gives the first recent operator, or an empty string when the list is empty or its first
		/// entry is null. It has no setter and raises no event of its own.
		/// </summary>
		public string CurrentOperator => this.RecentOperators.FirstOrDefault() ?? string.Empty;
		#endregion

		#region public ObservableCollection<string> RecentOperators
		[ForceLogging]
		public ObservableCollection<string> RecentOperators
		{
			get => this.m_RecentOperators;
			set
			{
				// The field is never reassigned here, and AssignOrdered receives that same
				// collection, so the old head must be read before the update to compare
				// afterwards.
				var oldValue = this.m_RecentOperators.FirstOrDefault ();

				// RecentOperators is announced only when AssignOrdered returns true.
				if (this.AssignOrdered(this.m_RecentOperators, value))
					this.NotifyPropertyChange(nameof(this.RecentOperators));

				// Replacing [op1, op2] with [op2] moves the head from op1 to op2 and raises
				// CurrentOperator. Replacing it with [op1] leaves the head alone and can raise
				// only RecentOperators.
				if (oldValue != this.m_RecentOperators.FirstOrDefault())
					this.NotifyPropertyChange(nameof(this.CurrentOperator));
			}
		}
		#endregion

		#region LastReportName
		/// <summary>
		/// XmlIgnore keeps this out of XmlSerializer output. The creation view model writes it
		/// whenever its report name changes.
		/// </summary>
		[XmlIgnore]
		public string LastReportName { get; set; } = string.Empty;
		#endregion


		#region private fields
		/// <summary>
		/// Created up front so that FirstOrDefault in the RecentOperators setter and in
		/// CurrentOperator never runs on a null field.
		/// </summary>
		private ObservableCollection<string> m_RecentOperators = new ObservableCollection<string>();
		private string m_MachineNumber = string.Empty;
		private string m_AddressLine1 = "Example Street 1";
		private string m_AddressLine2 = "12345 Example City";
		private string m_AddressLine3 = "Germany";
		private string m_CompanyName = "Example Company GmbH";
		private bool m_AskToCreateAfterReset;
		private bool m_CreateInMakeReady;
		private bool m_GroupByJobName;
		private bool m_UseLastReportName;
		/// <summary>
		/// Defaults to Small; the bool flags start false and MachineNumber starts empty.
		/// </summary>
		private LaneDefectSize m_InspectionDefectSizeToPdfReport = LaneDefectSize.Small;
		private bool m_AutomaticallyCreateReportOnRollReset;
		#endregion
	}
}
