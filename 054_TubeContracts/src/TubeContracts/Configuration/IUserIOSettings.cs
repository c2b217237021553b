/*
 * Unit and language choices; Metric accepts writes, while SystemOfMeasurement is get-only.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;

    using TubeContracts.Enums;

    public interface IUserIOSettings : INotifyPropertyChanged
    {
        bool Metric { get; set; }

        SystemOfMeasurement SystemOfMeasurement { get; }

        Language CurrentLanguage { get; set; }
    }
}
