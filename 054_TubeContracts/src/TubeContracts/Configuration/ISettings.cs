/*
 * Exposes the SettingsType values an object covers, with change notification.
 */
namespace TubeContracts.Configuration
{
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface ISettings : INotifyPropertyChanged
    {
        IEnumerable<SettingsType> Types { get; }
    }
}
