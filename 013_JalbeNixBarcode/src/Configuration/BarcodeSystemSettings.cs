using JalbeNix.InspectionFeatureLogic.Configuration;

namespace JalbeNix.Barcode.Configuration
{
  using System.Collections.Generic;
  using System.Text;
  using AuxiliaryFunctions.Convert;
  using JalbeNix.ServiceRegistry;
  using System.ComponentModel;
  using System.Xml.Serialization;
  using TubeContracts.Configuration;
  using TubeContracts.Enums;
  using TubeContracts.IO;

  /// <summary>
  /// Implements settings, which apply to the Barcode
  /// and are the same for all lanes
  /// </summary>
  [StoreIn(StoreIn.Job)]
  public class BarcodeSystemSettings : InspectionFeatureSettingsBase, IBarcodeSystemSettings
  {
    private int m_readTimeout_ms = 50;

    private BarcodeDetectionSpeed m_detectionSpeed = BarcodeDetectionSpeed.Medium;

    private bool m_autoDetectBarcodeType = true;

    private bool m_autoDetectTiltedCodes = false;

    private BarcodeGradingResultsReportingMethod m_barcodeGradingResultsReportingMethod =
      BarcodeGradingResultsReportingMethod.LOWEST;

    private int m_searchAngleToleranceDegrees = 5;

    private double m_maximumAngleToAllowGrading = 5;

    private bool m_showAngle = false;

    /// <summary>
    /// Each character switches one 1D grade on ("1") or off (anything else), by position. The index
    /// passed to Get1DGradeIsEnabled and SetGradeIsEnabled must be below the string length, here 0
    /// to 7.
    /// </summary>
    private string m_enableIndividualGrade1D = "11111111";

    /// <summary>
    /// Same rule as the 1D mask but with nine positions, so valid 2D grade indexes are 0 to 8.
    /// </summary>
    private string m_enableIndividualGrade2D = "111111111";

    private bool m_enableCheckPosition = false;

    private bool m_enableImprovedRecognition = true;

    private bool m_CanChangeDetailSettings = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="BarcodeSystemSettings"/> class.
    /// </summary>
    public BarcodeSystemSettings() : base(20, "#FF11AA11", 2)
    {
    }

    /// <summary>
    /// Gets or sets the color of the barcode zone.
    /// </summary>
    /// <value>
    /// The color of the barcode zone.
    /// </value>
    [XmlIgnore]
    [Description("The string representation for the color of a barcode zone, like e.g. '#FF00FF00' for green")]
    public System.Windows.Media.Color BarcodeZoneColor
    {
      // The stored ZoneColor string is resolved by name first, so both named colours and hex
      // strings such as "#FF00FF00" give a WPF colour.
      get { return Color.ToWpfColor(Color.ResolveColorFromName(ZoneColor)); }

      // Only the hex string is persisted; this property is XmlIgnore, so ZoneColor is what
      // survives serialization.
      set { ZoneColor = Color.ToHexString(value); }
    }

    /// <summary>
    /// Gets or sets the color of the selected barcode zone.
    /// </summary>
    /// <value>
    /// The color of the selected barcode zone.
    /// </value>
    [XmlIgnore]
    [Description("The string representation for the color of a selected barcode zone, like e.g. '#FF00FF00' for green")]
    public System.Windows.Media.Color BarcodeZoneColorSelected
    {
      // Mirrors BarcodeZoneColor for the selected-zone colour; the persisted form is
      // ZoneColorSelectedZone.
      get { return Color.ToWpfColor(Color.ResolveColorFromName(ZoneColorSelectedZone)); }

      set { ZoneColorSelectedZone = Color.ToHexString(value); }
    }

    /// <summary>
    /// Gets or sets the read timeout in milliseconds.
    /// </summary>
    /// <value>
    /// The read timeout in milliseconds.
    /// </value>
    [Description("The maximum time allowed for decoding the barcode in milliseconds.\n" +
                 "if the barcode detection was not completed in time, a timeout error will be generated.")]
    public int ReadTimeout_ms
    {
      get { return m_readTimeout_ms; }

      set
      {
        // Every setter in this class compares before assigning, so writing the same value raises
        // no change notification.
        if (value != m_readTimeout_ms)
        {
          m_readTimeout_ms = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the detection speed.
    /// </summary>
    /// <value>
    /// The detection speed.
    /// </value>
    [Description("Allows to set different speed levels from very low (most robust) to very fast (least robust) for barcode detection.")]
    public BarcodeDetectionSpeed DetectionSpeed
    {
      get { return m_detectionSpeed; }

      set
      {
        if (value != m_detectionSpeed)
        {
          m_detectionSpeed = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the search angle tolerance in degrees.
    /// </summary>
    /// <value>
    /// The search angle tolerance in degrees.
    /// </value>
    [Description("The maximum angle in degrees, the image processing routine will be able to detect a barcode reliably.")]
    public int SearchAngleToleranceDegrees
    {
      get { return m_searchAngleToleranceDegrees; }
      set
      {
        if (value != m_searchAngleToleranceDegrees)
        {
          m_searchAngleToleranceDegrees = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the maximum angle to allow grading.
    /// </summary>
    /// <value>
    /// The maximum angle to allow grading.
    /// </value>
    [Description("Grading will be disabled, if the detected angle of a barcode exceeds 'MaximumAngleToAllowGrading'.")]
    public double MaximumAngleToAllowGrading
    {
      get { return m_maximumAngleToAllowGrading; }

      set
      {
        // Exact double comparison; a value that differs only by rounding still counts as a change
        // and notifies.
        if (value != m_maximumAngleToAllowGrading)
        {
          m_maximumAngleToAllowGrading = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show angle].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show angle]; otherwise, <c>false</c>.
    /// </value>
    [Description("Show the current angle inside the image label in the barcode editor.")]
    public bool ShowAngle
    {
      get { return m_showAngle; }

      set
      {
        if (value != m_showAngle)
        {
          m_showAngle = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [automatic detect barcode type].
    /// </summary>
    /// <value>
    /// <c>true</c> if [automatic detect barcode type]; otherwise, <c>false</c>.
    /// </value>
    [Description("If enabled, the type of a barcode will be detected automatically.")]
    public bool AutoDetectBarcodeType
    {
      get { return m_autoDetectBarcodeType; }

      set
      {
        if (value != m_autoDetectBarcodeType)
        {
          m_autoDetectBarcodeType = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [automatic detect tilted codes].
    /// </summary>
    /// <value>
    /// <c>true</c> if [automatic detect tilted codes]; otherwise, <c>false</c>.
    /// </value>
    [Description("If enabled, tilted codes will also be considered during auto barcode type detection.")]
    public bool AutoDetectTiltedCodes
    {
      get { return m_autoDetectTiltedCodes; }
      set
      {
        if (value != m_autoDetectTiltedCodes)
        {
          m_autoDetectTiltedCodes = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the barcode grading results reporting method.
    /// </summary>
    /// <value>
    /// The barcode grading results reporting method.
    /// </value>
    [Description("Defines how the overall grading result, used for error indication, is determined from the individual grades.")]
    public BarcodeGradingResultsReportingMethod BarcodeGradingResultsReportingMethod
    {
      get { return m_barcodeGradingResultsReportingMethod; }
      set
      {
        if (value != m_barcodeGradingResultsReportingMethod)
        {
          m_barcodeGradingResultsReportingMethod = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the enable individual grade 1D.
    /// </summary>
    /// <value>
    /// The enable individual grade 1D.
    /// </value>
    [Description("For 1D barcodes, enable/disable inclusion of each individual grades for calculating the overall grade. Value 0 will disable the corresponding grade.")]
    public string EnableIndividualGrade1D
    {
      get { return m_enableIndividualGrade1D; }
      set
      {
        if (value != m_enableIndividualGrade1D)
        {
          m_enableIndividualGrade1D = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the enable individual grade 2D.
    /// </summary>
    /// <value>
    /// The enable individual grade 2D.
    /// </value>
    [Description("For 2D barcodes, enable/disable inclusion of each individual grades for calculating the overall grade. Value 0 will disable the corresponding grade.")]
    public string EnableIndividualGrade2D
    {
      get { return m_enableIndividualGrade2D; }
      set
      {
        if (value != m_enableIndividualGrade2D)
        {
          m_enableIndividualGrade2D = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [enable check position].
    /// </summary>
    /// <value>
    /// <c>true</c> if [enable check position]; otherwise, <c>false</c>.
    /// </value>
    [Description("Enables checking of barcode position using its detected bounding box.")]
    public bool EnableCheckPosition
    {
      get { return m_enableCheckPosition; }
      set
      {
        if (value != m_enableCheckPosition)
        {
          m_enableCheckPosition = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [enable improved recognition].
    /// </summary>
    /// <value>
    /// <c>true</c> if [enable improved recognition]; otherwise, <c>false</c>.
    /// </value>
    [Description("Enables improved recognition algorithms. This parameter is useful for deformed or low contrast barcodes. By enabling this parameter the decoding time will be increased.")]
    public bool EnableImprovedRecognition
    {
      get { return m_enableImprovedRecognition; }

      set
      {
        if (value != m_enableImprovedRecognition)
        {
          m_enableImprovedRecognition = value;
          NotifyPropertyChange();
        }
      }
    }

    #region ISettings implementation

    /// <summary>
    /// Gets the settings types.
    /// </summary>
    /// <value>
    /// The settings types.
    /// </value>
    public override IEnumerable<SettingsType> Types
    {
      // Marks this object as the Barcode settings type when the settings service looks it up.
      get { return new[] { SettingsType.Barcode }; }
    }

    /// <summary>
    /// Gets the CSV tag.
    /// </summary>
    /// <value>
    /// The CSV tag.
    /// </value>
    public override string CsvTag { get { return "Barcode"; } }

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether user can change detail settings.
    /// </summary>
    /// <value>
    ///   <c>true</c> if user can change detail settings; otherwise, <c>false</c>.
    /// </value>
    [XmlIgnore]
    public bool CanChangeDetailSettings
    {
      get
      {
        return m_CanChangeDetailSettings;
      }

      set
      {
        if (value != m_CanChangeDetailSettings)
        {
          m_CanChangeDetailSettings = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether specific 1D grade is enabled for calculating the overall grade.
    /// </summary>
    /// <param name="index">Which grade to check.</param>
    /// <returns><c>true</c> if grade is enabled; otherwise, <c>false</c>.
    /// </returns>
    public bool Get1DGradeIsEnabled(int index)
    {
      // Only the exact character "1" counts as enabled. An index outside the mask length makes
      // Substring throw ArgumentOutOfRangeException instead of returning false.
      return this.EnableIndividualGrade1D.Substring(index, 1) == "1";
    }

    /// <summary>
    /// Gets a value indicating whether specific 2D grade is enabled for calculating the overall grade.
    /// </summary>
    /// <param name="index">Which grade to check.</param>
    /// <returns><c>true</c> if grade is enabled; otherwise, <c>false</c>.
    /// </returns>
    public bool Get2DGradeIsEnabled(int index)
    {
      // Same rule as Get1DGradeIsEnabled, applied to the 2D mask.
      return this.EnableIndividualGrade2D.Substring(index, 1) == "1";
    }

    /// <summary>
    /// Sets whether specific grade should be included for calculating the overall grade.
    /// </summary>
    /// <param name="index">Which grade to configure.</param>
    /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
    /// <param name="is2D">Set this boolean to true for configuring a 2D barcode.</param>
    public void SetGradeIsEnabled(int index, bool isEnabled, bool is2D = false)
    {
      // Edits a copy of the mask and assigns it back through the property, so the setter's change
      // notification still fires. The index must already exist in the mask, or Remove throws.
      var sb = is2D ? new StringBuilder(this.EnableIndividualGrade2D) : new StringBuilder(this.EnableIndividualGrade1D);
      // Remove then Insert replaces one character in place, so the mask length never changes. For
      // example, index 2 disabled on "11111111" gives "11011111".
      sb.Remove(index, 1);
      sb.Insert(index, isEnabled ? "1" : "0");
      // is2D selects which mask is written; it must match the flag used when the copy was taken.
      if (is2D)
      {
        this.EnableIndividualGrade2D = sb.ToString();
        return;
      }
      this.EnableIndividualGrade1D = sb.ToString();
    }
  }
}
