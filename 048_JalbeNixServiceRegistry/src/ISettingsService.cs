using System;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// A service to initialize settings information from files, load the data, and serve
  /// the data to clients.
  /// The settings are assembled from <see cref="ISettings"/> components
  /// that may be derived to support the different settings types.
  /// The components are stored into JSON files and may be different for different machine types.
  /// </summary>
  public interface ISettingsService
    : INotifyPropertyChanged {
    /// <summary>
    /// Stale setting notification is sent when a setting is registered after
    /// another was registered for the same service <see cref="SettingsType"/>.
    /// This is used to provide post registration opportunity to trigger any updates on
    /// the newly registered settings while discarding any bindings
    /// on the previously registered one. These events aim the client that had registered
    /// to be notified on updates with the previously registered settings.
    /// <see cref="UnregisteredEvent"/>
    /// </summary>
    event Action<ISettings> RegisteredEvent;

    /// <summary>
    /// Unregister stale setting notification is sent when a previously registered setting
    /// was registered again and it is no longer the currently registered setting. <br />
    /// This is when the client may debind or release any before or after handlers
    /// waiting for the previously registered settings. <br />
    /// <see cref="RegisteredEvent"/>
    /// </summary>
    event Action<ISettings> UnregisteredEvent;

    /// <summary>
    /// Event fired when a persistent setting is changed. This event replaces PropertyChanged event.
    /// When a property change event was fired to a persistence setting, the service will fire both PropertyChanged
    /// event as well as PersistentSettingChanged event. OnPropertyChanged has been modified to trigger this event when
    /// a value is updated.<br/>
    /// Note: As of Nov 4, 2022, this message supports SetSetting property with a single value only, clients expecting multiple entries and not receiving
    /// them. Currently commandLogging setting is the only message supporting SetSetting property with multiple values, and <see cref="Settings"/> class
    /// does not utilize OnPropertyChanged callback.
    /// </summary>
    event PropertyChangedEventHandler PersistentSettingChanged;

    /// <summary>
    ///  <inheritdoc/>
    /// </summary>
    bool IsModified { get; }

    /// <summary>
    ///  <inheritdoc/>
    /// </summary>
    bool IsModifiedJob { get; }

    /// <summary>
    ///  <inheritdoc/>
    /// </summary>
    bool IsModifiedSystem { get; }

    /// <summary>
    /// Settings that were initialized at service start
    /// </summary>
    IEnumerable<ISettings> InitializedSettings { get; }

    /// <summary>
    /// Settings that are not initialized, but registered
    /// to register upon service initialization.
    /// </summary>
    IEnumerable<ISettings> UninitializedSettings { get; }

    /// <summary>
    /// Access to settings based on their <see cref="ISettings.SettingType"/> identification.
    /// </summary>
    /// <param name="type">The type</param>
    /// <returns>The settings object</returns>
    ISettings this[SettingsType type] { get; }

    /// <summary>
    /// Predicate on whether a setting type is configured or not
    /// </summary>
    /// <param name="type">The setting type to probe</param>
    /// <returns>true if the setting is present</returns>
    bool HasSetting(SettingsType type);

    /// <summary>
    /// Add the setting that is uninitialized.
    /// </summary>
    /// <param name="setting">The setting</param>
    void Add(ISettings setting);

    /// <summary>
    /// Remove the configured setting.
    /// If given setting is not present the service will throw an invalid argument exception.
    /// </summary>
    /// <param name="setting">The setting</param>
    void Remove(ISettings setting);

    /// <summary>
    /// Uninitialize all the handling of system and job settings. <br />
    /// This is used by the test cases to exclude external influence
    /// between test cases.
    /// </summary>
    void Uninitialize();

    /// <summary>
    /// Reload setting from disk, this is used after modifications to the serve JSON files.
    /// </summary>
    /// <param name="type">The setting type to reload content for</param>
    void ReloadSetting(SettingsType type);

    /// <summary>
    /// Make settings stale. This causes a re-evaluation of the settings content before anyone reads
    /// <see cref="ISettings"/>.
    /// <seealso cref="Validate"/> 
    /// </summary>
    /// <param name="store">The file to serve the settings from</param>
    void Invalidate(StoreIn store);

    /// <summary>
    /// Evaluate the stale status of the settings to determine whether the data is outdated and
    /// should be reloaded from source.
    /// </summary>
    /// <param name="store">The file to serve the settings from</param>
    void Validate(StoreIn store);
  }
}
