/*=============================================================================
 *
 * Description: Manages number recognition zones.
*   A number recognition zone is described by font and font size, which determine 
*   the character alphabet, and the expected length of the numbers which determines 
*   the number of digits the number consists of; for instance 000 has length 3, 
*   000000.00 has length 9.
 * 
 *============================================================================*/
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using TubeContracts;
using TubeContracts.Attributes;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.OCR;
using JalbeNix.InspectionFeatureLogic.Calibration;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.NumberRecognition.Logic;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.NumberRecognition.Configuration
{
  /// <summary>Zone settings</summary>
  public class NumberRecognitionZoneData :
    VariableDataZoneData,
    INumberRecognitionZoneData,
    ICalibratableZone,
    IEquatable<NumberRecognitionZoneData>,
    ICanChange,
    ICustomDeserializable
  {
    /// <summary>
    /// The base constructor gets isDefault, and then, whenever the zone settings service resolves,
    /// the default zone's values are copied in through Assign, so a new zone starts out as a copy
    /// of the default zone.
    /// </summary>
    public NumberRecognitionZoneData(bool isDefault)
          : base(isDefault)
    {
      if (ZoneSettings != null)
      {
        Assign(ZoneSettings.DefaultZone);
      }
    }

    public NumberRecognitionZoneData() : this(false) { }
    #region INumberRecognitionZone

    public string Font
    {
      get { return m_font; }
      set
      {
        if (m_font != value)
        {
          m_font = value;
          NotifyPropertyChanged(nameof(Font));
        }
      }
    }

    /// <summary>font size</summary>
    public int FontSize
    {
      get { return m_fontSize; }
      set
      {
        // The font size has a floor of 6: setting 4 stores 6. The comparison uses the clamped
        // value, so setting 4 when the size is already 6 raises no notification.
        value = Math.Max(6, value);
        if (m_fontSize != value)
        {
          m_fontSize = value;
          NotifyPropertyChanged(nameof(FontSize));
        }
      }
    }


    public virtual string FontCharacters
    {
      get { return m_fontCharacters; }

      set
      {
        if (value != m_fontCharacters)
        {
          m_fontCharacters = value;
          NotifyPropertyChanged(nameof(FontCharacters));
        }
      }
    }

    public bool UseCustomSetup
    {
      get { return m_useCustomSetup; }
      set
      {
        if (value != m_useCustomSetup)
        {
          m_useCustomSetup = value;
          NotifyPropertyChanged("UseCustomSetup");
        }
      }
    }

    [AsDefaultIgnore]
    public string CustomConfigurationFile
    {
      get { return m_customConfigurationFile; }
      set
      {
        if (value != m_customConfigurationFile)
        {
          m_customConfigurationFile = value;
          NotifyPropertyChanged("CustomConfigurationFile");
        }
      }
    }
    public double AspectRatioMinimum
    {

      get { return m_AspectRatioMinimum; }
      set
      {
        // Both limits are clamped to 0.5..2.0, and a value that would cross the other limit is
        // dropped silently, so minimum <= maximum always holds. Setting minimum 1.2 while maximum
        // is 1.1 leaves minimum unchanged, so raise maximum first. A load sets minimum before
        // maximum, so there the stored minimum is taken as it is.
        value = AuxMath.LimitValue(value, 0.5, 2.0);
        if (value != m_AspectRatioMinimum && (value <= m_AspectRatioMaximum || m_isDeserializing))
        {
          m_AspectRatioMinimum = value;
          NotifyPropertyChanged("AspectRatioMinimum");
        }
      }
    }

    public double AspectRatioMaximum
    {
      get { return m_AspectRatioMaximum; }
      set
      {
        // The maximum is clamped to 0.5..2.0 just like the minimum, and a value below the current
        // minimum is dropped. With minimum 0.9, setting 0.8 leaves the maximum unchanged. Unlike
        // the minimum, there is no exemption while deserializing.
        value = AuxMath.LimitValue(value, 0.5, 2.0);
        if (value != m_AspectRatioMaximum && value >= m_AspectRatioMinimum)
        {
          m_AspectRatioMaximum = value;
          NotifyPropertyChanged("AspectRatioMaximum");
        }
      }
    }

    /// <summary> The detected length of numbers in the center of the zone. Minimum 1.</summary>
    [AsDefaultIgnore]
    public int DetectedLength
    {
      get { return m_detectedLength; }
      set
      {
        // Zero and negative inputs are stored as 1, so the length always counts at least one
        // digit.
        var usedValue = Math.Max(1, value);
        if (usedValue!= m_detectedLength)
        {
          m_detectedLength = usedValue;
          NotifyPropertyChanged(nameof(DetectedLength));
        }
      }
    }
    #endregion // INumberRecognitionZone

    /// <summary>
    /// Represents the zone settings, resolved lazily from the settings service.
    /// </summary>
    protected NumberRecognitionZoneSettings ZoneSettings
    {
      get
      {
        // The settings are looked up on first access and then cached. While the service returns
        // null, the lookup is repeated on every access, which is why callers here check
        // ZoneSettings for null.
        return m_ZoneSettings ??
          (m_ZoneSettings = ServiceExtensions.Settings[SettingsType.NumberRecognitionZones]
          as NumberRecognitionZoneSettings);
      }
    }
    private NumberRecognitionZoneSettings m_ZoneSettings
      = ServiceExtensions.Settings[SettingsType.NumberRecognition]
      as NumberRecognitionZoneSettings;

    #region Fields

    private string m_font;
    private int m_fontSize = 12;
    private string m_fontCharacters = "0123456789";
    private double m_AspectRatioMinimum = 0.9;
    private double m_AspectRatioMaximum = 1.1;

    /// <summary>The detected length of numbers in the center of the zone.</summary>
    private int m_detectedLength = 1;
    #endregion

    /// <summary>
    /// The result is not serialized and is not part of the default comparison. It holds
    /// ZoneObject.AutoFontSizeDetectionResultInvalid until a detection result is assigned.
    /// </summary>
    [XmlIgnore, AsDefaultIgnore]
    public (double Scale, double Height, double Aspect)
      Score
    {
      get; set;
    } = ZoneObject.AutoFontSizeDetectionResultInvalid;

    public override ICalibrationCalculator ImageCorrection
    {
      get { return ImageCorrectionControl.Instance; }
    }


    /// <summary>
    /// This value is only read from stored data. HandleObsoleteSettings turns it into a Font name
    /// and then clears it. The null DefaultValue lets XmlSerializer leave it out of written data
    /// once it is cleared.
    /// </summary>
    [Obsolete]
    [DefaultValue(null), AsDefaultIgnore]
    public int? FontIndex
    { get; set; }

    /// <summary>
    /// This fixed list maps a stored FontIndex to a font name. It does not depend on the operator's
    /// UserVisibleFonts, so a stored index resolves the same way whatever fonts are currently
    /// visible.
    /// </summary>
    private List<string> m_originalFonts = new List<string> { "Arial", "Franklin Gothic Medium", "Garamond", "Georgia", "Impact", "Lucida Sans Unicode", "Tahoma", "Times New Roman", "Verdana" };
    #region IEquatable
    /// <summary>
    /// Compares every public instance property by reflection, including the ones that
    /// GetEqualsDefault skips because they carry AsDefaultIgnore.
    /// </summary>
    public bool Equals(NumberRecognitionZoneData other)
    {
      return AuxiliaryFunctions.Reflection.PublicInstancePropertiesEqual(this, other);
    }


    [AsDefaultIgnore]
    public bool EqualsDefault
    {
      get { return m_equalsDefault; }
      set
      {
        // Setting the current value only clears the suppression flag. If the flag goes from false
        // to true and suppression is off, as for a direct user toggle, the default zone's values
        // are first copied over this zone's values. When suppressed, the given value is stored as
        // it is. Otherwise the flag is recomputed, so setting true without ZoneSettings ends up
        // false.
        if (m_equalsDefault == value)
        {
          m_suppressAssignDefault = false;
          return;
        }
        if (!m_equalsDefault && value && ZoneSettings != null && !m_suppressAssignDefault)
        {
          AuxiliaryFunctions.Reflection.AssignFromOther(this, ZoneSettings.DefaultZone as NumberRecognitionZoneData, nameof(EqualsDefault));
        }
        if (m_suppressAssignDefault)
        {
          m_equalsDefault = value;
        }
        else
        {
          m_equalsDefault = ZoneSettings != null && GetEqualsDefault();
        }
        m_suppressAssignDefault = false;
        NotifyPropertyChanged(nameof(EqualsDefault));
      }
    }
    #endregion IEquatable
    private bool m_equalsDefault;
    private bool m_suppressAssignDefault;
    private bool m_isDeserializing;
    /// <summary>
    /// The deserializer sets this flag, so AspectRatioMinimum can be loaded before
    /// AspectRatioMaximum without being dropped.
    /// </summary>
    bool ICustomDeserializable.IsDeserializing { get { return m_isDeserializing; } set { m_isDeserializing = value; } }
    private bool m_useCustomSetup;
    private string m_customConfigurationFile;
    #region IAssignable
    public virtual void Assign(object src)
    {
      // The reflective copy skips EvaluationLogic, EqualsDefault and DatabaseConnection. Those are
      // handled below in order: the logic first, then the connection, which is kept only when the
      // logic is Database and is otherwise cleared to null.
      AuxiliaryFunctions.Reflection.AssignFromOther(src, this, nameof(EvaluationLogic), nameof(EqualsDefault), nameof(DatabaseConnection));

      var typedSrc = src as NumberRecognitionZoneData;
      if (typedSrc != null)
      {

        // The generic copy sets minimum before maximum; set minimum again now that maximum is copied.
        AspectRatioMinimum = typedSrc.AspectRatioMinimum;
        EvaluationLogic = typedSrc.EvaluationLogic;
        if (EvaluationLogic == VariableDataEvaluationLogic.Database)
        {
          DatabaseConnection = typedSrc.DatabaseConnection;
        }
        else
        {
          DatabaseConnection = null;
        }
        // The field is set directly, bypassing the EqualsDefault setter, so no copy from the
        // default zone is triggered. The notification raised afterwards makes
        // NotifyPropertyChanged return early.
        if (GetEqualsDefault())
        {
          m_equalsDefault = true;
          NotifyPropertyChanged(nameof(EqualsDefault));
        }
        // Maps a legacy FontIndex from the source into a Font name after the main copy is done.
        HandleObsoleteSettings(typedSrc);
      }
    }
    #endregion // IAssignable

    /// <summary>
    /// Goes through the EqualsDefault setter with the freshly computed equality. If this flips the
    /// flag to true, the setter copies default values, but they already match.
    /// </summary>
    public void CheckIsDefault()
    {
      EqualsDefault = GetEqualsDefault();
    }

    #region ICanChange
    public bool CanChangeMember([CallerMemberName]string propertyName = "") { return true; }
    #endregion

    #region INotifyPropertyChanged

    /// <summary>
    /// After any property change other than EqualsDefault, checks again whether the zone matches
    /// the default. Suppression is set first, so the EqualsDefault setter stores the computed
    /// result instead of copying the default over the change just made. The early return for
    /// EqualsDefault stops this from recursing. Without ZoneSettings, the flag is forced to false.
    /// </summary>
    protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      base.NotifyPropertyChanged(propertyName);
      if (propertyName == nameof(EqualsDefault))
      {
        return;
      }
      m_suppressAssignDefault = true;
      if (ZoneSettings == null)
      {
        EqualsDefault = false;
        m_suppressAssignDefault = false;
        return;
      }
      CheckIsDefault();
    }
    #endregion

    private bool GetEqualsDefault()
    {
      if (ZoneSettings == null)
      {
        return false;
      }
      // Properties marked AsDefaultIgnore, such as CustomConfigurationFile, DetectedLength, Score
      // and FontIndex, are excluded. The database connection is compared only under Database
      // logic, which matches how Assign copies it.
      var result = AuxiliaryFunctions.Reflection.PublicInstancePropertiesEqual<NumberRecognitionZoneData, AsDefaultIgnoreAttribute>(this, ZoneSettings.DefaultZone as NumberRecognitionZoneData);
      if (result && this.EvaluationLogic == VariableDataEvaluationLogic.Database)
      {
        result = AuxiliaryFunctions.Reflection.PublicInstancePropertiesEqual(this.DatabaseConnection, ZoneSettings.DefaultZone.DatabaseConnection);
      }
      return result;
    }

    private void HandleObsoleteSettings(INumberRecognitionZoneData source)
    {
      var typedSrc = source as NumberRecognitionZoneData;
      if (typedSrc != null)
      {
        FontIndex = typedSrc.FontIndex;
        if (FontIndex.HasValue)
        {
          // An out-of-range index falls back to 0. For example, index 12 with 9 fonts gives
          // "Arial", while index 3 gives "Georgia". The index is then cleared so it is not written
          // again.
          if (FontIndex < 0 || FontIndex >= m_originalFonts.Count)
            FontIndex = 0;
          Font = m_originalFonts[FontIndex.Value];
          FontIndex = null;
        }
      }
    }

  } // NumberRecognitionZoneData

}
