/*
 * Holds the persisted system settings of the QLink editor and the defect image view, and the same
 * object also serves as the view model bound to them. Property setters store a value and raise
 * PropertyChanged only when it differs. Initialize must run before the language, license or roll
 * ticket source members are usable. It resolves the source service, the license service and the
 * user IO settings from the global registry. For instances built with subscribe true, it also
 * mirrors the source service's Added and Removed events into RollTicketSourceInfos and creates the
 * sources view model. AssignAs copies a loaded instance into this one and pushes that instance's
 * ticket sources through the source service.
 */
using NLog;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using JalbeNix.Serialization.Xml;
using System.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.MVVM;
using TubeSystem.Workflow;

namespace JalbeNix.QLink.Settings
{
  /// <summary>
  /// Settings for Editor Usage
  /// </summary>
  [StoreIn(StoreIn.System)]
  [SaveAs(storageFilename)]
  public class QLinkEditorSettings : IInitializableSettings, IViewModelBase, IHideChildWindows, IQLinkEditorSettings, IDefectImageViewControllerConfig, ICustomDeserializable, IAssignableSetting
  {
    #region Remember ...
    #region Event Handling
    /// <summary>
    /// Starts with an empty handler, so NotifyPropertyChange can raise it without a null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
    public event Action RequestClose = delegate { };
    #endregion
    #region Fields
    private Rect m_EditorWindowBounds;
    private Rect m_DefectImageWindowBounds;
    /// <summary>
    /// Kept equal to the DefaultValue attribute on SettingsCode.
    /// </summary>
    private string m_SettingsCode = "N27T";
    int m_autoUpdateInterval_ms = 500;
    bool m_showTabIfHidden;
    /// <summary>
    /// Values at or below zero mean auto save is off; see AutoSave.
    /// </summary>
    int m_AutoSaveInverval_Minutes = 5;
    bool m_AutoRollLoad = true;
    private bool m_startInvisible;

    private bool m_ShowFileSize;
    private bool m_AutoSwitchToNextOnlineRoll = false;
    /// <summary>
    /// These references stay null until Initialize resolves them from the registry. Initialized
    /// checks the source service, the license service and the user IO settings, but not the defect
    /// view enhancement settings.
    /// </summary>
    private IQLinkRollTicketSourceService m_sourceService;
    private ILicenseService m_licenseService;
    private IDefectViewEnhancementSettings m_DefectViewEnhancementSettings;
    private IUserIOSettings m_UserIOSettings;
    /// <summary>
    /// Fixed at construction; when true, Initialize attaches the source and language handlers and
    /// creates RollTicketSourcesVM.
    /// </summary>
    private readonly bool m_Subscribe;
    #endregion
    #endregion

    #region Obsolete Settings
    /// <summary>
    /// Moved to UserIOSettings. Settings file transformation might be required.
    /// </summary>
    [Obsolete("Moved to UserIOSettings.")]
    [DefaultValue(null)]
    public Language? Language;
    #endregion

    #region IInitializableSettings
    /// <summary>
    /// Lists both settings types this single object serves; a new array is built on each read.
    /// </summary>
    public IEnumerable<SettingsType> Types
    {
      get
      {
        return new[]{
                  SettingsType.QLinkEditor,
                  SettingsType.QLinkDefectImageView
                };
      }
    }

    public bool Topmost
    {
      get { return false; }
    }

    /// <summary>
    /// The title follows ViewerMode, so it changes with the detected license.
    /// </summary>
    string IViewModelBase.Title
    {
      get { return WorkflowEditorModeExtensions.GetGUIName(this.ViewerMode); }
    }

    public QLinkOperationMode Mode
    {
      get { return QLinkOperationMode.RollReel; }
    }

    /// <summary>
    /// Created only by Initialize on subscribing instances; stays null otherwise.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public RollTicketSourcesViewModel RollTicketSourcesVM { get; private set; }

    public int AutoUpdateInterval_ms
    {
      get { return m_autoUpdateInterval_ms; }
      set { if (value != m_autoUpdateInterval_ms) { m_autoUpdateInterval_ms = value; NotifyPropertyChange(); } }
    }
    public bool ShowTabIfHidden
    {
      get { return m_showTabIfHidden; }
      set { if (value != m_showTabIfHidden) { m_showTabIfHidden = value; NotifyPropertyChange(); } }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool StartInvisible
    {
      get { return m_startInvisible; }
      set { if (value != m_startInvisible) { m_startInvisible = value; NotifyPropertyChange(); } }
    }
    /// <summary>
    /// Derived from license features on every read, checked in order. No license service gives
    /// Unlicensed; QlinkRewinder or NSCAN_QLINK gives Editor; otherwise any of QLINK_PRESS,
    /// QLINK_SLIT or QLINK_CUT gives Viewer; anything else is Unlicensed. For example, a license
    /// with only QLINK_SLIT yields Viewer, and adding NSCAN_QLINK makes it Editor.
    /// </summary>
    public WorkflowEditorMode ViewerMode
    {
      get
      {
        if (m_licenseService == null)
        {
          return WorkflowEditorMode.Unlicensed;
        }

        if (m_licenseService.IsLicenseFeatureEnabled(Licenses.QlinkRewinder) || m_licenseService.IsLicenseFeatureEnabled(Licenses.NSCAN_QLINK))
        {
          return WorkflowEditorMode.Editor;
        }
        else if (m_licenseService.IsLicenseFeatureEnabled(Licenses.QLINK_PRESS)
                 || m_licenseService.IsLicenseFeatureEnabled(Licenses.QLINK_SLIT)
                 || m_licenseService.IsLicenseFeatureEnabled(Licenses.QLINK_CUT))
        {
          return WorkflowEditorMode.Viewer;
        }

        return WorkflowEditorMode.Unlicensed;
      }
    }
    /// <summary>
    /// Size/Position of the window containing the tabs of the embedded tube editor instances
    /// </summary>
    public Rect EditorWindowBounds
    {
      get { return m_EditorWindowBounds; }
      set
      {
        if (m_EditorWindowBounds != value)
        {
          m_EditorWindowBounds = value;
          NotifyPropertyChange();
        }
      }
    }
    /// <summary>
    /// Size / Position of all not-top-level windows of the embedded tube editor instances
    /// </summary>
    public Rect DefectImageWindowBounds
    {
      get { return m_DefectImageWindowBounds; }
      set
      {
        if (m_DefectImageWindowBounds != value)
        {
          m_DefectImageWindowBounds = value;
          NotifyPropertyChange();
        }
      }
    }
    /// <summary>
    /// This field is used for licensing
    /// the value will be checked against a license code
    /// </summary>
    [DefaultValue("N27T")]
    public string SettingsCode
    {
      get
      {
        return m_SettingsCode;
      }
      set
      {
        if (m_SettingsCode != value)
        {
          m_SettingsCode = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowFileSize
    {
      get
      {
        return m_ShowFileSize;
      }
      set
      {
        if (m_ShowFileSize != value)
        {
          m_ShowFileSize = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public string QlinkEditorVersion
    {
      get
      {
        return AuxiliaryFunctions.nqTubeScanVersion.TubeScanVersion;
      }
    }

    public bool AutoSwitchToNextOnlineRoll
    {
      get { return m_AutoSwitchToNextOnlineRoll; }
      set
      {
        if (value != m_AutoSwitchToNextOnlineRoll)
        {
          m_AutoSwitchToNextOnlineRoll = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Turning auto roll load off also turns auto switching to the next online roll off.
    /// </summary>
    public bool AutoRollLoad
    {
      get { return m_AutoRollLoad; }
      set
      {
        if (value != m_AutoRollLoad)
        {
          m_AutoRollLoad = value;
          NotifyPropertyChange();
          if (!value)
          {
            // Writes the field directly and skips the setter's equality check, so the
            // AutoSwitchToNextOnlineRoll notification fires even when it was already false.
            this.m_AutoSwitchToNextOnlineRoll = false;
            this.NotifyPropertyChange(nameof(AutoSwitchToNextOnlineRoll));
          }
        }
      }
    }

    public bool ForceShutdown { get; set; }
    #endregion


    private const string storageFilename = "QLinkEditorSettings.xml";

    #region ISettings...

    #region Attributes
    /// <summary>
    /// Mirrors the sources known to the source service; on subscribing instances it changes through
    /// SourceService_Added and SourceService_Removed.
    /// </summary>
    public List<IRollTicketSourceInfo> RollTicketSourceInfos { get; set; } = new List<IRollTicketSourceInfo>();
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    #endregion
    #endregion

    #region Construction / Destruction
    /// <summary>
    /// Parameterless construction gives a non-subscribing instance.
    /// </summary>
    public QLinkEditorSettings()
      : this(false)
    {
    }
    public QLinkEditorSettings(bool subscribe)
    {
      m_Subscribe = subscribe;
    }
    #endregion

    #region Methods

    public void HideChildWindows()
    {
      // The view model exists only on subscribing, initialized instances, hence the
      // null-conditional call.
      this.RollTicketSourcesVM?.HideChildWindows();
    }
    #endregion

    #region Event Handlers...
    /// <summary>
    /// Attached in Initialize on subscribing instances; these two handlers keep
    /// RollTicketSourceInfos in step with the service.
    /// </summary>
    void SourceService_Removed(IRollTicketSourceInfo source)
    {
      RollTicketSourceInfos.Remove(source);
    }

    void SourceService_Added(IRollTicketSourceInfo source)
    {
      RollTicketSourceInfos.Add(source);
    }
    #endregion

    #region ISettings
    /// <summary>
    /// Copies a same-typed settings object into this one, but only for system storage; other
    /// StoreIn values are ignored. Each property goes through its setter, so only changed values
    /// raise notifications. AutoRollLoad is copied after AutoSwitchToNextOnlineRoll. So if this
    /// instance had AutoRollLoad on and the source has it off, auto switching ends up cleared.
    /// Relies on Initialize having set the source service and user IO settings.
    /// </summary>
    public void AssignAs(object src, StoreIn storeIn)
    {
      if (storeIn == StoreIn.System)
      {
        if (src is QLinkEditorSettings srcSettings)
        {
          this.AutoUpdateInterval_ms = srcSettings.AutoUpdateInterval_ms;
          this.ShowTabIfHidden = srcSettings.ShowTabIfHidden;
          this.EditorWindowBounds = srcSettings.EditorWindowBounds;
          this.DefectImageWindowBounds = srcSettings.DefectImageWindowBounds;
          this.SettingsCode = srcSettings.SettingsCode;
          this.AutoSaveInverval_Minutes = srcSettings.AutoSaveInverval_Minutes;
          this.AutoSwitchToNextOnlineRoll = srcSettings.AutoSwitchToNextOnlineRoll;
          this.ShowFileSize = srcSettings.ShowFileSize;
          this.AutoRollLoad = srcSettings.AutoRollLoad;
          this.ForceShutdown = srcSettings.ForceShutdown;

          // Iterates a snapshot because Remove can lead, through SourceService_Removed, to changes
          // in this very list while the loop runs.
          foreach (var source in this.RollTicketSourceInfos.ToArray())
          {
            m_sourceService.Remove(source);
          }
          // These calls refill RollTicketSourceInfos only through SourceService_Added, which is
          // attached only on subscribing instances.
          foreach (var source in srcSettings.RollTicketSourceInfos)
          {
            m_sourceService.Add(source);
          }
        }
        // Runs even when src is not a QLinkEditorSettings; HandleObsoleteSettings then does
        // nothing.
        this.HandleObsoleteSettings(src);
      }
    }
    #endregion

    /// <summary>
    /// Resolves the license service from the registry on each read instead of using
    /// m_licenseService. An unlicensed ViewerMode falls back to the system ID of the serial number
    /// service.
    /// </summary>
    public string LicenseID
    {
      get
      {
        ILicenseService licenseService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.License] as ILicenseService;
        //License ID must be System ID if no license is detected.
        //There is ambiguity in the default mode of operation for the
        //viewer configuration.
        if (this.ViewerMode == WorkflowEditorMode.Unlicensed)
        {
          return (ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.SerialNumber] as ISerialNumberService).SystemID;
        }
        return licenseService.LicenseID;
      }
    }
    /// <summary>
    /// Passes straight through to the user IO settings, so it works only after Initialize and is
    /// not stored with these settings.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public Language CurrentLanguage
    {
      get
      {
        return m_UserIOSettings.CurrentLanguage;
      }
      set
      {
        m_UserIOSettings.CurrentLanguage = value;
      }
    }

    #region Support Functions
    /// <summary>
    /// Defaults to the calling member's name, so setters call it without arguments.
    /// </summary>
    private void NotifyPropertyChange([CallerMemberName]string propertyName = "")
    {
      this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
    #region IInitializableSettings Members

    /// <summary>
    /// True once all three required references are resolved. Initialize uses it both to skip repeat
    /// work and to decide whether to subscribe.
    /// </summary>
    public bool Initialized
    {
      get
      {
        return (this.m_sourceService != null && this.m_licenseService != null && this.m_UserIOSettings != null);
      }
    }

    public ICommand Ok
    {
      get { return null; }
    }

    public ICommand Cancel
    {
      get { return null; }
    }

    #endregion

    #region Attributes

    #region AutoSave (5 Minutes)
    /// <summary>
    /// Derived from AutoSaveInverval_Minutes rather than stored, and positive means on. Setting
    /// true writes 5 and setting false writes int.MinValue. So an interval of 12 reads as on, and
    /// switching off then on again yields 5, not 12. The interval setter notifies first, then
    /// AutoSave does.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool AutoSave
    {
      get { return m_AutoSaveInverval_Minutes > 0; }
      set
      {
        if (value != this.AutoSave)
        {
          this.AutoSaveInverval_Minutes = value ? 5 : int.MinValue;
          this.NotifyPropertyChange();
        }
      }
    }

    public int AutoSaveInverval_Minutes
    {
      get { return m_AutoSaveInverval_Minutes; }
      set
      {
        if (value != m_AutoSaveInverval_Minutes)
        {
          m_AutoSaveInverval_Minutes = value;

          this.NotifyPropertyChange();
        }
      }
    }

    #endregion
    [System.Xml.Serialization.XmlIgnore]
    public bool IsDeserializing { get; set; } 


    #endregion

    #region IInitializableSettings...
    /// <summary>
    /// Returns at once when already initialized, so handlers are attached at most once per
    /// instance. If any required lookup comes back null, nothing is subscribed and a later call
    /// tries the lookups again.
    /// </summary>
    public void Initialize()
    {
      if(this.Initialized)
      {
        return;
      }

      // This direct cast, unlike the as casts below, throws for an object of the wrong type
      // instead of giving null.
      this.m_sourceService = (IQLinkRollTicketSourceService)ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.QLinkRollTicketSource];
      this.m_licenseService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.License] as ILicenseService;
      this.m_DefectViewEnhancementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DefectViewEnhancement] as IDefectViewEnhancementSettings;
      m_UserIOSettings = ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;
      if (Initialized)
      {
        if (m_Subscribe)
        {
          this.m_sourceService.Added += this.SourceService_Added;
          this.m_sourceService.Removed += this.SourceService_Removed;
          m_UserIOSettings.PropertyChanged += this.OnUserIOSettingsChanged;
          this.RollTicketSourcesVM = new RollTicketSourcesViewModel();
        }
      }
    }

    /// <summary>
    /// Re-raises only a CurrentLanguage change from the user IO settings, relying on that property
    /// having the same name there.
    /// </summary>
    private void OnUserIOSettingsChanged(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName == nameof(CurrentLanguage))
      {
        NotifyPropertyChange(nameof(CurrentLanguage));
      }
    }

    /// <summary>
    /// Migrates the obsolete Language value. When the source carries one, it becomes the user IO
    /// language and this instance's Language field is cleared.
    /// </summary>
    private void HandleObsoleteSettings(object src)
    {
      QLinkEditorSettings srcSettings = src as QLinkEditorSettings;
      if(srcSettings != null)
      {
        if(srcSettings.Language.HasValue)
        {
          m_UserIOSettings.CurrentLanguage = srcSettings.Language.Value;
          Language = null;
        }
      }
    }
    #endregion
    
  }
}
