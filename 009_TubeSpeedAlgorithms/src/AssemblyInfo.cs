using System.Runtime.CompilerServices;

// The tests call the kernels in Module1 directly, with raw buffers.
[assembly: InternalsVisibleTo("TubeSpeedAlgorithms.Tests")]
