/*
 * Abstract model of one variable-data zone. It stores the zone's pixel rectangle, an optional
 * millimetre rectangle whose NaN values mean "not calibrated", the expected data string and the
 * settings that pick and tune the evaluation logic. Subclasses supply the ImageCorrection
 * calculator, which converts between uncalibrated and calibrated rectangles and fills in the
 * millimetre values. Every setter raises PropertyChanged only on a real change. The database
 * connection is handled in two ways: default zones keep private copies, while other zones share
 * the registered instance and pass its change events on as DatabaseConnection changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using JalbeNix.VDPDatabase;
using TubeContracts;
using TubeContracts.Attributes;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;

namespace JalbeNix.InspectionFeatureLogic.Configuration
{
  public abstract class VariableDataZoneData : IVariableDataZoneData, INotifyPropertyChanged, ICalibratableZone
  {
    private double m_x;
    private double m_y;
    private double m_width;
    private double m_height;
    private string m_zoneDataString;
    private int m_rotationDegrees;
    private VariableDataEvaluationLogic m_evaluationLogic;
    private IDatabaseZoneSetting m_Database;
    private string m_DetectedData;

    /// <summary>
    /// isDefault is fixed for the object's lifetime and decides how DatabaseConnection is read and
    /// written.
    /// </summary>
    public VariableDataZoneData(bool isDefault)
    {
      IsDefault = isDefault;
    }

    [AsDefaultIgnore]
    public bool IsDefault { get; }

    #region IVariableDataZoneData

    [AsDefaultIgnore]
    public double X
    {
      get
      {
        return m_x;
      }
      set
      {
        if (m_x != value)
        {
          m_x = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Y
    {
      get
      {
        return m_y;
      }
      set
      {
        if (m_y != value)
        {
          m_y = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Width
    {
      get
      {
        return m_width;
      }
      set
      {
        if (m_width != value)
        {
          m_width = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Height
    {
      get
      {
        return m_height;
      }
      set
      {
        if (m_height != value)
        {
          m_height = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// NaN marks a millimetre value that has not been computed yet; IsCalibrated stays false until
    /// all four are real numbers.
    /// </summary>
    private double m_x_mm = double.NaN;
    private double m_y_mm = double.NaN;
    private double m_width_mm = double.NaN;
    private double m_height_mm = double.NaN;

    [AsDefaultIgnore]
    public double X_mm
    {
      get
      {
        return m_x_mm;
      }
      set
      {
        // NaN never equals itself, so assigning NaN while the value is already NaN still counts as
        // a change and raises PropertyChanged.
        if (m_x_mm != value)
        {
          m_x_mm = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Y_mm
    {
      get
      {
        return m_y_mm;
      }
      set
      {
        if (m_y_mm != value)
        {
          m_y_mm = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Width_mm
    {
      get
      {
        return m_width_mm;
      }
      set
      {
        if (m_width_mm != value)
        {
          m_width_mm = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public double Height_mm
    {
      get
      {
        return m_height_mm;
      }
      set
      {
        if (m_height_mm != value)
        {
          m_height_mm = value;
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public string ZoneDataString
    {
      get
      {
        return m_zoneDataString;
      }
      set
      {
        if (m_zoneDataString != value)
        {
          m_zoneDataString = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Holds the data read at runtime; XmlIgnore keeps it out of saved settings.
    /// </summary>
    [XmlIgnore]
    [AsDefaultIgnore]
    public string DetectedData
    {
      get 
      { 
        return m_DetectedData;
      }
      set
      {
        if (value != m_DetectedData)
        {
          m_DetectedData = value;
          NotifyPropertyChanged();
        }
      }
    }

    private bool m_isForegroundDarkOnBright = true;

    public bool IsForegroundDarkOnBright
    {
      get
      {
        return m_isForegroundDarkOnBright;
      }
      set
      {
        if (m_isForegroundDarkOnBright != value)
        {
          m_isForegroundDarkOnBright = value;
          NotifyPropertyChanged();
        }
      }
    }

    public int RotationDegrees
    {
      get
      {
        return m_rotationDegrees;
      }
      set
      {
        if(m_rotationDegrees != value)
        {
          m_rotationDegrees = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Switching away from Database unsubscribes from the database and drops it, so a later
    /// switch back needs a new DatabaseConnection.
    /// </summary>
    public VariableDataEvaluationLogic EvaluationLogic
    {
      get
      {
        return m_evaluationLogic;
      }
      set
      {
        if (m_evaluationLogic != value)
        {
          m_evaluationLogic = value;
          // The release happens only when a database object is actually held; switching between
          // two non-database logics leaves nothing to undo.
          if (m_evaluationLogic != VariableDataEvaluationLogic.Database && m_Database != null)
          {
            // Unsubscribing first stops the dropped connection from raising further
            // DatabaseConnection notifications on this zone.
            m_Database.PropertyChanged -= OnDatabaseConnectionChanged;
            m_Database = null;
          }
          NotifyPropertyChanged();
        }
      }
    }

    [AsDefaultIgnore]
    public IDatabaseZoneSetting DatabaseConnection
    {
      get
      {
        // For a default zone the getter never returns the stored object itself; each read hands
        // back a newly built DatabaseConnection.
        if (IsDefault)
        {
          // Default zones do not use the VDP table but create a new table on the fly to save memory.
          if (m_Database == null)
          {
            // Fallback
            m_Database = new DatabaseConnection();
          }

          // If the VDP database service is missing or of another type, the cast yields null and
          // the alias check is skipped.
          var vdpService = ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.VDPDatabase] as VDPDatabaseService;
          if (vdpService != null)
          {
            var existConnection = vdpService.GetConnection(m_Database.DatabaseAlias);
            // Another connection already registered under this alias means a clash, so the stored
            // connection is moved to the service's next free alias.
            if (existConnection != null && existConnection.Equals(m_Database) == false)
            {
              m_Database.DatabaseAlias = vdpService.GetNextFreeAlias(m_Database.DatabaseAlias);
            }
          }

          // m_Database.AssignFromOther is called with this fresh instance, and the fresh instance
          // is what the caller receives.
          var newConnection = new DatabaseConnection();
          m_Database.AssignFromOther(newConnection);
          return newConnection;
        }

        return m_Database;
      }
      set
      {
        // Null and the very same instance are ignored, so neither clears the connection nor raises
        // a notification.
        if (value != m_Database && value != null)
        {
          if (IsDefault)
          {
            // Default zones do not use the VDP table but create a new table on the fly to save memory.
            DatabaseConnection newInstance = new DatabaseConnection();
            // Default zones keep their own new instance, prepared through value.AssignFromOther,
            // and subscribe to nothing, so later changes to value are not forwarded.
            value.AssignFromOther(newInstance);
            m_Database = newInstance;
          }
          else
          {
            if (m_Database != null)
            {
              // The old connection is unsubscribed before it is replaced, so change events from a
              // stale connection no longer reach this zone.
              m_Database.PropertyChanged -= OnDatabaseConnectionChanged;
            }
            // Only use instance from registry
            m_Database = value.GetRegisteredInstance();
            //Fallback to keep old functionality if not found in register.
            if (m_Database == null)
            {
              // When the registry has no instance for value, value itself is kept.
              m_Database = value;
            }


            if (m_Database != null)
            {
              m_Database.PropertyChanged += OnDatabaseConnectionChanged;
            }
          }
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Any property change inside the connection is reported as a change of DatabaseConnection as a
    /// whole.
    /// </summary>
    private void OnDatabaseConnectionChanged(object sender, PropertyChangedEventArgs e)
    {
      NotifyPropertyChanged(nameof(DatabaseConnection));
    }

    // Default keyence settings: Increment = 1, decrement = -1
    private int m_incrementStep = 1;

    public int IncrementStep
    {
      get
      {
        return m_incrementStep;
      }
      set
      {
        if (m_incrementStep != value)
        {
          m_incrementStep = value;
          NotifyPropertyChanged();
        }
      }
    }

    private int m_decrementStep = -1;

    public int DecrementStep
    {
      get
      {
        return m_decrementStep;
      }
      set
      {
        if (m_decrementStep != value)
        {
          m_decrementStep = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Character set handed to the alphanumeric increment and decrement strategies in
    /// ZoneObjectBase.
    /// </summary>
    private string m_Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    /// <summary>
    /// Green is the default channel; ZoneObjectBase maps every value other than Red and Blue to the
    /// green converter channel.
    /// </summary>
    private VariableDataColorChannel m_colorChannel = VariableDataColorChannel.Green;

    public VariableDataColorChannel ColorChannel
    {
      get => m_colorChannel;
      set
      {
        if (value != m_colorChannel)
        {
          m_colorChannel = value;
          NotifyPropertyChanged();
        }
      }
    }

    public string Alphabet
    {
      get => m_Alphabet;
      set
      {
        if (m_Alphabet != value)
        {
          m_Alphabet = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// A computed view over X, Y, Width and Height; it is not serialized, because the four values
    /// are stored separately.
    /// </summary>
    [XmlIgnore]
    [AsDefaultIgnore]
    public Rect ZoneRectangle
    {
      get
      {
        // WPF's Rect constructor throws if Width or Height is negative.
        return new Rect(X, Y, Width, Height);
      }
      set
      {
        // Each assignment raises its own PropertyChanged, so setting the rectangle can produce up
        // to four events.
        X = value.X;
        Y = value.Y;
        Width = value.Width;
        Height = value.Height;
      }
    }

    [XmlIgnore]
    [AsDefaultIgnore]
    public Rect ZoneRectangleCalibrated
    {
      get
      {
        // Until all four millimetre values exist, the raw pixel rectangle is returned unchanged.
        return IsCalibrated ? ImageCorrection.ToCalibrated(ZoneRectangle) : ZoneRectangle;
      }
      set
      {
        // The setter always converts from calibrated space, whatever IsCalibrated says, and then
        // fills the millimetre values that IsCalibrated checks.
        ZoneRectangle = ImageCorrection.FromCalibrated(value);
        SetMillimeterCoordinates();
      }
    }

    [AsDefaultIgnore]
    public bool IsCalibrated
    {
      get
      {
        return !double.IsNaN(X_mm) && !double.IsNaN(Y_mm) && !double.IsNaN(Width_mm) && !double.IsNaN(Height_mm);
      }
    }

    #endregion IVariableDataZoneData

    [AsDefaultIgnore]
    public abstract ICalibrationCalculator ImageCorrection { get; }

    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Requires ImageCorrection to be available; it overwrites all four millimetre values from the
    /// current pixel rectangle.
    /// </summary>
    public void SetMillimeterCoordinates()
    {
      var calc = ImageCorrection;
      X_mm = calc.UncalibratedXToMillimeter(X);
      Y_mm = calc.UncalibratedYToMillimeter(Y);
      // The width is converted as the distance between the left edge X and the right edge X +
      // Width, not as a stand-alone length.
      Width_mm = calc.UncalibratedXDistanceToMillimeter(X, X + Width);
      Height_mm = calc.UncalibratedYToMillimeter(Height);
    }
  }
}
