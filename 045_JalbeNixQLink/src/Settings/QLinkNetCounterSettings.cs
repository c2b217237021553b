/*
 * Holds net counter settings as one slitter and one press column set, and relays their property
 * changes as its own. The column objects are created once and kept. Setters copy incoming values
 * into them, so the handlers attached in Initialize stay attached.
 */
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.Configuration.QLink;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace JalbeNix.QLink.Settings
{
  [StoreIn(StoreIn.System)]
  public class QLinkNetCounterSettings : NotifyPropertyChanged, IInitializableSettings, IQLinkNetCounterSettings
  {

    #region Configuration...
    /// <summary>
    /// Registers the concrete column classes for the interface-typed properties with the custom XML
    /// deserializer, once per type and before any instance exists.
    /// </summary>
    static QLinkNetCounterSettings()
    {
      CustomXmlDeserializer.AddTypeMapping<SlitterColumns>(typeof(ISlitterNetCounterSettings));
      CustomXmlDeserializer.AddTypeMapping<PressColumns>(typeof(IPressNetCounterSettings));
    }

    public QLinkNetCounterSettings()
    {
    }

    #endregion
    #region ISettings
    public IEnumerable<SettingsType> Types
    {
      get
      {
        return new[]{
                  SettingsType.QLinkNetCounter
                };
      }
    }
    #endregion

    #region Attributes
    private IPressNetCounterSettings m_PressColumns = new PressColumns();

    private ISlitterNetCounterSettings m_SlitterColumns = new SlitterColumns();

    public ISlitterNetCounterSettings Slitter
    {
      get
      {
        return m_SlitterColumns;
      }
      set
      {
        // Null is ignored and the existing object keeps its values; AssignFrom raises change
        // events only for members that differ.
        if (value != null)
        {
          m_SlitterColumns.AssignFrom(value);
        }
      }
    }


    public IPressNetCounterSettings Press
    {
      get
      {
        return m_PressColumns;
      }
      set
      {
        if (value != null)
        {
          m_PressColumns.AssignFrom(value);
        }
      }
    }
    #endregion

    public bool Initialized { get; private set;} 


    #region IInitializableSettings...
    /// <summary>
    /// Relays column changes under the column property's own name. The casts rely on the held
    /// column objects implementing INotifyPropertyChanged, and each call attaches the relays again.
    /// </summary>
    public void Initialize()
    {
      ((INotifyPropertyChanged)this.Slitter).PropertyChanged += this.ColumnsChanged;
      ((INotifyPropertyChanged)this.Press).PropertyChanged += this.ColumnsChanged;
      this.Initialized = true;
    }

    #region Methods
    private void ColumnsChanged(object sender, PropertyChangedEventArgs e)
    {
      this.NotifyPropertyChange(e.PropertyName);
    }
    #endregion
    #endregion
  }
}
