/*=============================================================================
 *
 * Description: Manages settings for character recognition.
 *============================================================================*/
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Inspection.Features.OCR;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.NumberRecognition.Configuration
{

  [StoreIn(StoreIn.Job)]
  public class NumberRecognitionZoneSettings
    : IInitializableSettings, INotifyPropertyChanged, INumberRecognitionZoneSettings, ICloneable
  {
    #region Fields

    public event PropertyChangedEventHandler PropertyChanged = delegate { };
    private INumberRecognitionSystemSettings m_ocrSettings;
    #region INumberRecognitionZoneSettings
    private List<INumberRecognitionZoneData> m_Zones = new List<INumberRecognitionZoneData>();
    /// <summary>
    /// The default zone is created with isDefault true. Its setter copies into this same instance,
    /// so references to it held elsewhere stay valid. Only a null value replaces it with a fresh
    /// instance.
    /// </summary>
    private INumberRecognitionZoneData m_DefaultZone = new NumberRecognitionZoneData(true);
    #endregion // INumberRecognitionZoneSettings

    #endregion

    #region INumberRecognitionZoneSettings

    [Browsable(false)]
    public INumberRecognitionZoneData DefaultZone
    {
      get { return m_DefaultZone; }
      set
      {
        if (value != null)
        {
          m_DefaultZone.Assign(value);
        }
        else
        {
          m_DefaultZone = new NumberRecognitionZoneData(true);
        }
      }
    }

    public List<INumberRecognitionZoneData> Zones
    {
      get { return m_Zones; }
      set
      {
        // The list is replaced only when its content differs, by count or by per-index Equals.
        // Null becomes an empty list. The incoming list itself is stored and re-subscribed. If the
        // content is equal, a single notification is still raised when any subscribed zone has
        // changed since the last one.
        if (ZonesHaveChanged(value))
        {
          if (value == null)
          {
            value = new List<INumberRecognitionZoneData>();
          }
          Unsubscribe(m_Zones);
          m_Zones = value;
          Subscribe(m_Zones);
          m_ZonesChanged = false;
          NotifyPropertyChange(nameof(Zones));
        }
        else
        {
          if (m_ZonesChanged)
          {
            m_ZonesChanged = false;
            NotifyPropertyChange(nameof(Zones));
          }
        }
      }
    }
    #endregion // INumberRecognitionZoneSettings

    #region IAssignable
    public void Assign(object src)
    {
      var typedSrc = src as NumberRecognitionZoneSettings;
      if (typedSrc != null)
      {
        //should be enough to assign these
        DefaultZone = typedSrc.DefaultZone;
        Zones = typedSrc.Zones;
      }
      // Runs even when src is not a NumberRecognitionZoneSettings. It needs Initialize to have set
      // m_ocrSettings first.
      CheckValidFontNames();
    }

    public void CheckValidFontNames()
    {
      var validFontNames = m_ocrSettings.UserVisibleFonts;
      // Any font not in the visible list is replaced by the first visible font. Under the default
      // list, a zone set to "Courier" becomes "Arial". The UserVisibleFonts setter stores defaults
      // in place of a null or empty list, so index 0 exists when the list was set through it.
      if (validFontNames.IndexOf(DefaultZone.Font) == -1)
        DefaultZone.Font = validFontNames[0];
      Zones.ForEach(z => { if (validFontNames.IndexOf(z.Font) == -1) z.Font = validFontNames[0]; });
    }
    #endregion // IAssignable

    #region ICloneable

    /// <summary>
    /// Public properties are copied by reflection into the private clone type. Its Zones setter
    /// builds a new NumberRecognitionZoneData for each source zone, so the clone's zones are
    /// separate objects from the originals.
    /// </summary>
    public object Clone()
    {
      OCRZoneSettingsClone src = new OCRZoneSettingsClone();
      AuxiliaryFunctions.Reflection.AssignFromOther(this, src);
      return src;
    }

    private class OCRZoneSettingsClone : BaseSettingsClone, INumberRecognitionZoneSettings
    {
      private List<INumberRecognitionZoneData> m_barcodeZones = new List<INumberRecognitionZoneData>();

      #region INumberRecognitionZoneSettings
      public List<INumberRecognitionZoneData> Zones
      {
        get { return m_barcodeZones; }
        set
        {
          m_barcodeZones.Clear();
          foreach (INumberRecognitionZoneData src in value)
          {
            NumberRecognitionZoneData bz = new NumberRecognitionZoneData(false);
            bz.Assign(src);
            m_barcodeZones.Add(bz);
          }
        }
      }

      public void CheckValidFontNames()
      {
      }
      #endregion // INumberRecognitionZoneSettings

    }
    #endregion // ICloneable

    #region IInitializable
    /// <summary>
    /// Initialize this service.
    /// </summary>
    public void Initialize()
    {
      // Initialize fills only m_ocrSettings. Initialized also requires the NumberRecognition
      // settings entry to be present.
      if (Initialized)
      {
        return;
      }

      m_ocrSettings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as INumberRecognitionSystemSettings;
    }

    /// <summary>
    /// Determines whether this instance is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool Initialized
    {
      get { return ServiceExtensions.Settings[SettingsType.NumberRecognition] != null && m_ocrSettings != null ; }
    }

    #endregion IInitializable

    #region Methods
    /// <summary>
    /// Zone settings instance.
    /// </summary>
    public static NumberRecognitionZoneSettings Instance
    {
      get { return ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings; }
    }

    #region ISettings
    public IEnumerable<SettingsType> Types
    {
      get { return new[] { SettingsType.NumberRecognitionZones }; }
    }
    #endregion // ISettings
    #endregion Methods
    private void Subscribe(IEnumerable<INotifyPropertyChanged> items)
    {
      foreach (var item in items)
      {
        item.PropertyChanged += OnZoneDateChanged;
      }
    }

    private void Unsubscribe(IEnumerable<INotifyPropertyChanged> items)
    {
      foreach (var item in items)
      {
        item.PropertyChanged -= OnZoneDateChanged;
      }
    }

    private bool m_ZonesChanged = false;
    /// <summary>
    /// A change to any subscribed zone only sets the flag. The Zones setter reads and clears it.
    /// </summary>
    private void OnZoneDateChanged(object sender, PropertyChangedEventArgs e)
    {
      m_ZonesChanged = true;
    }

    private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Zones are compared per index, so the same zones in a different order count as changed. A
    /// change in null state or in count decides the result before any element is compared.
    /// </summary>
    private bool ZonesHaveChanged(List<INumberRecognitionZoneData> zones)
    {
      if (this.Zones == null && zones == null)
      {
        return false;
      }
      else if (this.Zones == null && zones != null)
      {

        return true;
      }
      else if (this.Zones != null && zones == null)
      {
        return true;
      }
      else if (zones.Count != this.Zones.Count)
      {
        return true;
      }
      for (int idx = 0, count = zones.Count; idx < count; ++idx)
      {
        if (!(Zones[idx] as NumberRecognitionZoneData).Equals(zones[idx] as NumberRecognitionZoneData))
        {
          return true;
        }
      }
      return false;
    }

  }// NumberRecognitionZoneSettings
}
