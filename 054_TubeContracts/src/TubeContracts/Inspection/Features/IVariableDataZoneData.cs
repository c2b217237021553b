/*
 * Settings shared by variable-data zones: alphabet, position and size in pixels and millimetres,
 * expected and detected data, polarity, rotation, database connection, evaluation logic with
 * increment and decrement steps, and colour channel.
 */
using System.ComponentModel;
using System.Windows;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features
{
    public interface IVariableDataZoneData : INotifyPropertyChanged, ICalibratableZone
    {
        string Alphabet { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        /// <summary>
        /// The millimetre fields mirror X, Y, Width and Height, and both sets have setters.
        /// </summary>
        double X_mm { get; set; }
        double Y_mm { get; set; }
        double Width_mm { get; set; }
        double Height_mm { get; set; }
        string ZoneDataString { get; set; }
        string DetectedData { get; set; }
        bool IsForegroundDarkOnBright { get; set; }
        /// <summary>
        /// Rotation here is an int, unlike the double RotationDegrees of IBarcodeReader.
        /// </summary>
        int RotationDegrees { get; set; }
        Rect ZoneRectangle { get; set; }
        bool IsDefault { get; }
        IDatabaseZoneSetting DatabaseConnection { get; set; }
        VariableDataEvaluationLogic EvaluationLogic { get; set; }
        int IncrementStep { get; set; }
        int DecrementStep { get; set; }
        Rect ZoneRectangleCalibrated { get; set; }
        VariableDataColorChannel ColorChannel { get; set; }
    }
}
