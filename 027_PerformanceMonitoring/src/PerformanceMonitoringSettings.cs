/*
 * Keeps the known measure definitions in a dictionary keyed by name, along with a Recreate flag.
 * GetCounter registers or updates a definition and saves the settings at once. GetMeasureInfo
 * looks definitions up for the view model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using ServiceExtensions = JalbeNix.ServiceRegistry.ServiceExtensions;

namespace PerformanceMonitoring
{
  /// <summary>
  /// Stored with the system settings (SystemStorage, where GetCounter and the service save it).
  /// </summary>
  [StoreIn(StoreIn.System)]
  public class PerformanceMonitoringSettings : NotifyPropertyChanged, ISettings
  {
    public MeasureInfo[] MeasureInfos
    {
      // The array follows the dictionary's enumeration order, not any sort order.
      get { return m_counters.Values.ToArray(); }
      set
      {
        // Assigning the array replaces all entries. Null entries are skipped, and a repeated name
        // makes Dictionary.Add throw.
        m_counters.Clear();
        foreach (var measureInfo in value)
        {
          if (measureInfo != null)
            m_counters.Add(measureInfo.Name, measureInfo);
        }
      }
    }

    [Description("Rebuild performance counters on next start.")]
    public bool Recreate
    {
      get { return m_Recreate; }
      set
      {
        // PropertyChanged is raised only when the value really changes.
        if (value == m_Recreate) return;
        m_Recreate = value;
        NotifyPropertyChange();
      }
    }

    public IEnumerable<SettingsType> Types
    {
      get { yield return SettingsType.PerformanceMonitoring; }
    }

    public MeasureInfo GetCounter(MeasureType type, string name, string unit, double scaling, string help = null,
      string parent = null)
    {
      var val = new MeasureInfo
      { Type = type, Name = name, Unit = unit, Scaling = scaling, Help = help, Parent = parent };

      // When the stored entry equals the new definition, the stored instance is returned and the
      // new object is dropped.
      if (m_counters.ContainsKey(name) && val.Equals(m_counters[name]))
        return m_counters[name];

      // A new or changed definition overwrites the entry, sets Recreate, and saves the settings to
      // system storage right away.
      m_counters[name] = val;
      Recreate = true;
      Storage.SystemStorage.Save(this);
      return val;
    }
    public MeasureInfo GetMeasureInfo(string name)
    {
      // Unknown names give null, and StoreIndices skips those readers.
      if (!m_counters.ContainsKey(name))
        return null;
      return m_counters[name];
    }

    /// <summary>
    /// Recreate starts as true, so a fresh settings object asks for the counters to be rebuilt.
    /// </summary>
    private bool m_Recreate = true;
    private Dictionary<string, MeasureInfo> m_counters = new Dictionary<string, MeasureInfo>();
    /// <summary>
    /// The storage service is looked up in the registry on each access.
    /// </summary>
    private IStorageService Storage => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
  }
}
