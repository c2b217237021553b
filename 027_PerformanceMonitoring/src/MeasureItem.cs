/*
 * Holds one node of a tree of measures: its MeasureInfo, its child nodes in an observable
 * collection, and a selection flag that can only be true on selectable nodes. DisplayName falls
 * back to the measure's Name when no display name was given.
 */
using System.ComponentModel;

namespace PerformanceMonitoring
{
  public class MeasureItem : INotifyPropertyChanged
  {
    public MeasureItem(MeasureInfo info, bool selectable = true, string category = null, string instance = null,
      string displayName = null)
    {
      MeasureInfo = info;
      Items = new System.Collections.ObjectModel.ObservableCollection<MeasureItem>();
      Selectable = selectable;
      Category = category;
      InstanceName = instance;
      m_displayName = displayName;
    }

    public string Name
    {
      get { return MeasureInfo.Name; }
    }
    public bool Selectable { get; private set; }
    public string Category { get; private set; }
    public string InstanceName { get; private set; }
    public string DisplayName
    {
      // A null display name falls back to the measure name, and ToString returns this same value.
      get { return m_displayName ?? Name; }
    }

    public bool Selected
    {
      // A non-selectable node, such as the tree root, always reports false here, even after a
      // setter call stored true.
      get { return m_selected && Selectable; }
      set
      {
        m_selected = value;
        // The event is raised on every set, even when the value does not change. The event starts
        // with an empty delegate, so this call never hits a null handler.
        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
      }
    }

    public override string ToString()
    {
      return DisplayName;
    }

    public event PropertyChangedEventHandler PropertyChanged = delegate { };
    public System.Collections.ObjectModel.ObservableCollection<MeasureItem> Items { get; set; }
    public MeasureInfo MeasureInfo { get; set; }

    private bool m_selected;
    private string m_displayName;
  }
}
