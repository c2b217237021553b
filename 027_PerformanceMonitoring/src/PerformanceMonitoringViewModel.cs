/*
 * Builds a tree of available measures from the stored settings plus four CPU counters for the
 * current process. It restores previously visible readers in their stored order, keeps the ordered
 * list of active readers obtained from the service, and relays the service's update event. Toggle,
 * MoveReader and StoreIndices are the entry points used by the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace PerformanceMonitoring
{
  public class PerformanceMonitoringViewModel : System.ComponentModel.INotifyPropertyChanged
  {
    private const string ALL_COUNTERS = "All Counters";

    public PerformanceMonitoringViewModel()
    {
      // Through the weak event manager, the service holds only a weak reference to this handler.
      WeakEventManager<PerformanceMonitoringService, EventArgs>.AddHandler(Service, "ReadersUpdated", OnEvent);
      BuildTree();
    }

    public ObservableCollection<IMeasureReader> Readers { get; set; } = new ObservableCollection<IMeasureReader>();

    /// <summary>
    /// The property is static, so every instance shares the tree and each construction replaces it.
    /// </summary>
    public static MeasureItem AvailableReaders { get; set; }

    public event System.Action ReadersUpdated = delegate { };
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

    public void BuildTree()
    {
      // The list is a copy because AddChildren removes the entries it places.
      var list = new List<MeasureInfo>(Settings.MeasureInfos);
      AvailableReaders = new MeasureItem(new MeasureInfo { Name = ALL_COUNTERS }, false);

      AddChildren(AvailableReaders, list);
      // Entries whose Parent matches no placed item are added flat under the root.
      foreach (var measureInfo in list)
        AvailableReaders.Items.Add(new MeasureItem(measureInfo));

      AddSystemReaders();

      // Entries with VisibleIndex >= 0 are toggled in ascending order, and Toggle(-1) appends,
      // which reproduces the saved order.
      foreach (var visibleMeasure in Settings.MeasureInfos.Where(x => x.VisibleIndex >= 0)
        .OrderBy(x => x.VisibleIndex))
      {
        Toggle(-1, visibleMeasure.Name);
      }
    }

    private void AddSystemReaders()
    {
      var proc = Process.GetCurrentProcess().ProcessName;
      AvailableReaders.Items.Add(new MeasureItem(new MeasureInfo
      {
        Name = "% Processor Time",
        Help = "% Processor Time (_Total)",
        Scaling = 1,
        Type = MeasureType.AverageCount,
        Unit = "%",
        Color = System.Drawing.Color.Black
      }, true, "Processor", "_Total", "Cpu Usage Total (%)"));
      AvailableReaders.Items.Add(new MeasureItem(new MeasureInfo
      {
        Name = "% Processor Time",
        Help = "% Processor Time (" + proc + ")",
        Scaling = 1 / (double)Environment.ProcessorCount,
        Type = MeasureType.AverageCount,
        Unit = "%",
        Color = System.Drawing.Color.DarkGray
      }, true, "Process", proc, "Cpu Usage " + proc + " (%)"));
      AvailableReaders.Items.Add(new MeasureItem(new MeasureInfo
      {
        Name = "% User Time",
        Help = "% User Time (" + proc + ")",
        Scaling = 1 / (double)Environment.ProcessorCount,
        Type = MeasureType.AverageCount,
        Unit = "%",
        Color = System.Drawing.Color.LightGreen
      }, true, "Process", proc, "User Time " + proc + " (%)"));
      AvailableReaders.Items.Add(new MeasureItem(new MeasureInfo
      {
        Name = "% Privileged Time",
        Help = "% Privileged Time (" + proc + ")",
        Scaling = 1 / (double)Environment.ProcessorCount,
        Type = MeasureType.AverageCount,
        Unit = "%",
        Color = System.Drawing.Color.OrangeRed
      }, true, "Process", proc, "Kernel Time " + proc + " (%)"));
    }
    public void AddChildren(MeasureItem root, List<MeasureInfo> list)
    {
      var currentItems = new List<MeasureItem>();
      // Walking backwards lets RemoveAt run without skipping entries. Each removed entry is placed
      // once, and the recursion then collects its own children.
      for (int i = list.Count - 1; i >= 0; i--)
      {
        if ((root.Name == ALL_COUNTERS && string.IsNullOrWhiteSpace(list[i].Parent)) ||
            (root.MeasureInfo.Name == list[i].Parent))
        {
          var item = new MeasureItem(list[i]);
          currentItems.Add(item);
          root.Items.Add(item);
          list.RemoveAt(i);
        }
      }

      foreach (var item in currentItems)
        AddChildren(item, list);
    }

    public MeasureItem Get(MeasureItem root, string displayName)
    {
      // The search is depth-first, and the first item with a matching DisplayName wins.
      foreach (var measureItem in root.Items)
      {
        if (measureItem.DisplayName == displayName)
          return measureItem;

        var item = Get(measureItem, displayName);
        if (item != null)
          return item;
      }
      return null;
    }
    public void Toggle(int idx, string displayName)
    {
      var item = Get(AvailableReaders, displayName);
      // Unknown names and non-selectable items are ignored.
      if (item == null || item.Selectable == false)
        return;

      item.Selected = !item.Selected;
      if (item.Selected)
      {
        var measure = Service.GetMeasureReader(item);
        // An out-of-range index, including -1, appends the reader.
        if (idx < 0 || idx > Readers.Count - 1)
          Readers.Add(measure);
        else
          Readers.Insert(idx, measure);
      }
      else
      {
        // Only the first reader with a matching DisplayName is removed.
        for (int i = 0, n = Readers.Count; i < n; i++)
        {
          if (Readers[i].DisplayName == displayName)
          {
            Readers.RemoveAt(i);
            break;
          }
        }
      }
    }
    public void MoveReader(int idx, bool up)
    {
      // When up is true the target is idx + 1, otherwise idx - 1, and both indices must be in
      // range.
      var to = up ? idx + 1 : idx - 1;
      if (idx < 0 || idx > Readers.Count - 1 || to < 0 || to > Readers.Count - 1)
        return;
      var reader = Readers[idx];
      Readers.RemoveAt(idx);
      Readers.Insert(to, reader);
    }

    public void StoreIndices()
    {
      // Every index is reset to -1 first, so readers no longer shown are not restored. Readers
      // without a settings entry are skipped.
      foreach (var measureInfo in Settings.MeasureInfos)
        measureInfo.VisibleIndex = -1;
      for (int i = 0, n = Readers.Count; i < n; i++)
      {
        var info = Settings.GetMeasureInfo(Readers[i].Name);
        if (info != null)
          info.VisibleIndex = i;
      }
    }

    void OnEvent(object source, EventArgs e)
    {
      ReadersUpdated();
    }

    /// <summary>
    /// The service and the settings are looked up in the registry on each access.
    /// </summary>
    PerformanceMonitoringService Service => ServiceExtensions.Services[ServiceType.PerformanceMonitoring]
      as PerformanceMonitoringService;
    PerformanceMonitoringSettings Settings => ServiceExtensions.Settings[SettingsType.PerformanceMonitoring]
      as PerformanceMonitoringSettings;
  }
}
