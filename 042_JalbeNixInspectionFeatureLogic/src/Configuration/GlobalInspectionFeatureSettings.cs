/*
 * Holds three system-wide on/off switches for inspection features: CSV results for the default
 * job, saving debug images, and using calibrated images in the editor. The StoreIn attribute marks
 * them for system-level storage. Each setter raises PropertyChanged only when the value really
 * changes. Types reports the single GlobalInspectionFeature settings type, and Initialize does
 * nothing but set the Initialized flag.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace JalbeNix.InspectionFeatureLogic.Configuration
{
  [StoreIn(StoreIn.System)]
  public class GlobalInspectionFeatureSettings : IGlobalInspectionFeatureSettings, INotifyPropertyChanged, IInitializableSettings, ISettings
  {
    public bool Initialized { get; private set; }

    /// <summary>
    /// A new one-element array is built on every read, so callers cannot change a shared instance.
    /// </summary>
    public IEnumerable<SettingsType> Types => new[] { SettingsType.GlobalInspectionFeature };

    public event PropertyChangedEventHandler PropertyChanged;

    public bool StoreCsvResultsForDefaultJob
    {
      get => m_storeCsvResultsForDefaultJob;
      set
      {
        // Assigning the current value again returns early, so bound listeners see no event.
        if (m_storeCsvResultsForDefaultJob != value)
        {
          m_storeCsvResultsForDefaultJob = value;
          OnPropertyChanged(nameof(StoreCsvResultsForDefaultJob));
        }
      }
    }

    public bool SaveInspectionFeatureDebugImages
    {
      get => m_saveInspectionFeatureDebugImages;
      set
      {
        if (m_saveInspectionFeatureDebugImages != value)
        {
          m_saveInspectionFeatureDebugImages = value;
          OnPropertyChanged(nameof(SaveInspectionFeatureDebugImages));
        }
      }
    }

    public bool UseCalibratedImagesInEditor
    {
      get => m_useCalibratedImagesInEditor;
      set
      {
        if (m_useCalibratedImagesInEditor != value)
        {
          m_useCalibratedImagesInEditor = value;
          OnPropertyChanged(nameof(UseCalibratedImagesInEditor));
        }
      }
    }

    public void Initialize()
    {
      // No settings are loaded or checked here; this only records that Initialize was called.
      Initialized = true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      // The null-conditional call is needed because this event starts with no handlers, unlike the
      // base settings class, which seeds its event with an empty delegate.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Property Members

    private bool m_storeCsvResultsForDefaultJob;
    private bool m_saveInspectionFeatureDebugImages;
    private bool m_useCalibratedImagesInEditor;

    #endregion Property Members
  }
}
