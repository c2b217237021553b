namespace JalbeNix.NumberRecognition.UI {
   using System.ComponentModel;
   using System.Diagnostics.CodeAnalysis;
   using JalbeNix.NumberRecognition.Configuration;
   using JalbeNix.ServiceRegistry;
   using JalbeNix.Utils;
   using TubeContracts.Configuration;
   using TubeContracts.Pattern;

   /// <summary>
   /// A lazily created singleton that watches the number recognition system settings.
   /// </summary>
   public class ViewModel : NotifyPropertyChanged, System.IDisposable {

      /// <summary>
      /// Gets the instance.
      /// </summary>
      /// <value>The instance.</value>
      public static ViewModel Instance => instance ?? (instance = new ViewModel());

      private bool m_Disposed;

      /// <summary>
      /// The instance
      /// </summary>
      private static ViewModel instance;

      private NumberRecognitionSystemSettings Settings
         => ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;

      private bool m_HasAllZonesSelected;

      /// <summary>
      /// The handler is attached through an Invoker conversion. This may be a different delegate
      /// from the one that Dispose removes.
      /// </summary>
      private ViewModel() => 
         Settings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)(System.Action<object, PropertyChangedEventArgs>)OnSettingsPropertyChanged).As<PropertyChangedEventHandler>();
         #region IDisposable

      /// <summary>
      /// Gets a value indicating whether this instance has all zones selected.
      /// </summary>
      /// <value>
      /// <c>true</c> if this instance has all zones selected; otherwise, <c>false</c>.
      /// </value>
      public bool HasAllZonesSelected {
         get => m_HasAllZonesSelected;
         set {
            // The change notification is raised only when the value actually changes.
            if (m_HasAllZonesSelected != value) {
               m_HasAllZonesSelected = value;
               NotifyPropertyChange();
            }
         }
      }

      [SuppressMessage( "Microsoft.Design", "CA1063", Justification = "Fire and forget." )]
      public void Dispose() {
         Dispose( true );
         System.GC.SuppressFinalize( this );
      }

      /// <summary>
      /// Called when [settings property changed].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
      private void OnSettingsPropertyChanged( object sender, PropertyChangedEventArgs e ) { }

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources.
      /// </summary>
      /// <param name="disposing">
      /// true
      /// to release both managed and unmanaged resources;
      /// false
      /// to release only unmanaged resources.
      /// </param>
      private void Dispose(bool disposing) {
         // A guard so repeated Dispose calls, or a Dispose followed by the finalizer, do nothing.
         if (m_Disposed)
            return;

         // The settings are touched only when disposing. From the finalizer, other managed objects
         // must not be used.
         if (disposing) {
            Settings.PropertyChanged -= OnSettingsPropertyChanged;
         }

         m_Disposed = true;
      }

      ~ViewModel() {
         Dispose( false );
      }
      #endregion
   }
}
