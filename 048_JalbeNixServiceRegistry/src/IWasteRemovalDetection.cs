using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// Waste detection that can be turned on and off; EnabledChanged reports the new value.
  /// </summary>
  public interface IWasteRemovalDetection : IInitializableService {
    /// <summary>
    /// Is WRD enabled
    /// </summary>
    bool Enabled { get; set; }

    /// <summary>
    /// In Waste
    /// </summary>
    bool InWaste { get; }

    /// <summary>
    /// First Waste Repeat
    /// </summary>
    bool IsFirstWasteRepeat { get; }

    /// <summary>
    /// Reference Image is hot enough based on histogram statistics and setting criteria
    /// </summary>
    bool IsReferenceBrightEnough { get; }

    /// <summary>
    /// Raised with the new Enabled value when it changes.
    /// </summary>
    event Action<bool> EnabledChanged;

    /// <summary>
    /// Detect Waste
    /// </summary>
    /// <param name="processedLines">Processed Lines</param>
    /// <param name="registrationPrecision">Registration Precision</param>
    /// <param name="histogram">Current repeat histogram</param>
    /// <param name="repeatHeight">Repeat height</param>
    /// <returns>StartInWaste</returns>
    bool DetectWaste(long processedLines, double registrationPrecision, int[] histogram, int repeatHeight);

    /// <summary>
    /// The long matches the processedLines count passed to DetectWaste, so listeners can place the
    /// start of waste on the line count.
    /// </summary>
    event Action<long> OnWasteStart;

    /// <summary>
    /// Stop counterpart of OnWasteStart, with the same long argument.
    /// </summary>
    event Action<long> OnWasteStop;

    /// <summary>
    /// Reports a threshold measurement as an int.
    /// </summary>
    event Action<int> OnWasteThresholdMeasurement;
  }
}
