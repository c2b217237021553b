namespace JalbeNix.Barcode.Configuration
{
  using AuxiliaryFunctions;
  using System;
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Xml.Serialization;
  using JalbeNix.InspectionFeatureLogic.Configuration;
  using JalbeNix.ServiceRegistry;
  using TubeContracts;
  using TubeContracts.Attributes;
  using TubeContracts.Configuration;
  using TubeContracts.Enums;
  using TubeContracts.Infrastructure;
  using TubeContracts.Inspection;
  using TubeContracts.Inspection.Features;
  using TubeContracts.Inspection.Features.Barcode;
  using TubeContracts.Hardware;
  using Convert = AuxiliaryFunctions.Convert;

  /// <summary>
  /// Implements Barcode Zone data
  /// </summary>
  public class BarcodeZoneData : VariableDataZoneData, IBarcodeZoneData, IEquatable<IBarcodeZoneData>
  {
    /// <summary>
    /// Lazily retries the lookup, because the settings service may not hold the BarcodeZones
    /// settings yet when the field initializer runs.
    /// </summary>
    private BarcodeZoneSettings ZoneSettings
    {
      get { return m_ZoneSettings ?? (m_ZoneSettings = ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings); }
    }

    /// <summary>
    /// Can be null while BarcodeZoneSettings is itself being built, because its default zone is
    /// constructed as a field initializer. Every use of ZoneSettings therefore checks for null.
    /// </summary>
    private BarcodeZoneSettings m_ZoneSettings = ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;

    /// <summary>
    /// The barcode type
    /// </summary>
    private string m_BarcodeType = "QRCode";

    private BarcodeGradingAcceptanceLevel m_GradingAcceptanceLevel;

    private bool m_isGradingEnabled = true;

    private bool m_checkQuietZone;

    private bool m_equalsDefault = false;

    private bool m_suppressAssignDefault = false;

    private bool m_tilted = false;

    private string m_DetectedGrading;

    private Size m_GridSize;

    private Size m_BarcodeSize;

    private double m_CellSize;

    private double m_ApertureSize;

    private bool m_Is1DBarcode;

    private string m_OverallGradeString;

    private double m_detectedAngle;


    /// <summary>
    /// ParameterlessConstructor needed for serialization
    /// </summary>
    public BarcodeZoneData()
      : this(false)
    {
    }

    /// <summary>
    /// Initializes the new instance of BarcodeZoneData
    /// </summary>
    /// <param name="isDefault">Flag, that instance is default</param>
    public BarcodeZoneData(bool isDefault)
      : base(isDefault)
    {
      // A new zone starts as a copy of the configured default zone. This is skipped when no zone
      // settings exist yet, for example while the default zone itself is being created.
      if (ZoneSettings != null)
      {
        // copy all none-non-serialized properties (i.e.all properties whose setter will not throw an exception)
        Assign(ZoneSettings.DefaultZone);
      }
    }

    #region IBarcodeZoneData play back

    /// <summary>
    /// Gets or sets the barcode type.
    /// </summary>
    /// <value>
    /// The barcode type.
    /// </value>
    public string BarcodeType
    {
      get { return m_BarcodeType; }

      set
      {
        if (m_BarcodeType != value)
        {
          m_BarcodeType = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether grading is enabled - derived from grading acceptance level
    /// </summary>
    /// <value>
    /// <c>true</c> if grading is enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsGradingEnabled
    {
      get { return m_isGradingEnabled; }

      set
      {
        if (m_isGradingEnabled != value)
        {
          m_isGradingEnabled = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets the grading acceptance level.
    /// </summary>
    /// <value>
    /// The grading acceptance level.
    /// </value>
    public BarcodeGradingAcceptanceLevel GradingAcceptanceLevel
    {
      get { return m_GradingAcceptanceLevel; }

      set
      {
        if (m_GradingAcceptanceLevel != value)
        {
          m_GradingAcceptanceLevel = value;
          NotifyPropertyChanged();
          // Keeps IsGradingEnabled in step with the level: only NONE turns grading off.
          // Setting IsGradingEnabled directly can make the two disagree until the level changes
          // again.
          IsGradingEnabled = value != BarcodeGradingAcceptanceLevel.NONE;
        }
      }
    }

    /// <summary>
    /// Gets or sets the detected grading.
    /// </summary>
    /// <value>
    /// The detected grading.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public string DetectedGrading
    {
      get { return m_DetectedGrading; }

      set
      {
        if (value != m_DetectedGrading)
        {
          m_DetectedGrading = value;
          NotifyPropertyChanged();
          // OverallGrade is derived from the first character of DetectedGrading, so bindings to it
          // are refreshed here.
          NotifyPropertyChanged(nameof(this.OverallGrade));
        }
      }
    }

    /// <summary>
    /// Gets or sets the size of the grid.
    /// </summary>
    /// <value>
    /// The size of the grid.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public Size GridSize
    {
      get { return m_GridSize; }
      set
      {
        if (value != m_GridSize)
        {
          m_GridSize = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets the size of the barcode.
    /// </summary>
    /// <value>
    /// The size of the barcode.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public Size BarcodeSize
    {
      get { return m_BarcodeSize; }
      set
      {
        if (value != m_BarcodeSize)
        {
          m_BarcodeSize = value;
          NotifyPropertyChanged();
          NotifyPropertyChanged(nameof(this.BarcodeSizeMM));

        }
      }
    }

    /// <summary>
    /// Gets the barcode size in mm.
    /// </summary>
    /// <value>
    /// The barcode size in mm.
    /// </value>
    [AsDefaultIgnore]
    public Size BarcodeSizeMM
    {
      // Converts pixel dimensions to millimetres with the stripe camera resolution. For example,
      // 200 px at 0.05 mm per px gives 10 mm. This throws if hardware settings are not registered.
      get { return new Size(m_BarcodeSize.Width * HardwareSettings.StripeCameraResolutionMM, m_BarcodeSize.Height * HardwareSettings.StripeCameraResolutionMM); }
    }

    /// <summary>
    /// Gets or sets the size of the cell.
    /// </summary>
    /// <value>
    /// The size of the cell.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public double CellSize
    {
      get { return m_CellSize; }
      set
      {
        if (value != m_CellSize)
        {
          m_CellSize = value;
          NotifyPropertyChanged();
          NotifyPropertyChanged(nameof(this.CellSizeMM));
        }
      }
    }

    /// <summary>
    /// Gets the cell size in mm.
    /// </summary>
    /// <value>
    /// The cell size in mm.
    /// </value>
    [AsDefaultIgnore]
    public double CellSizeMM
    {
      get { return m_CellSize * HardwareSettings.StripeCameraResolutionMM; }
    }

    /// <summary>
    /// Gets or sets the size of the aperture.
    /// </summary>
    /// <value>
    /// The size of the aperture.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public double ApertureSize
    {
      get { return m_ApertureSize; }
      set
      {
        if (value != m_ApertureSize)
        {
          m_ApertureSize = value;
          NotifyPropertyChanged();
          NotifyPropertyChanged(nameof(this.ApertureSizeMM));
        }
      }
    }

    /// <summary>
    /// Gets the aperture size in mm.
    /// </summary>
    /// <value>
    /// The aperture size in mm.
    /// </value>
    [AsDefaultIgnore]
    public double ApertureSizeMM
    {
      get { return m_ApertureSize * HardwareSettings.StripeCameraResolutionMM; }
    }

    /// <summary>
    /// Gets or sets the state of detected barcode symbology (1D or 2D).
    /// 1D or linear barcode standards represent encoded information by altering the width
    /// and spacing of parallel lines while a 2D barcode, variously called a matrix code,
    /// consist of dark squares, rectangles or hexagons. 2D symbologies are capable of handling
    /// all of the world's alphabets, including Asian text and Cyrillic, which 1D symbologies are typically unable to do.
    /// 2D symbologies bring structure to the X and Y axes, storing exponentially more data than a 1D linear symbol.
    /// </summary>
    /// <value>
    /// <c>true</c> if BarcodeType is a linear (1D) type; otherwise, <c>false</c>.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public bool Is1DBarcode
    {
      get { return m_Is1DBarcode; }

      set
      {
        if (value != m_Is1DBarcode)
        {
          m_Is1DBarcode = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets the overall grade.
    /// </summary>
    /// <value>
    /// The overall grade.
    /// </value>
    [AsDefaultIgnore]
    public BarcodeGradingAcceptanceLevel OverallGrade
    {
      get
      {
        // With no grading text the grade reads as A and the display string is cleared.
        if (string.IsNullOrWhiteSpace(this.m_DetectedGrading))
        {
          this.OverallGradeString = "";
          return BarcodeGradingAcceptanceLevel.A;
        }

        var grade = this.m_DetectedGrading[0];
        // The getter also writes OverallGradeString, so reading OverallGrade can raise a change
        // notification.
        this.OverallGradeString = grade.ToString();

        switch (grade)
        {
          case 'F':
            {
              return BarcodeGradingAcceptanceLevel.F;
            }

          case 'D':
            {
              return BarcodeGradingAcceptanceLevel.D;
            }

          case 'C':
            {
              return BarcodeGradingAcceptanceLevel.C;
            }

          case 'B':
            {
              return BarcodeGradingAcceptanceLevel.B;
            }

          // Any first character other than F, D, C or B, including 'A', maps to A.
          default:
            {
              return BarcodeGradingAcceptanceLevel.A;
            }
        }
      }
    }

    /// <summary>
    /// Gets or sets the overall grade to show in the UI.
    /// </summary>
    /// <value>
    /// The overall grade string.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public string OverallGradeString
    {
      get
      {
        return this.m_OverallGradeString;
      }

      set
      {
        if (value != this.m_OverallGradeString)
        {
          this.m_OverallGradeString = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [check quiet zone].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [check quiet zone]; otherwise, <c>false</c>.
    /// </value>
    [AuthenticationRequired]
    public bool CheckQuietZone
    {
      get
      {
        return this.m_checkQuietZone;
      }

      set
      {
        if (value != this.m_checkQuietZone)
        {
          this.m_checkQuietZone = value;
          NotifyPropertyChanged();
        }
      }
    }

    #endregion IBarcodeZoneData play back

    /// <summary>
    /// Gets a value indicating whether the barcode is tilted.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the barcode is tilted; otherwise, <c>false</c>.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public bool Tilted
    {
      get { return this.m_tilted; }

      set
      {
        if (value != this.m_tilted)
        {
          this.m_tilted = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets the detected angle [°] of a barcode.
    /// </summary>
    /// <value>
    /// The detected angle [°] of a barcode.
    /// </value>
    [XmlIgnore]
    [AsDefaultIgnore]
    public double DetectedAngle
    {
      get { return this.m_detectedAngle; }

      set
      {
        if (value != this.m_detectedAngle)
        {
          this.m_detectedAngle = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets whether zone is default
    /// </summary>
    [AsDefaultIgnore]
    public bool EqualsDefault
    {
      get { return this.m_equalsDefault; }

      set
      {
        // No change in value: only the suppress flag is reset, so a flag armed by
        // NotifyPropertyChanged cannot leak into a later set.
        if (this.m_equalsDefault == value)
        {
          // just to be safe
          this.m_suppressAssignDefault = false;
          return;
        }

        // Only a false-to-true change from the UI copies this zone's values into the default zone.
        // The flag is set when the change comes from NotifyPropertyChanged, so recomputing the
        // flag never overwrites the default zone's data.
        if (!this.m_equalsDefault & value && ZoneSettings != null && !this.m_suppressAssignDefault)
        {
          this.AssignFromOther(ZoneSettings.DefaultZone as BarcodeZoneData, "EqualsDefault");
        }

        // When suppressed, the computed value is trusted. Otherwise the flag is recomputed after
        // the copy, so it ends true only if the zone really matches the default.
        if (this.m_suppressAssignDefault)
        {
          m_equalsDefault = value;
        }
        else
        {
          m_equalsDefault = ZoneSettings != null && this.GetEqualsDefault();
        }

        this.m_suppressAssignDefault = false;
        NotifyPropertyChanged();
      }
    }

    #region ICalibratable implementation

    /// <summary>
    /// Image correction strategy to apply to the calibratable object.
    /// </summary>
    /// <value>
    /// The image correction.
    /// </value>
    public override TubeContracts.ICalibrationCalculator ImageCorrection
    {
      get { return InspectionFeatureLogic.Calibration.ImageCorrectionControl.Instance; }
    }
    #endregion
    #region IEquatable

    /// <summary>
    /// Compares the public instance properties of this zone with another zone.
    /// </summary>
    /// <param name="other">The zone to compare with.</param>
    /// <returns><c>true</c> if all public instance properties are equal; otherwise, <c>false</c>.</returns>
    public bool Equals(IBarcodeZoneData other)
    {
      // Compares every public instance property of the interface, including the detected results,
      // unlike GetEqualsDefault, which skips AsDefaultIgnore members.
      return Reflection.PublicInstancePropertiesEqual<IBarcodeZoneData>(this, other);
    }

    #endregion IEquatable

    /// <summary>
    /// Assigns the specified source.
    /// </summary>
    /// <param name="src">The source.</param>
    public virtual void Assign(object src)
    {
      // These three members are left out of the bulk copy because they have an order rule:
      // EvaluationLogic must be set before DatabaseConnection is decided.
      src.AssignFromOther(this, "EvaluationLogic", "EqualsDefault", "DatabaseConnection");
      var srcZone = src as BarcodeZoneData;
      if (srcZone != null)
      {
        this.EvaluationLogic = srcZone.EvaluationLogic;
        // A connection is only carried over for Database; any other logic leaves this zone
        // with no connection.
        if (this.EvaluationLogic == VariableDataEvaluationLogic.Database)
        {
          this.DatabaseConnection = srcZone.DatabaseConnection;
        }
        else
        {
          this.DatabaseConnection = null;
        }

        // Only ever sets the flag to true. Assigning from a non-default source does not clear a
        // flag that is already true.
        if (this.GetEqualsDefault())
        {
          this.m_equalsDefault = true;
          this.NotifyPropertyChanged(nameof(this.EqualsDefault));
        }
      }
    }

    /// <summary>
    /// Checks whether the zone is the default or not.
    /// </summary>
    public void CheckIsDefault()
    {
      this.EqualsDefault = this.GetEqualsDefault();
    }

    /// <summary>
    /// NotifyPropertyChanged - evaluate IsDefault as well
    /// </summary>
    /// <param name="propertyName">Name of the property</param>
    protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      base.NotifyPropertyChanged(propertyName);
      // Stops the recursion, because setting EqualsDefault raises this same notification.
      if (propertyName == "EqualsDefault")
      {
        return;
      }

      // Marks the upcoming EqualsDefault set as a recomputation, so it does not copy the default
      // zone back over the property that just changed.
      this.m_suppressAssignDefault = true;
      if (this.ZoneSettings == null)
      {
        this.EqualsDefault = false;
        this.m_suppressAssignDefault = false;
        return;
      }

      CheckIsDefault();
    }

    private bool GetEqualsDefault()
    {
      if (this.ZoneSettings == null)
      {
        return false;
      }

      // Results and other fields marked AsDefaultIgnore are skipped, so a zone still matches the
      // default after grading data arrives.
      var result = Reflection.PublicInstancePropertiesEqual<BarcodeZoneData, AsDefaultIgnoreAttribute>(this, this.ZoneSettings.DefaultZone as BarcodeZoneData);
      if (result && this.EvaluationLogic == VariableDataEvaluationLogic.Database)
      {
        // For Database the connections are compared as well; two zones that differ only in
        // their connection are not default.
        result = Reflection.PublicInstancePropertiesEqual
          (this.DatabaseConnection, ((IVariableDataZoneData)this.ZoneSettings.DefaultZone).DatabaseConnection);
      }

      return result;
    }

    private static IHardwareSettings HardwareSettings { get { return ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings; } }

  }
}
