/*
 * Builds one QLinkSelectionLane per lane of the roll's repeat config and tracks which lanes the
 * user wants to load. With AllowLoadingMultipleLanes, every defect-free lane starts selected and
 * clicks toggle lanes freely. Without it, at most one lane (the first defect-free one) starts
 * selected, and selecting a lane clears all the others. Ok raises Confirmed, and LanesToLoad turns
 * the loadable selected lanes into a bit mask.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using ICommand = System.Windows.Input.ICommand;
using TubeContracts.QLink;
using TubeWpfControls.Commands;

namespace JalbeNix.QLink.UI
{
  public class QLinkLaneSelectionViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
  {
    public event Action RequestClose = () => { };
    public event Action<QLinkLaneSelectionViewModel> Confirmed = d => {};

    public ObservableCollection<QLinkSelectionLane> Lanes { get; } = new ObservableCollection<QLinkSelectionLane>();

    /// <summary>
    /// Read once, when the type is first used. Both the constructor and SelectToLoad depend on it.
    /// </summary>
    private static IRollManagementSettings m_RollManagementSettings = ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;

    private static IRollMapSettings RollMapSettings => ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;

    public QLinkLaneSelectionViewModel(IRollTicket roll)
    {
      this.Roll = roll;
      // In single-lane mode only the first lane that can auto-load is marked; lanes built after it
      // stay unselected.
      bool autoloadAssigned = false;
      var rollRepeatCount = Roll.RepeatConfig.LaneCount;
      for (int laneIndex = 0; laneIndex < rollRepeatCount; ++laneIndex)
      {
        int customerLane = laneIndex + 1;
        // Passing AllowLoadingMultipleLanes as autoLoad means each lane preselects itself only in
        // multi-lane mode.
        QLinkSelectionLane lane = new QLinkSelectionLane(roll, customerLane, laneIndex, m_RollManagementSettings.AllowLoadingMultipleLanes);
        if (!m_RollManagementSettings.AllowLoadingMultipleLanes && !autoloadAssigned && lane.CanAutoLoad)
        {
          lane.Load = true;
          autoloadAssigned = true;
        }
        this.Lanes.Add(lane);
      }

      this.Ok = new ActionCommand(p => this.Confirm());
      CommandSelectToLoad = new RelayCommand<QLinkSelectionLane>(p => SelectToLoad(p));
    }

    public RelayCommand<QLinkSelectionLane> CommandSelectToLoad { get; private set; }
    /// <summary>
    /// In single-lane mode every other lane is cleared before this one is toggled, so clicking the
    /// loaded lane again leaves none selected.
    /// </summary>
    private void SelectToLoad(QLinkSelectionLane lane)
    {
      if (m_RollManagementSettings.AllowLoadingMultipleLanes)
      {
        lane.Load = !lane.Load;
      }
      else
      {
        if (!m_RollManagementSettings.AllowLoadingMultipleLanes)
        {
          foreach (var otherLane in Lanes)
          {
            if (otherLane.LaneIndex != lane.LaneIndex)
              otherLane.Load = false;
          }
        }
        lane.Load = !lane.Load;
      }
    }

    /// <summary>
    /// Bit n stands for lane index n; for example, loadable selected lanes 0 and 2 give 1 | 4 = 5.
    /// A selected waste lane is left out unless waste lanes may be loaded.
    /// </summary>
    public uint LanesToLoad
    {
      get
      {
        uint result = 0;
        foreach (QLinkSelectionLane lane in Lanes.Where(l => l.CanLoad && l.Load))
        {
          result |= (1U << lane.LaneIndex);
        }
        return result;
      }
    }

    public IRollTicket Roll { get; }

    public ICommand Ok { get; private set; }

    public ICommand Cancel => null;

    public string Title => "Lane Selection";

    public bool Topmost => true;

    public void HideChildWindows()
    {
    }

    private void Confirm()
    {
      this.Confirmed(this);
    }
  }

  //lane list display on control
  public class QLinkSelectionLane : NotifyPropertyChanged
  {
    private bool m_Load;

    public QLinkSelectionLane(IRollTicket roll, int customerLane, int laneIndex, bool autoLoad = true)
    {
      LaneProcessingState laneState = roll.GetLaneState(laneIndex);

      string customerLaneID = roll.GetLaneID(laneIndex);
      // The default lane ID is the roll ID, an underscore and the 1-based lane number; for
      // example, R7 and index 1 give R7_2.
      string rollID = roll.RollID + "_" + (laneIndex + 1).ToString();

      // When the lane ID matches that default, ignoring case, only the lane number is shown. Any
      // other ID is shown as it is.
      this.CustomerID = customerLaneID.Equals(rollID, StringComparison.InvariantCultureIgnoreCase)
        ? customerLane.ToString() : customerLaneID;
      this.LaneIndex = laneIndex;
      // A lane is preselected only when autoLoad is true and the lane has no defects.
      this.Load = autoLoad && laneState == LaneProcessingState.NoDefect;
      this.State = laneState;
    }

    private static IRollManagementSettings RollManagementSettings => ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;

    public bool Load
    {
      get => this.m_Load;
      set
      {
        if (value == this.m_Load)
          return;
        this.m_Load = value;
        this.NotifyPropertyChange("Load");
      }
    }

    /// <summary>
    /// Waste lanes are loadable only when the settings allow it; lanes in any other state are
    /// always loadable. The setting is read on each access.
    /// </summary>
    public bool CanLoad => this.State != LaneProcessingState.Waste || RollManagementSettings.AllowLoadingWasteLanes;

    public bool CanAutoLoad => this.State == LaneProcessingState.NoDefect;

    public string CustomerID { get; }

    public LaneProcessingState State { get; }

    public int LaneIndex { get; }
  }
}
