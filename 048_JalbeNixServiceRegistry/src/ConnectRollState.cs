using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Serialized by name rather than by number, so renaming a member breaks existing files.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum ConnectRollState
  {
    None = 0, // we need this to guard errors in reading incomplete or wrong JSON file
    InProduction,
    Pending,
    Sealed,
    Skipped,
    Deleted,
    Finished,
    EditInProgress
  }
}
