namespace JalbeNix.Barcode.Configuration
{
  using AuxiliaryFunctions;
  using JalbeNix.ServiceRegistry;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using TubeContracts;
  using TubeContracts.Configuration;
  using TubeContracts.Inspection.Features.Barcode;
  using TubeContracts.IO;

  /// <inheritdoc cref="IBarcodeZoneSettings" />
  [StoreIn(StoreIn.Job)]
  public class BarcodeZoneSettings : IInitializableSettings, IBarcodeZoneSettings
  {
    /// <summary>
    /// Singleton accessor
    /// </summary>
    public static BarcodeZoneSettings Instance
    {
      get
      {
        return ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;
      }
    }

    /// <summary>
    /// True if some or all of the candidate zones have changed, otherwise false.
    /// </summary>
    private bool m_ZonesChanged;

    /// <summary>
    /// Gets a list of all barcode zone settings
    /// </summary>
    /// <value>
    /// The zone settings list.
    /// </value>
    [Browsable(false)]
    public List<IBarcodeZoneData> Zones
    {
      get
      {
        return this.m_Zones;
      }

      set
      {
        // Null counts as a change and is replaced by an empty list, so Zones is never null after
        // this setter runs.
        if (ZonesHaveChanged(value))
        {
          if (value == null)
          {
            value = new List<IBarcodeZoneData>();
          }

          // The handler is moved from the old items to the new list, so edits to discarded zones
          // no longer set the changed flag.
          Unsubscribe(m_Zones);
          this.m_Zones = value;
          Subscribe(m_Zones);
          // A notification is raised when the list differs, or when an item in the same list was
          // edited since the last set. Assigning the unchanged list is how pending item edits get
          // announced.
          m_ZonesChanged = false;
          NotifyPropertyChange();
        }
        else if (m_ZonesChanged)
        {
          m_ZonesChanged = false;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Subscribes to Settings items
    /// </summary>
    /// <param name="items">Item(s) to subscribe to</param> 
    private void Subscribe(IEnumerable<INotifyPropertyChanged> items)
    {
      // Each item must implement INotifyPropertyChanged; the cast in foreach throws on any item
      // that does not.
      foreach (INotifyPropertyChanged item in items)
      {
        item.PropertyChanged += OnZoneDateChanged;
      }
    }

    /// <summary>
    /// Unsubscribes to Settings items
    /// </summary>
    /// <param name="items">Item(s) to unsubscribe to</param> 
    private void Unsubscribe(IEnumerable<INotifyPropertyChanged> items)
    {
      foreach (INotifyPropertyChanged item in items)
      {
        item.PropertyChanged -= OnZoneDateChanged;
      }
    }

    /// <summary>
    /// Event handler for changes in settings from UI source
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event description</param>
    private void OnZoneDateChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only records that an item changed. The notification is deferred until the next Zones
      // assignment.
      m_ZonesChanged = true;
    }

    /// <summary>
    /// Event for updating UI and reporting property changes
    /// </summary>
    [field: NonSerialized]
#pragma warning disable VSTHRD044 // Change the visibility of this type, or apply the EventDelegateTypeAttribute to it.
    public event PropertyChangedEventHandler PropertyChanged
#pragma warning restore VSTHRD044 // Change the visibility of this type, or apply the EventDelegateTypeAttribute to it.
    = (sender, args) =>
      {
        ////No Op - sacrificial function to prevent endless checks on notification
      };

    /// <summary>
    /// Notifies the property change.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Determines whether [has zones changed] [the specified barcode zones].
    /// </summary>
    /// <param name="zones">Candidate barcode zones</param>
    /// <returns>
    /// <c>true</c> if [has zones changed] [the specified barcode zones]; otherwise, <c>false</c>.
    /// </returns>
    private bool ZonesHaveChanged(List<IBarcodeZoneData> zones)
    {
      if (Zones == null && zones == null)
      {
        return false;
      }

      if (Zones == null && zones != null)
      {
        return true;
      }

      if (Zones != null && zones == null)
      {
        return true;
      }

      // Counts differ, so the lists differ; the item-wise loop below assumes equal lengths.
      if (zones.Count != this.Zones.Count)
      {
        return true;
      }

      for (int i = 0, max = zones.Count; i < max; i++)
      {
        // Items are compared in order, so the same zones in a different order count as a change. A
        // current item that is not a BarcodeZoneData makes the `as` cast yield null and this call
        // throws.
        if (!(this.Zones[i] as BarcodeZoneData).Equals(zones[i] as BarcodeZoneData))
        {
          return true;
        }
      }

      return false;
    }

    #region IDataZoneSettings implementation
    /// <summary>
    /// Gets the settings types.
    /// </summary>
    /// <value>
    /// The settings types.
    /// </value>
    public IEnumerable<SettingsType> Types
    {
      get { return new[] { SettingsType.BarcodeZones }; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="BarcodeZoneSettings"/> is initialized.
    /// </summary>
    /// <value>
    ///   <c>true</c> if initialized; otherwise, <c>false</c>.
    /// </value>
    public bool Initialized
    {
      // Reports ready only once the Barcode settings are registered; this type's own state
      // is not checked.
      get { return ServiceExtensions.Settings[SettingsType.Barcode] != null; }
    }

    #endregion IDataZoneSettings implementation

    /// <summary>
    /// Gets or sets the default barcode zone.
    /// </summary>
    /// <value>
    /// The default barcode zone.
    /// </value>
    [Browsable(false)]
    public IBarcodeZoneData DefaultZone
    {
      get { return this.m_DefaultZone; }
      set
      {
        // A non-null value is copied into the existing default instance, so references already
        // handed out stay valid. Null resets to a fresh default zone.
        if (value != null)
        {
          this.m_DefaultZone.Assign(value);
        }
        else
        {
          this.m_DefaultZone = new BarcodeZoneData(true);
        }
      }
    }

    /// <summary>
    /// Backing store for zone settings
    /// </summary>
    private List<IBarcodeZoneData> m_Zones = new List<IBarcodeZoneData>();

    /// <summary>
    /// Backing store for the default settings
    /// </summary>
    /// 
    private IBarcodeZoneData m_DefaultZone = new BarcodeZoneData(true);

    #region IInitializableSettings Members

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Initialize()
    {
      ////noop
    }

    #endregion

    #region ICloneable Members

    /// <summary>
    /// Clone - prefer to use clone to copy settings rather than add the previous
    /// settings sets together with a single settings copy, otherwise collection
    /// with "pointers"/references to the single, melded settings may be created.
    /// </summary>
    /// <return>
    /// Returns clone of this object
    /// </return>
    public object Clone()
    {
      // Copies into a separate type whose Zones setter makes new BarcodeZoneData instances, so the
      // clone shares no zone objects with this instance.
      var clone = new BarcodeZoneSettingsClone();

      this.AssignFromOther(clone);

      return clone;
    }
    #endregion

    /// <summary>
    /// Nested type for clone object
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private class BarcodeZoneSettingsClone : BaseSettingsClone, IBarcodeZoneSettings
    {
      /// <summary>
      /// Backing store for zone list
      /// </summary>
      private List<IBarcodeZoneData> m_barcodeZones = new List<IBarcodeZoneData>();

      /// <summary>
      /// Gets or sets the zones.
      /// </summary>
      /// <value>
      /// The zones.
      /// </value>
      public List<IBarcodeZoneData> Zones
      {
        get
        {
          return this.m_barcodeZones;
        }

        set
        {
          // Clears the existing list and refills it, instead of replacing it. A null value throws
          // in the loop after the list has already been emptied.
          this.m_barcodeZones.Clear();

          foreach (var val in value)
          {
            // Each new zone first takes the registered default in its constructor, then Assign
            // overwrites it with the source zone's values.
            var newItem = new BarcodeZoneData();
            newItem.Assign(val);
            this.m_barcodeZones.Add(newItem);
          }
        }
      }
    }
  }
}
