/*
 * Stores a number-recognition zone's font setup, custom configuration, aspect-ratio limits and a
 * three-part Score tuple of scale, height and aspect. The zone is also a variable-data zone and a
 * calibratable zone, and it raises property-change notifications.
 */
using System.ComponentModel;

namespace TubeContracts.Inspection.Features.OCR
{
    public interface INumberRecognitionZoneData : IVariableDataZoneData, INotifyPropertyChanged, ICalibratableZone
    {
        string Font { get; set; }

        int FontSize { get; set; }

        string FontCharacters { get; set; }

        bool UseCustomSetup { get; set; }

        string CustomConfigurationFile { get; set; }

        double AspectRatioMinimum { get; set; }
        double AspectRatioMaximum { get; set; }

        (double Scale, double Height, double Aspect) Score { get; set; }

        void Assign(object src);
        void CheckIsDefault();
    }
}
