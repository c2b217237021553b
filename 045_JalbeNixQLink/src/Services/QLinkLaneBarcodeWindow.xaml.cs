/*
 * A dialog window that searches for a daughter roll ticket matching the lane barcode the user
 * types and lets them pick one. Each change to UserInput starts a two-second background
 * DispatcherTimer. On its tick the search runs in Rewinder mode, and a found roll and lane is
 * added to Results or reselected if already listed. Load is enabled only while a roll is selected
 * and sets DialogResult true. After the dialog closes, Result hands back the selected roll and
 * lane index.
 */
using JalbeNix.QLink.RollManagement;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using TubeContracts.QLink;
using TubeWpfControls;
using TubeWpfControls.Commands;

namespace JalbeNix.QLink.Services
{
    public partial class QLinkLaneBarcodeWindow : CleanWindow
    {
        static IWaitScreenService m_WaitScreenService { get { return ServiceExtensions.Services[ServiceType.WaitScreen] as IWaitScreenService; } }
        /// <summary>
        /// Set while a search is running. A tick that arrives then returns without stopping the
        /// timer, so the search is tried again on the next tick.
        /// </summary>
        volatile bool m_IsRunning = false;
        private ResultRollViewModel m_SelectedRoll;
        public ObservableCollection<ResultRollViewModel> Results { get; } = new ObservableCollection<ResultRollViewModel>();
        IRollTicketSources m_Sources;

        public QLinkLaneBarcodeWindow(IRollTicketSources sources)
        {
            // The window binds to itself, so the XAML bindings to the commands, UserInput, Results
            // and SelectedRoll resolve against these properties.
            this.DataContext = this;
            m_Sources = sources;
            CommandLoad = new ActionCommand(
                p => this.DialogResult = true,
                p => m_SelectedRoll != null);
            CommandClose = new ActionCommand(
                p => this.DialogResult = false,
                p => true);
            this.InitializeComponent();
            m_SeachTimer.Interval = TimeSpan.FromMilliseconds(2000);
            m_SeachTimer.Tick += new EventHandler(OnSeachTimer_Tick);
            // The Activated handler is attached only once the window has loaded.
            Loaded += OnQLinkLaneBarcodeWindow;
        }

        public ResultRollViewModel SelectedRoll
        {
            get { return m_SelectedRoll; }
            set
            {
                if (value != m_SelectedRoll)
                {
                    m_SelectedRoll = value;
                    this.NotifyPropertyChange("SelectedRoll");
                }
            }
        }



        private void OnQLinkLaneBarcodeWindow(object sender, RoutedEventArgs e)
        {
            Activated += OnQLinkLaneBarcodeWindow_Activated;
        }

        private void OnQLinkLaneBarcodeWindow_Activated(object sender, EventArgs e)
        {
            // Focus goes back to the lane ID box each time the window is activated. Toggling
            // Topmost off and on raises the window above others again.
            TextboxLaneID.Focus();
            this.Topmost = false;
            this.Topmost = true;
        }


        string m_UserInput = string.Empty;
        DispatcherTimer m_SeachTimer = new DispatcherTimer(DispatcherPriority.Background);
        private void OnSeachTimer_Tick(object sender, EventArgs e)
        {
            // The input is copied before the search, so later typing does not change the value
            // that this search uses.
            var input = m_UserInput;
            if (!m_IsRunning)
            {
                var hourGlass = m_WaitScreenService.RegisterHourGlass();
                m_WaitScreenService.ReportProgress(hourGlass, "Looking for daughter reels ...");
                // Stopping the timer means one search runs per started timer. A new search needs
                // another change to UserInput.
                m_SeachTimer.Stop();
                m_IsRunning = true;
                try
                {
                    var ticket = m_Sources.GetDaugtherRollTicket(input, string.Empty, QLinkOperationMode.Rewinder, out int laneIndex);
                    AddToResults(ticket, laneIndex);
                }
                finally
                {
                    m_WaitScreenService.CloseWaitScreen(hourGlass);
                    // The selection may have changed, so the commands' CanExecute is re-evaluated
                    // and Load becomes enabled once a roll is selected.
                    CommandManager.InvalidateRequerySuggested();
                    m_IsRunning = false;
                }
            }
        }

        public ActionCommand CommandClose { get; private set; }

        public ActionCommand CommandLoad { get; private set; }

        public string UserInput
        {
            get { return m_UserInput; }
            set
            {
                if (value != m_UserInput)
                {
                    m_UserInput = value;
                    CommandManager.InvalidateRequerySuggested();
                    this.NotifyPropertyChange("UserInput");
                    // Every real change of text starts the timer, and the search happens on its
                    // next tick.
                    m_SeachTimer.Start();
                }
            }
        }

        public (IRollTicket, int) Result
        {
            get
            {
                // Read this only after the dialog has closed with a result. If DialogResult is
                // null, .Value throws; if it is false, the result is (null, 0).
                if (DialogResult.Value)
                    return (m_SelectedRoll.Roll, m_SelectedRoll.LaneIndex);
                else
                    return (null, 0);
            }
        }

        private void AddToResults(IRollTicket roll, int laneIndex)
        {
            if (roll == null)
                return;
            // The lane index must fall within the roll's lanes, e.g. with LaneCount 4 only indices
            // 0 to 3 are kept. A roll without a match is ignored.
            if (laneIndex < 0 || laneIndex >= roll.RepeatConfig.LaneCount)
                return;

            // A duplicate is the same roll with the same lane ID. It is selected again rather than
            // added a second time.
            var existing = Results.FirstOrDefault(p => p.Roll.IsSameRollAs(roll) && p.LaneID.Equals(roll.GetLaneID(laneIndex)));
            if (existing != null)
            {
                SelectedRoll = existing;
            }
            else
            {
                var newRoll = new ResultRollViewModel(roll, laneIndex);
                Results.Add(newRoll);
                SelectedRoll = newRoll;
            }
        }

        private void ClearResults()
        {
            Results.Clear();
        }
    }

    public class ResultRollViewModel : NotifyPropertyChanged
    {
        public ResultRollViewModel(IRollTicket roll, int laneIndex)
        {
            this.Roll = roll;
            this.LaneIndex = laneIndex;
        }

        /// <summary>
        /// Derived on every read from the roll and the stored lane index, so it follows the roll's
        /// current lane IDs.
        /// </summary>
        public string LaneID { get { return Roll.GetLaneID(LaneIndex); } }
        public IRollTicket Roll { get; }
        public int LaneIndex { get; }
    }
}
