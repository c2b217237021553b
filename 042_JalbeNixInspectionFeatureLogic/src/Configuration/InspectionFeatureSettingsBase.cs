/*
 * Abstract base for per-feature inspection settings. It bundles zone limits, zone colours,
 * result-window display options and CSV writer options into one change-notifying object. Every
 * setter compares the new value with the stored one and calls NotifyPropertyChange, which fills in
 * the property name through CallerMemberName. Subclasses supply the settings Types and the CsvTag,
 * and pass the zone count, zone colour and VDP inflate to the constructor. The CSV writer reads
 * CsvMaximumNumberOfZones, which mirrors MaximumNumberOfZones, so both always agree.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using AuxiliaryFunctions.Convert;
using JalbeNix.InspectionFeatureLogic.Logic;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.InspectionFeatureLogic.Configuration
{
  public abstract class InspectionFeatureSettingsBase : ISettings, INotifyPropertyChanged, IInspectionFeatureSystemSettings, ICsvResultWriterSettings
  {
    /// <summary>
    /// vdpInflate defaults to 0, so VDP zones are not enlarged unless a subclass asks for it.
    /// </summary>
    public InspectionFeatureSettingsBase(int maximumNumberOfZones, string zoneColor, int vdpInflate = 0)
    {
      m_MaximumNumberOfZones = maximumNumberOfZones;
      m_ZoneColor = zoneColor;
      m_VDPZoneInflate = vdpInflate;
    }

    /// <summary>
    /// Starting the event with an empty delegate lets NotifyPropertyChange invoke it without a null
    /// check, even when nobody has subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    #region Properties

    public abstract IEnumerable<SettingsType> Types { get; }

    /// <summary>
    /// No bounds are enforced here; a zero or negative count is stored and announced like any other
    /// value.
    /// </summary>
    [Description("The maximum number of zones allowed.")]
    public int MaximumNumberOfZones
    {
      get => m_MaximumNumberOfZones;
      set
      {
        if (value != m_MaximumNumberOfZones)
        {
          m_MaximumNumberOfZones = value;
          NotifyPropertyChange();
        }
      }
    }

    public bool FlushEachLine
    {
      get
      {
        return m_FlushEachLine;
      }
      set
      {
        if (value != m_FlushEachLine)
        {
          m_FlushEachLine = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Browsable(false) hides the colour from property-grid editors while keeping it public for
    /// binding and serialization.
    /// </summary>
    [Browsable(false)]
    public string ZoneColor
    {
      get => m_ZoneColor;
      set
      {
        if (value != m_ZoneColor)
        {
          m_ZoneColor = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// The selected-zone highlight colour starts as cyan, stored as a hex string to match the
    /// string form of ZoneColor.
    /// </summary>
    string m_ZoneColorSelectedZone = Color.ToHexString(System.Drawing.Color.Cyan);

    /// <summary>
    /// For example, an inflate of 2 turns a 10 by 10 pixel zone into 14 by 14, because 2 pixels are
    /// added on each side.
    /// </summary>
    [Description("The number of pixels a VDP zone will be enlarged in each direction.")]
    public int VDPZoneInflate
    {
      get => m_VDPZoneInflate;
      set
      {
        if (value != m_VDPZoneInflate)
        {
          m_VDPZoneInflate = value;
          NotifyPropertyChange();
        }
      }
    }

    [Browsable(false)]
    public string ZoneColorSelectedZone
    {
      get
      {
        return m_ZoneColorSelectedZone;
      }
      set
      {
        if (value != m_ZoneColorSelectedZone)
        {
          m_ZoneColorSelectedZone = value;
          NotifyPropertyChange();
        }
      }
    }

    [Description("The update inverval of defects in the result window in milliseconds.")]
    public int ResultsWindowUpdateTimerInterval_ms
    {
      get => m_ResultsWindowUpdateTimerInterval_ms;
      set
      {
        if (value != m_ResultsWindowUpdateTimerInterval_ms)
        {
          m_ResultsWindowUpdateTimerInterval_ms = value;
          NotifyPropertyChange();
        }
      }
    }

    [Browsable(false)]
    public Point ResultWindowLocation
    {
      get => m_ResultWindowLocation;
      set
      {
        // Point is a value type, so this compares X and Y by value rather than by reference.
        if (value != m_ResultWindowLocation)
        {
          m_ResultWindowLocation = value;
          NotifyPropertyChange();
        }
      }
    }

    [Description("If enabled, the defect history is displayed in the result window.")]
    public bool ShowHistory
    {
        get => m_showHistory;
        set
        {
            if (value != m_showHistory)
            {
                m_showHistory = value;
                NotifyPropertyChange();
            }
        }
    }

    [Description("If enabled, the processing time is displayed in the result window.")]
    public bool ShowProcessingTime
    {
      get => m_showProcessingTime;
      set
      {
        if (value != m_showProcessingTime)
        {
          m_showProcessingTime = value;
          NotifyPropertyChange();
        }
      }
    }

    [Description("If enabled, the result window will be located on the saved position after restart.")]
    public bool AutoSetWindowLocation
    {
      get => m_autoSetWindowLocation;
      set
      {
        if (value != m_autoSetWindowLocation)
        {
          m_autoSetWindowLocation = value;
          NotifyPropertyChange();
        }
      }
    }

    [Description("Determines how many entries will be stored in the csv output file.")]
    public InspectionResultFileEntryFrequency CsvEntryFrequency
    {
      get => m_csvEntryFrequency;
      set
      {
        if (value != m_csvEntryFrequency)
        {
          m_csvEntryFrequency = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// NumberOfRepeatsToSkipAfterResume starts at 1, as set in its backing field below.
    /// </summary>
    [Description("Determines the number of repeats the inspection will be skipped for this zone type, when resuming after the machine has been stopped.")]
    public int NumberOfRepeatsToSkipAfterResume
    {
      get
      {
        return m_numberOfRepeatsToSkipAfterResume;
      }
      set
      {
        if (value != m_numberOfRepeatsToSkipAfterResume)
        {
          m_numberOfRepeatsToSkipAfterResume = value;
          NotifyPropertyChange();
        }
      }
    }

    #endregion Properties

    #region Property Members

    int m_MaximumNumberOfZones;

    /// <summary>
    /// Default refresh interval of the result window, in milliseconds.
    /// </summary>
    private int m_ResultsWindowUpdateTimerInterval_ms = 100;

    /// <summary>
    /// Default window position used until a location is saved.
    /// </summary>
    private Point m_ResultWindowLocation = new Point(20, 20);

    private string m_ZoneColor;
    private int m_VDPZoneInflate;

    /// <summary>
    /// Restoring the saved window position is on by default; history display is off and
    /// processing-time display is on.
    /// </summary>
    private bool m_autoSetWindowLocation = true;

    private bool m_showHistory;

    private bool m_showProcessingTime = true;

    /// <summary>
    /// CsvTag is computed by each subclass and is not written to XML.
    /// </summary>
    [XmlIgnore]
    public abstract string CsvTag { get; }

    /// <summary>
    /// Derived from MaximumNumberOfZones and excluded from XML, so the zone count is stored only
    /// once.
    /// </summary>
    [XmlIgnore]
    public int CsvMaximumNumberOfZones => MaximumNumberOfZones;

    /// <summary>
    /// Starts at the enum's zero value until a value is set.
    /// </summary>
    private InspectionResultFileEntryFrequency m_csvEntryFrequency;

    private bool m_FlushEachLine;

    /// <summary>
    /// By default one repeat is skipped after the machine resumes.
    /// </summary>
    private int m_numberOfRepeatsToSkipAfterResume = 1;
    #endregion Property Members

    /// <summary>
    /// The caller's member name becomes the property name, so setters call this with no argument.
    /// </summary>
    protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
