/// <summary>
/// Build metadata held as compile-time constants. Because they are const, their values are copied
/// into any code in this assembly that references them when that code is compiled.
/// </summary>
internal struct TubeScanVersionStruct
    // DO NOT MAKE THIS STRUCTURE PUBLIC, it should only be used internal to the assembly and have a static string structure.
    // If the semantic version structure is made up of integers and doesn't handle alpha and beta tags then a custom
    // structure or class will be needed.
{
    // These constants can be modified by the build process. They should only be modified by the build process
    // DO NOT USE THIS VALUE FOR THE ASSEMBLY.CS OR ASSEMBLY NON SEMANTIC VERSION
    // Instead use the semantic version. This value here is only used in the short term (through the Oracle Server, etc.)
    internal const string TubeScanVersion = "7.4.45.112";
    /// <summary>
    /// This value is written by the build. It is kept alongside the version and is not part of the
    /// version string.
    /// </summary>
    internal const string TubeScanVersionExtension = "011f11aa4b19fc69c1095028d701c86e790cecd6";
    internal const string GitBranch = "refs/tags/7.4.45";
    internal const string BuildDate = "20230405135732";
    internal const string BuildUrl = "http://buildserver.example:8080/job/Release_7.4/112/";
    internal const string BuildNumber = "112";
    internal const string BuildJob = "Release_7.4";
    /// <summary>
    /// The string is concatenated at compile time into a single constant.
    /// </summary>
    internal const string Copyright = "Copyright © " +
                                      " 2012-2023";
}
