/*
 * Holds roll management display and loading options, each raising PropertyChanged only when its
 * value changes, and derives an operation mode from the license service. Initialize must run to
 * set Mode. Until then, or if no license service is registered, Mode stays RollReel and
 * Initialized is false.
 */
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using ICommand = System.Windows.Input.ICommand;

namespace JalbeNix.QLink.Settings
{
  [StoreIn(StoreIn.System)]
  public class RollManagementSettings : NotifyPropertyChanged, IInitializableSettings, IViewModelBase, IHideChildWindows, IRollManagementSettings
  {
    #region Remember ...
    #region Event Handling
    public event Action RequestClose = delegate { };
    #endregion
    #region Fields
    private bool m_canSeal = true;
    private bool m_filterEnabled;
    private bool m_groupingEnabled;
    /// <summary>
    /// Starts as an empty string rather than null; the setter compares strings by value.
    /// </summary>
    private string m_LastSelectedRollTicketSource = string.Empty;
    private bool m_ShowRollNumber;
    private bool m_SingleLaneProcessing;
    private bool m_AllowLoadingMultipleLanes;
    private bool m_ShowContextMenu;
    private bool m_AllowLoadingWasteLanes;
    private ILicenseService m_LicenseService;
    #endregion
    #endregion

    #region Construction / Destruction
    public RollManagementSettings()
    {
    }
    #endregion

    #region IViewModelBase

    public bool Topmost
    {
      get { return false; }
    }

    /// <summary>
    /// A fixed window title, independent of license or mode.
    /// </summary>
    string IViewModelBase.Title
    {
      get { return "Roll Management"; }
    }

    #endregion

    #region IInitializableSettings

    /// <summary>
    /// Depends only on the license service lookup made in Initialize.
    /// </summary>
    public bool Initialized
    {
      get { return m_LicenseService != null; }
    }

    IEnumerable<TubeContracts.Configuration.SettingsType> ISettings.Types
    {
      get
      {
        return new[]{
                  SettingsType.RollManagement
                };
      }
    }

    /// <summary>
    /// There are no child windows to hide here; the method exists to satisfy IHideChildWindows.
    /// </summary>
    public void HideChildWindows()
    {
      
    }
    #endregion
    #region Attributes

    public bool GroupingEnabled
    {
      get { return m_groupingEnabled; }
      set
      {
        if (value != m_groupingEnabled)
        {
          m_groupingEnabled = value;
          NotifyPropertyChange();
        }
      }
    }

    public bool FilterEnabled
    {
      get { return m_filterEnabled; }
      set
      {
        if (value != m_filterEnabled)
        {
          m_filterEnabled = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Defaults to true, while every other flag in this class starts false.
    /// </summary>
    public bool CanSeal
    {
      get { return m_canSeal; }
      set
      {
        if (value != m_canSeal)
        {
          m_canSeal = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Not stored; Initialize recomputes it from the license, and it stays RollReel otherwise.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public QLinkOperationMode Mode { get; private set; } = QLinkOperationMode.RollReel;

    public bool ShowRollNumber
    {
      get { return m_ShowRollNumber; }
      set
      {
        if (value != m_ShowRollNumber)
        {
          m_ShowRollNumber = value;
          NotifyPropertyChange();
        }
      }
    }
    
    /// <summary>
    /// No OK or Cancel commands are offered; both return null.
    /// </summary>
    public ICommand Ok
    {
      get { return null; }
    }

    public ICommand Cancel
    {
      get { return null; }
    }

    /// <summary>
    /// Looks up the license service on every call with no early return, so Mode is recomputed each
    /// time. A rewinder license gives Rewinder. Otherwise, the QlinkRewinder or NSCAN_QLINK feature
    /// gives RollReel, and anything else gives Editor. For example, a license that IsQLinkRewinder
    /// does not treat as a rewinder and whose only feature is QLINK_PRESS ends up in Editor mode.
    /// </summary>
    public void Initialize()
    {
      this.m_LicenseService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.License] as ILicenseService;
      if (this.Initialized)
      {
        if (m_LicenseService.IsQLinkRewinder())
        {
          this.Mode = QLinkOperationMode.Rewinder;
        }
        else if (!m_LicenseService.IsQLinkRewinder()) 
        {
          if (m_LicenseService.IsLicenseFeatureEnabled(Licenses.QlinkRewinder)
            || m_LicenseService.IsLicenseFeatureEnabled(Licenses.NSCAN_QLINK))
            this.Mode = QLinkOperationMode.RollReel;
          else
            this.Mode = QLinkOperationMode.Editor;
        }
      }
    }
    public bool SingleLaneProcessing
    {
      get { return m_SingleLaneProcessing; }
      set
      {
        if (value != m_SingleLaneProcessing)
        {
          m_SingleLaneProcessing = value;
          NotifyPropertyChange();
        }
      }
    }

    public string LastSelectedRollTicketSource
    {
      get { return m_LastSelectedRollTicketSource; }
      set
      {
        if (value != m_LastSelectedRollTicketSource)
        {
          m_LastSelectedRollTicketSource = value;
          this.NotifyPropertyChange();
        }
      }
    }
    #endregion

    /// <summary>
    /// Sits outside the Attributes region but follows the same rule as the other flags: equal
    /// values are ignored.
    /// </summary>
    public bool ShowContextMenu
    {
      get { return m_ShowContextMenu; }
      set
      {
        if (value != m_ShowContextMenu)
        {
          m_ShowContextMenu = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool AllowLoadingWasteLanes
    {
      get { return m_AllowLoadingWasteLanes; }
      set
      {
        if (value != m_AllowLoadingWasteLanes)
        {
          m_AllowLoadingWasteLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool AllowLoadingMultipleLanes
    {
      get { return m_AllowLoadingMultipleLanes; }
      set
      {
        if (value != m_AllowLoadingMultipleLanes)
        {
          m_AllowLoadingMultipleLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }
  }
}
