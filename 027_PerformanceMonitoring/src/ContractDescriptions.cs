using System;

namespace PerformanceMonitoring
{
  /// <summary>
  /// Kinds of performance measures
  /// </summary>
  public enum MeasureType
  {
    NumberOfItems = 65792,
    RateOfCountsPerSecond = 272696576,
    AverageTimer = 805438464,
    AverageCount = 1073874176,
  }

  /// <summary>
  /// Performance counter service
  /// </summary>
  public interface IPerformanceMonitoringService
  {
    event EventHandler<EventArgs> ReadersUpdated;

    IMeasure GetMeasure(MeasureType type, string name, string unit, double scaling,string help = null, string parent = null);
    IMeasureReader GetMeasureReader(MeasureItem measureItem);
  }

  /// <summary>
  /// Writes values to a performance measure.
  /// </summary>
  public interface IMeasure: IDisposable
  {
    long GetTicks();
    void StartMeasure();
    void StopMeasure();

    void AddMeasure(long val);
    void AddMeasure();
  }

  /// <summary>
  /// Reads the values and history of a performance measure.
  /// </summary>
  public interface IMeasureReader : IDisposable, System.ComponentModel.INotifyPropertyChanged
  {
    double CurrentValue { get; }
    double MinValue { get; }
    /// <summary>
    /// May hold fewer than MaxHistoryLength values; the view puts the last element at the right
    /// edge and needs at least two.
    /// </summary>
    double[] History { get; }
    double MaxValue { get; }
    double AvgValue { get; }
    string Name { get; }
    string Parent { get; }
    string Category { get; }
    string Unit { get; }
    string Help { get; }
    /// <summary>
    /// The view spreads this many points over the canvas width, width / (MaxHistoryLength - 1)
    /// apart; 0 draws nothing.
    /// </summary>
    int MaxHistoryLength { get; }
    System.Windows.Media.Color GraphColor { get; set; }
    /// <summary>
    /// Used by the view model as the key for adding and removing readers.
    /// </summary>
    string DisplayName { get; }
  }
}
