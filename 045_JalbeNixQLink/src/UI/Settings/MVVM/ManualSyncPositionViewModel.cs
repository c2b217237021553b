/*
 * Lets the user choose the repeat on the current roll to which the roll map is resynchronized. The
 * repeat can be entered as a count or as a length in the user's unit. Each entry recomputes the
 * other through CurrentRollTicket, but only while that ticket is not empty. The sync command
 * closes the view, raises ManuallySynced with the chosen repeat and clears the ticket. The command
 * is enabled only while the machine is stopped and the repeat is below the roll's repeat counter.
 * Changes to the unit format and to ShowLength come in through service and settings events and are
 * re-raised as property changes.
 */
namespace JalbeNix.QLink.UI.Settings.MVVM
{
    using System;
    using System.Windows.Input;

    using Brilato.Core;

    using JalbeNix.ServiceRegistry;
    using JalbeNix.Utils;

    using TubeContracts;
    using TubeContracts.Configuration;
    using TubeContracts.Infrastructure;
    using TubeContracts.MVVM;
    using TubeContracts.Pattern;
    using ICommand = System.Windows.Input.ICommand;
    using TubeContracts.QLink;

    using TubeSystem.Objects.Orders;
    using TubeSystem.Workflow.NetCounters;

    using TubeWpfControls.Commands;

    /// <summary>
    /// Has two ways to set the repeats.
    /// </summary>
    public class ManualSyncPositionViewModel : NotifyPropertyChanged, IViewModelBase
    {
        /// <summary>
        /// Starts as true, so the command can be enabled before the first stopped-state event
        /// arrives.
        /// </summary>
        private bool m_MachineStopped = true;

        private bool m_Synced;

        /// <summary>
        /// The chosen position in metres. Unit changes reformat from this value, which avoids
        /// rounding through the displayed string.
        /// </summary>
        private double m_Length;

        private int m_Repeat;

        /// <summary>
        /// The text shown in the Length box. When the user types, the typed string is kept as
        /// entered. When Repeat changes, the text comes from the conversion service.
        /// </summary>
        private string m_UserLength = "0";
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualSyncPositionViewModel"/> class.
        /// </summary>
        public ManualSyncPositionViewModel()
        {
            // Example of the enable check: when stopped with a roll RepeatCounter of 500, Repeat
            // 120 enables the command, while Repeat 500 disables it. A position must lie strictly
            // before the roll's current repeat count.
            this.SyncRollMapCommand = new ActionCommand(
                    p => { this.SyncRollMap(); },
                    p => this.m_MachineStopped && (this.Repeat < this.CurrentRollTicket.RepeatCounter));

            // The handler only records the stopped flag. The command's enabled check reads that
            // flag.
            tsProductionData.MachineStoppedStateChanged += (Action<bool>)(Invoker<bool>)new Action<bool>(this.Production_MachineStoppedStateChanged);

            // These subscribe to the instances the lookups at the end of the class return at
            // construction. The property getters repeat those lookups on every access.
            m_UserIOConversionService.UserFormatChanged += OnUserIOConversionServiceUserFormatChanged;
            m_RollLengthSettings.PropertyChanged += OnRollLengthSettingsChanged;
        }

        /// <summary>
        /// Gets the title of the view.
        /// </summary>
        public string Title => Resources.Translations.MANUALSYNCPOSITION;

        /// <summary>
        /// Gets the command to synchronize the roll map.
        /// </summary>
        public ActionCommand SyncRollMapCommand { get; private set; }

        public bool ShowLength => m_RollLengthSettings.ShowLength;

        /// <summary>
        /// Gets or sets the repeat to synchronize to.
        /// </summary>
        public int Repeat
        {
            get => this.m_Repeat;
            // Negative or unchanged values are ignored. The length is written straight to the
            // backing fields rather than through the Length setter, so the two setters do not call
            // each other back and forth.
            set
            {
                if (this.m_Repeat != value)
                {
                    if (value >= 0)
                    {
                        this.m_Repeat = value;
                        NotifyPropertyChange();

                        if (!this.CurrentRollTicket.IsEmpty)
                        {
                            this.m_Length = this.CurrentRollTicket.ToLength_m(value);
                            this.m_UserLength = this.m_UserIOConversionService.MToUser(this.m_Length);
                            NotifyPropertyChange("Length");
                        }
                    }
                }
            }
        }

        public string Length
        {
            // The backing field is already a string, so this returns the stored text unchanged.
            get => this.m_UserLength.ToString();
            set
            {
                // Text that does not parse, or parses to a negative number, is dropped and the old
                // value stays. Parsing uses the current culture.
                if (double.TryParse(value, out var l))
                {
                    if (this.m_UserLength != value && l >= 0)
                    {
                        this.m_UserLength = value;
                        this.m_Length = this.m_UserIOConversionService.UserToM(value);
                        NotifyPropertyChange();

                        if (!this.CurrentRollTicket.IsEmpty)
                        {
                            // Metres are multiplied by 1000 before ToRepeats, and Math.Ceiling
                            // rounds any fraction up to the next repeat. For example, a result of
                            // 41.2 gives Repeat 42.
                            this.m_Repeat = (int) Math.Ceiling(this.CurrentRollTicket.ToRepeats(this.m_Length * 1000.0));
                            NotifyPropertyChange("Repeat");
                        }
                    }
                }
            }
        }

        public string UserUnit => m_UserIOConversionService.UserUnitM;

        /// <summary>
        /// Defaults to RollTicket.Empty. While it stays empty, Repeat and Length change
        /// independently and are not converted into each other.
        /// </summary>
        public IRollTicket CurrentRollTicket { get; set; } = RollTicket.Empty;

        /// <summary>
        /// Occurs when the roll map was synchronized manually to a repeat.
        /// </summary>
        public event Action<int> ManuallySynced = delegate { };

        /// <summary>
        /// Raised first by SyncRollMap. QLinkSettingViewModelAdapter forwards it to the settings
        /// window.
        /// </summary>
        public event Action RequestClose = delegate { };

        public bool Synced
        {
            get => this.m_Synced;
            set
            {
                if (this.m_Synced != value)
                {
                    this.m_Synced = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Both are null, so the hosting window gets no OK or Cancel command from this view model.
        /// </summary>
        public ICommand Ok => null;

        public ICommand Cancel => null;

        /// <summary>
        /// Gets a value indicating whether the window is topmost.
        /// </summary>
        public bool Topmost => true;

        public void HideChildWindows()
        {
            // Do nothing. This class doesn't have any child windows
        }

        /// <summary>
        /// Reformats the stored metres into the new unit and refreshes the unit label. Repeat is
        /// not changed.
        /// </summary>
        private void OnUserIOConversionServiceUserFormatChanged()
        {
            m_UserLength = m_UserIOConversionService.MToUser(m_Length);
            NotifyPropertyChange("Length");
            NotifyPropertyChange("UserUnit");
        }

        /// <summary>
        /// Only ShowLength is re-raised, because it is the only setting this view model exposes.
        /// </summary>
        private void OnRollLengthSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShowLength))
            {
                NotifyPropertyChange(e.PropertyName);
            }
        }

        /// <summary>
        /// The close request goes out before ManuallySynced. The ticket is cleared afterwards, so
        /// later edits do no conversion until a caller sets a new ticket. m_Repeat keeps its value.
        /// </summary>
        private void SyncRollMap()
        {
            this.RequestClose();
            this.ManuallySynced(this.m_Repeat);
            CurrentRollTicket = RollTicket.Empty;
        }

        private void Production_MachineStoppedStateChanged(bool stopped)
        {
            this.m_MachineStopped = stopped;
        }

        /// <summary>
        /// These are expression-bodied properties, so each access queries the service registry
        /// again.
        /// </summary>
        private IRollLengthVisualizingSettings m_RollLengthSettings => ServiceExtensions.Settings[SettingsType.RollLengthVisualizing] as IRollLengthVisualizingSettings;
        private IUserIOConversionService m_UserIOConversionService => ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;
    }
}
