#pragma warning disable SA1600
#pragma warning disable SA1307
// ReSharper disable InconsistentNaming
internal struct TubeScanVersionStruct
{
  /// <summary>
  /// Build metadata baked in as constants; they are copied into calling assemblies at compile time,
  /// so changing them needs a rebuild of the callers.
  /// </summary>
  internal const string TubeScanVersion = "7.4.45.112";
  /// <summary>
  /// Commit hash of the build.
  /// </summary>
  internal const string TubeScanVersionExtension = "011f11aa4b19fc69c1095028d701c86e790cecd6";
  internal const string GitBranch = "refs/tags/7.4.45";
  /// <summary>
  /// Build timestamp as yyyyMMddHHmmss.
  /// </summary>
  internal const string BuildDate = "20230405135732";
  internal const string BuildUrl = "http://buildserver.example:8080/job/Release_7.4/112/";
  internal const string BuildNumber = "112";
  internal const string BuildJob = "Release_7.4";
  internal const string Copyright = "Copyright ©  2012-2023";
}
