/*
 * Backs the report-creation dialog. Prepare fills report name, roll number and operator either
 * from the current roll ticket or, outside production, from settings and the roll counter.
 * Operator edits go through the shared PdfReportSettings: the add, remove and OK paths rebuild its
 * RecentOperators list, and its PropertyChanged events flow back to refresh Operators and
 * CurrentOperator here. Confirm raises Confirmation with name, roll number and the production flag
 * recorded by the last Prepare or Reset.
 */
namespace JalbeNix.PdfReport.UI
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using ICommand = System.Windows.Input.ICommand;
	using AuxiliaryFunctions.Extensions;
    using JalbeNix.PdfReport.Resources;
	using JalbeNix.ServiceRegistry;
	using TubeContracts.Configuration;
	using TubeContracts.Infrastructure;
	using TubeContracts.IO;
	using TubeContracts.MVVM;
	using TubeContracts.Pattern;
	using TubeContracts.QLink;
	using TubeContracts.QLink.Production;
	using TubeContracts.Inspection.RollCounter;
	using TubeResources;
	using TubeSystem.Workflow;
	using TubeWpfControls.Commands;
	using Microsoft.Xaml.Behaviors.Core;
	using ActionCommand = Microsoft.Xaml.Behaviors.Core.ActionCommand;
	using static JalbeNix.ServiceRegistry.ServiceExtensions;

	public class PdfReportCreationViewModel : NotifyPropertyChanged, IViewModelBase
	{
		#region constructor
		public PdfReportCreationViewModel()
		{
			// Enabled only while CurrentOperator is non-blank and not already listed, using
			// case-sensitive Contains. The entry actually added is the command parameter.
			this.CommandAddOperator = new RelayCommand<string>(
				o => this.AddOperator(o),
				p => !String.IsNullOrWhiteSpace (this.CurrentOperator) && !this.Operators.Contains (this.CurrentOperator));

			// Requires at least two entries, so the last remaining operator cannot be removed. The
			// command parameter names the entry that is removed.
			this.CommandRemoveOperator = new RelayCommand<string>(
				o => this.DeleteOperator(o),
				p => (this.Operators.Count > 1) && this.Operators.Contains (this.CurrentOperator));

			this.Ok = new ActionCommand(() => this.Confirm());

			// Settings changes keep Operators and CurrentOperator in step, and production state
			// changes refresh ShowRollNumer.
			this.PdfReportSettings.PropertyChanged += this.OnPdfReportSettings_PropertyChanged;
			this.QLinkProductionService.StateChanged += this.OnQLinkProductionService_StateChanged;
		}
		#endregion

		#region public Properties
			public bool ShowRollNumer => !this.QLinkProductionService.IsInProduction;
			public string OperatorLabel => UserMessages.OPERATOR;

			public string ReportName
			{
				get => this.m_ReportName;
				set
				{
					if (value != this.m_ReportName)
					{
						this.m_ReportName = value;
						this.NotifyPropertyChange(nameof(this.ReportName));
						// The name is also stored as LastReportName, so a later Prepare outside
						// production with UseLastReportName set starts from it. Reset therefore
						// also clears it when the name was non-empty.
						this.PdfReportSettings.LastReportName = value;
					}
				}
			}

			public int RollNumber
			{
				get => this.m_RollNumber;
				set
				{
					if (value != this.m_RollNumber)
					{
						this.m_RollNumber = value;
						this.NotifyPropertyChange(nameof(this.RollNumber));
					}
				}
			}

			public ObservableCollection<string> Operators
			{
				get => this.m_Operators;
				set
				{
					if (value == this.m_Operators) return;
					this.m_Operators = value;
					this.NotifyPropertyChange(nameof(this.Operators));
				}
			}
			public string CurrentOperator
			{
				get => this.m_CurrentOperator;
				set
				{
					if (value == this.m_CurrentOperator)
						return;
					this.m_CurrentOperator = value;
					this.NotifyPropertyChange(nameof(this.CurrentOperator));
				}
			}

			public string NewOperator
			{
				get => this.m_NewOperator;
				set
				{
					if (value == this.m_NewOperator)
						return;
					this.m_NewOperator = value;
					this.NotifyPropertyChange(nameof(this.NewOperator));
				}
			}

			public ICommand CommandAddOperator { get; }
			public ICommand CommandRemoveOperator { get; }

			public void Prepare()
			{
				string reportName;
				int rollNumber;

				// In production, the name and number come from the current roll ticket, and the
				// flag later passed to Confirmation is true.
				if (this.QLinkProductionService.IsInProduction)
				{
					var rollTicket = this.OrderService.CurrentRollTicket;
					reportName = rollTicket.RollID;
					rollNumber = rollTicket.RollNumber;
					this.m_WasInProduction = true;
				}
				else
				{
					// Outside production, the name is the last entered one or the storage
					// service's current report job name. The number comes from the roll counter,
					// using the report service's UseCurrentRoll.
					reportName = this.PdfReportSettings.UseLastReportName ?
						this.PdfReportSettings.LastReportName :
						this.StorageService.CurrentReportJobName;
					rollNumber = this.RollCounter.GetRollNumber(this.PdfReportService.UseCurrentRoll);
					this.m_WasInProduction = false;
				}

				// Operators is refilled through Assign rather than replaced, so bound views keep
				// the same collection instance. Setting ReportName next also writes
				// LastReportName, which in production means the roll ID.
				this.Operators.Assign(this.PdfReportSettings.RecentOperators);
				this.ReportName = reportName;
				this.RollNumber = rollNumber;
				this.CurrentOperator = this.PdfReportSettings.CurrentOperator;
				this.NewOperator = String.Empty;
			}

			public void Reset()
			{
				this.ReportName = string.Empty;
				this.RollNumber = 1;
				this.CurrentOperator = this.PdfReportSettings.CurrentOperator;
				this.NewOperator = string.Empty;
				this.m_WasInProduction = false;
			}
		#endregion

		#region private
			private void OnQLinkProductionService_StateChanged (IProductionState newState, IRollTicketInfo roll)
			{
				this.NotifyPropertyChange (nameof(this.ShowRollNumer));
			}

			private void OnPdfReportSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// nameof yields the plain names "CurrentOperator" and "RecentOperators"; other
				// settings properties are ignored.
				switch (e.PropertyName)
				{
					case nameof(this.PdfReportSettings.CurrentOperator):
						this.CurrentOperator = this.PdfReportSettings.CurrentOperator;
						break;

					case nameof(this.PdfReportSettings.RecentOperators):
						this.Operators.Assign (this.PdfReportSettings.RecentOperators);
						break;
				}
			}

			private void AddOperator(string newOperator)
			{
				// The settings update runs first, and its notifications refresh Operators before
				// the input field is cleared.
				this.UpdateRecentOperators(newOperator);

				this.NewOperator = String.Empty;
			}
			private void UpdateRecentOperators(string newOperator)
			{
				this.UpdateRecentOperators(newOperator, true);
			}

			private void UpdateRecentOperators(string @operator, bool insert = true)
			{
				// Builds a new list. With insert, the operator goes first, then the old entries
				// follow in order, skipping any equal to it ignoring case, stopping at 10 entries.
				// Inserting "c" into [a, b, C] gives [c, a, b]; with insert false, [a, c, b]
				// becomes [a, b].
				const int maxCount = 10;
				var newRecentOperators = new ObservableCollection<string>();

				if (insert)
					newRecentOperators.Insert(0, @operator);

				foreach (var op in this.PdfReportSettings.RecentOperators)
				{
					if (op.Equals(@operator, StringComparison.InvariantCultureIgnoreCase))
						continue;
					// Checked before Add, so the result never exceeds maxCount entries.
					if (newRecentOperators.Count == maxCount)
						break;
					newRecentOperators.Add(op);
				}

				// Assigning the settings property can raise its change events, which
				// OnPdfReportSettings_PropertyChanged turns into updates here.
				this.PdfReportSettings.RecentOperators = newRecentOperators;
			}

			private void DeleteOperator(string operatorToDelete)
			{
				this.UpdateRecentOperators(operatorToDelete, false);
			}

			private void Confirm()
			{
				// The chosen operator is put at the front of the settings list before Confirmation
				// handlers run.
				this.UpdateRecentOperators(this.CurrentOperator);
				this.Confirmation.Invoke(this.ReportName, this.RollNumber, this.m_WasInProduction);
			}
		#endregion

		#region IViewModelBase implementation
			/// <summary>
			/// Both events start with empty handlers, so Invoke needs no null check.
			/// </summary>
			public event Action RequestClose = () => { };
			public event ConfirmationDelegate Confirmation = (e,o,p) => { };
			public ICommand Ok { get; }
			public ICommand Cancel => null;
			public string Title => Translations.CREATE_REPORT;
			public bool Topmost => true;
			public void HideChildWindows() {}
		#endregion

		#region Private Fields
			private bool m_WasInProduction;
			private string m_ReportName = string.Empty;
			private int m_RollNumber = 1;
			private ObservableCollection<string> m_Operators = new ObservableCollection<string>();
			private string m_CurrentOperator = string.Empty;
			private string m_NewOperator = string.Empty;
		#endregion

		#region Service Singletons
			/// <summary>
			/// Each access queries the registry again and casts with as, so a missing or
			/// differently typed entry yields null.
			/// </summary>
			public IPdfReportSettings PdfReportSettings => Settings[SettingsType.PdfReport] as IPdfReportSettings;
			private IRollCounterReadService RollCounter => Services[ServiceType.RollCounter] as IRollCounterReadService;
			private IPdfReportService PdfReportService => Services[ServiceType.PdfReport] as IPdfReportService;
			private IQLinkProductionService QLinkProductionService => Services[ServiceType.QLinkProduction] as IQLinkProductionService;
			private IOrderService OrderService => Services[ServiceType.Order] as IOrderService;
			private IStorageService StorageService => Services[ServiceType.Storage] as IStorageService;

		#endregion
	}
}
