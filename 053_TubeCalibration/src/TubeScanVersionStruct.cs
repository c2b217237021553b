/// <summary>
/// Build information kept as compile-time constants, so values are baked into callers at compile
/// time.
/// </summary>
internal struct TubeScanVersionStruct
{
    internal const string TubeScanVersion = "7.4.45.112";
    internal const string TubeScanVersionExtension = "011f11aa4b19fc69c1095028d701c86e790cecd6";
    internal const string GitBranch = "refs/tags/7.4.45";
    /// <summary>
    /// Packed as year, month, day, hour, minute, second.
    /// </summary>
    internal const string BuildDate = "20230405135732";
    internal const string BuildUrl = "http://buildserver.example:8080/job/Release_7.4/112/";
    internal const string BuildNumber = "112";
    internal const string BuildJob = "Release_7.4";
    internal const string Copyright = "Copyright ©  2012-2023";
}
