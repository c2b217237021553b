using System.Runtime.CompilerServices;

// The tests go through the program's internal services, settings and windows directly.
[assembly: InternalsVisibleTo("TubeScan.Tests")]
[assembly: InternalsVisibleTo("TubeScan.Plugins.Tests")]
