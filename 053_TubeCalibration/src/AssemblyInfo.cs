using System.Runtime.CompilerServices;

// The tests call the calibration's internal pixel work, layout and services directly.
[assembly: InternalsVisibleTo("TubeCalibration.Tests")]
