/*
 * Lazily created shared view model that exposes HasAllZonesSelected with change notification. It
 * subscribes to barcode settings property changes when constructed and unsubscribes when disposed.
 */
using System;
using System.ComponentModel;
using JalbeNix.Barcode.Configuration;
using JalbeNix.ServiceRegistry;
using JalbeNix.Utils;
using TubeContracts.Configuration;
using TubeContracts.Pattern;

namespace JalbeNix.Barcode.UI
{
    public class ViewModel : NotifyPropertyChanged, IDisposable
    {
        #region public implementation

        public static ViewModel Instance
        {
            get { return instance ?? (instance = new ViewModel()); }
        }

        #endregion public implementation

        #region private implementation

        private static ViewModel instance;

        private bool m_Disposed;
        private bool m_HasAllZonesSelected;

        private BarcodeSystemSettings Settings => ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;

        private ViewModel()
        {
            // The handler method is converted to a PropertyChangedEventHandler through the Invoker
            // helper before being attached.
            Settings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnSettingsPropertyChanged)).As<PropertyChangedEventHandler>();
        }

        public bool HasAllZonesSelected
        {
            get { return m_HasAllZonesSelected; }
            set
            {
                // Notification is raised only on a real change, so assigning the current value
                // does not refresh bindings.
                if (m_HasAllZonesSelected != value)
                {
                    m_HasAllZonesSelected = value;
                    NotifyPropertyChange("HasAllZonesSelected");
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// m_Disposed makes repeated calls harmless. The event is detached only when disposing is
        /// true, because the finalizer path must not touch other managed objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_Disposed)
            {
                return;
            }

            if (disposing)
            {
                Settings.PropertyChanged -= OnSettingsPropertyChanged;
            }

            m_Disposed = true;
        }

        ~ViewModel()
        {
            Dispose(false);
        }

        #endregion private implementation
    }
}
