/*
 * Shared system states, lane-service reference states and a delegate reporting reference image
 * presence with a repeat number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// StringEnumConverter writes these values to JSON by name, so renaming a member changes stored
  /// data.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum SystemState {
    Off = 0,
    On = 1,
    DontChange = 2,
    ForceReference = 3,
  }

  public enum LaneServiceState {
    WaitingForStart = 0,
    WaitingForReference,
    WaitingForConfirmation,
    Confirmed,
    Canceled
  }

  public delegate void ReferenceImageChangedEventHandler(bool referenceImagePresent, ulong repeatNumber);
}
