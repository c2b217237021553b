/*
 * Waste detection that never finds waste: it calls Register when constructed, reports Initialized,
 * not in waste and a bright enough reference, and DetectWaste always returns false.
 */
using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.NullServices
{
  public class NullWasteRemovalDetection : IWasteRemovalDetection
  {
    public NullWasteRemovalDetection()
    {
      this.Register();
    }

    /// <summary>
    /// Discard lambdas as initial handlers mean the events can be invoked without a null check.
    /// </summary>
    public event Action<bool> EnabledChanged = _ => { };
    public event Action<long> OnWasteStart = _ => { };
    public event Action<long> OnWasteStop = _ => { };
    public event Action<int> OnWasteThresholdMeasurement = _ => { };
    /// <summary>
    /// Stores whatever value is assigned, but nothing else changes and EnabledChanged is not
    /// raised.
    /// </summary>
    public bool Enabled { get; set; }
    public bool InWaste => false;
    public bool IsFirstWasteRepeat => false;
    public bool IsReferenceBrightEnough => true;

    public bool Initialized => true;

    public ServiceType ServiceType => ServiceType.WasteRemovalDetection;

    public bool DetectWaste(long processedLines, double registrationPrecision, int[] histogram, int repeatHeight)
    {
      return false;
    }

    public void Initialize()
    {
    }
  }
}
