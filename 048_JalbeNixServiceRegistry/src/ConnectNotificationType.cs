/*
 * Bit flags for inspection, production and auto-waste start and stop notifications, which
 * Newtonsoft.Json writes as names rather than numbers.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalbeNix.ServiceRegistry
{
    [JsonConverter(typeof(StringEnumConverter))]
    [Flags]
  public enum ConnectNotificationType
  {
    None = 0,
    InspectionStart = 1 << 0,
    InspectionStop  = 1 << 1,
    ProductionStart = 1 << 2,
    ProductionStop  = 1 << 3,
    AutoWasteStart  = 1 << 4,
    AutoWasteStop   = 1 << 5,
    /// <summary>
    /// ORs all six bits to 63, so masking with it drops any undefined bit.
    /// </summary>
    MASK = InspectionStart | InspectionStop | ProductionStart | ProductionStop | AutoWasteStart | AutoWasteStop,
  }
}
