using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using System.Xml.Serialization;
using AuxiliaryFunctions.Extensions;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeResources;
using AuxiliaryFunctions.Convert;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.NumberRecognition.Configuration
{
  /// <summary>
  /// Stored per user, so every product on this station shares these operator-facing font and
  /// display choices.
  /// </summary>
  [StoreInAttribute(StoreIn.Job)]
  public class NumberRecognitionSystemSettings : InspectionFeatureSettingsBase, INumberRecognitionSystemSettings
  {
    /// <summary>
    /// Passes base values 20 and 2 plus a blue zone color; the result string color defaults to lime
    /// by name because OcrResultStringColor is resolved from a name, not a hex string.
    /// </summary>
    public NumberRecognitionSystemSettings()
      : base(20, System.Drawing.Color.Blue.ToHexString(), 2)
    {
      m_ocrResultStringColor = System.Drawing.Color.Lime.Name;
    }

    /// <summary>
    /// Settings types.
    /// </summary>
    public override IEnumerable<SettingsType> Types
    {
      get { return new[] { SettingsType.NumberRecognition }; }
    }


    /// <summary>
    /// Collection of user defined character alphabets that can be used in
    /// addition to the standard alphabets.
    /// </summary>
    public ObservableCollection<CustomAlphabet> CustomAlphabets
    {
      get { return m_CustomAlphabets; }
      set
      {
        // Copies items into the existing collection instead of replacing it, so anyone bound to
        // CustomAlphabets keeps seeing the same instance.
        if ((value != m_CustomAlphabets))
        {
          m_CustomAlphabets.Assign(value);
        }
      }
    }

    /// <summary>
    /// The name of the OCR fonts, that are visible to the operator.
    /// </summary>
    [Description("The ocr fonts that can be selected by the operator.")]
    public List<string> UserVisibleFonts
    {
      get
      {
        return m_userVisibleFonts;
      }
      set
      {
        if (value != m_userVisibleFonts)
        {
          // A null or empty list falls back to the nine default fonts, so FontIndexFromName and
          // CheckValidFontNames always find at least one entry at index 0.
          if (value == null || value.Count == 0)
            m_userVisibleFonts = UserVisibleFontsDefault;
          else
          {
            // Non-empty input is copied element by element; later changes to the caller's list do
            // not reach these settings.
            m_userVisibleFonts.Clear();
            value.ForEach(f => m_userVisibleFonts.Add(f));
          }
          NotifyPropertyChange(nameof(UserVisibleFonts));
        }
      }
    }
    /// <summary>time to read in ms</summary>
    [Description("The maximum time allowed for number recognition in milliseconds.\n" +
    "if the number recognition was not completed in time, a timeout error will be generated.")]
    public int ReadTimeout_ms
    {
      get { return m_readTimeout_ms; }
      set
      {
        if (value != m_readTimeout_ms)
        {
          m_readTimeout_ms = value;
          NotifyPropertyChange(nameof(ReadTimeout_ms));
        }
      }
    }

    /// <summary>recognition speed LOW, MEDIUM or HIGH</summary>
    [Description("The processing speed of the recognition. Please note that a higher speed can have a negative effect on the inspection result.")]
    public NumberRecognitionSpeed RecognitionSpeed
    {
      get { return m_recognitionSpeed; }
      set
      {
        if (value != m_recognitionSpeed)
        {
          m_recognitionSpeed = value;
          NotifyPropertyChange(nameof(RecognitionSpeed));
        }
      }
    }

    /// <summary>if true, displays the result string on top o the image.</summary>
    [Description("If activated, the result of ocr will be displayed on top of the image in the ocr editor.")]
    public bool ShowResultString
    {
      get { return m_showResultString; }
      set
      {
        if (value != m_showResultString)
        {
          m_showResultString = value;
          NotifyPropertyChange(nameof(ShowResultString));
        }
      }
    }

    /// <summary>the color the result of OCR will be displayed in, if <see cref="ShowResultString"/>=true</summary>
    [Description("The color the result of ocr will be displayed on top of the image in the ocr editor, if \'ShowResultString\' is turned on.")]
    public string OcrResultStringColor
    {
      get { return m_ocrResultStringColor; }
      set
      {
        if (value != m_ocrResultStringColor)
        {
          m_ocrResultStringColor = value;
          NotifyPropertyChange(nameof(OcrResultStringColor));
        }
      }
    }
    /// <summary> 
    /// Determines whether it is possible to select custom configuration files.
    /// </summary>
    [Description("If enabled, it is possible to load custom configuration files with character definitions, instead of font based definition.")]
    public bool CanUseCustomSetup
    {
      get { return m_canUseCustomSetup; }
      set
      {
        if (value != m_canUseCustomSetup)
        {
          m_canUseCustomSetup = value;
          NotifyPropertyChange("CanUseCustomSetup");
        }
      }
    }

    /// <summary> 
    /// Determines how long the result string is displayed above the reference 
    /// image. If 0, no blinking appears.
    /// </summary>
    [Description("The time in milliseconds, the result string will be visible on top of the string in the reference image. If set to 0, blinking is turned off.")]
    public int ResultStringBlinkInterval_ms
    {
      get { return m_resultStringBlinkInterval_ms; }
      set
      {
        if (value != m_resultStringBlinkInterval_ms)
        {
          m_resultStringBlinkInterval_ms = value;
          NotifyPropertyChange("ResultStringBlinkInterval_ms");
        }
      }
    }



    [XmlIgnore]
    public System.Windows.Media.Color ResultStringColor
    {
      // Stored as a color name or hex string for XML, exposed as a WPF color for binding; not
      // serialized itself.
      get { return AuxiliaryFunctions.Convert.Color.ResolveColorFromName(OcrResultStringColor).ToWpfColor(); }
      set { OcrResultStringColor = value.ToHexString(); }
    }

    [XmlIgnore]
    public System.Windows.Media.Color NumberRecognitionZoneColor
    {
      get { return AuxiliaryFunctions.Convert.Color.ResolveColorFromName(ZoneColor).ToWpfColor(); }
      // Written back as hex while the getter resolves by name, so the stored text may change form
      // after a round trip.
      set { ZoneColor = value.ToHexString(); }
    }

    [XmlIgnore]
    public System.Windows.Media.Color NumberRecognitionZoneColorSelected
    {
      get { return AuxiliaryFunctions.Convert.Color.ResolveColorFromName(ZoneColorSelectedZone).ToWpfColor(); }
      set { ZoneColorSelectedZone = value.ToHexString(); }
    }

    /// <summary>
    /// Returns a fresh list on each call, so replacing the field with it never shares an instance
    /// between settings objects.
    /// </summary>
    private static List<string> UserVisibleFontsDefault 
    { 
      get 
      { 
        return new List<string> { "Arial", "Franklin Gothic Medium", "Garamond", "Georgia", "Impact", "Lucida Sans Unicode", "Tahoma", "Times New Roman", "Verdana" }; 
      } 
    }

    public override string CsvTag
    {
      get { return "NumberRecognition"; }
    }



    /// <summary>
    /// UserVisibleFonts is excluded from the generic copy and copied by hand afterwards, so the
    /// fallback in its setter does not run here and the field keeps its own instance.
    /// </summary>
    public void AssignAs(object src, StoreIn storeIn)
    {
      this.AssignAs(src, storeIn, nameof(UserVisibleFonts));
      var typedSrc = src as NumberRecognitionSystemSettings;
      if (typedSrc != null)
      {
        m_userVisibleFonts.Clear();
        typedSrc.m_userVisibleFonts.ForEach(x=>m_userVisibleFonts.Add(x));
        // Guarantees at least one custom alphabet entry after assignment, named by the CUSTOM
        // message with an empty character set.
        if(CustomAlphabets.Count==0)
          CustomAlphabets.Add(new CustomAlphabet(UserMessages.CUSTOM,""));
      }
    }

    /// <summary>
    /// Unknown or null names map to index 0, the first visible font, instead of -1.
    /// </summary>
    public int FontIndexFromName(string fontName)
    {
      var index = UserVisibleFonts.IndexOf(fontName);
      if (index != -1)
        return index;
      return 0;
    }
    private List<string> m_userVisibleFonts = new List<string> { "Arial", "Franklin Gothic Medium", "Garamond", "Georgia", "Impact", "Lucida Sans Unicode", "Tahoma", "Times New Roman", "Verdana" };
    private int m_readTimeout_ms = 50;
    /// <summary> number recognition speed</summary>
    private NumberRecognitionSpeed m_recognitionSpeed = NumberRecognitionSpeed.Medium;
    /// <summary> display OCT result on top of the image, default is true</summary>
    private bool m_showResultString = true;
    /// <summary> if <see cref="m_showResultString"/>=true determine in what color the string is displayed</summary>
    private string m_ocrResultStringColor;
    /// <summary> if true, user is allowed to load custom configuration files</summary>
    private bool m_canUseCustomSetup;  
    /// <summary> Blinking time in milliseconds the result string will be 
    /// displayed above the string in the reference image. If 0, no blinking occurs.</summary>
    private int m_resultStringBlinkInterval_ms=500;

    private ObservableCollection<CustomAlphabet> m_CustomAlphabets = new ObservableCollection<CustomAlphabet>();

  }
}
