using System.Runtime.CompilerServices;

// The tests call the kernels in NativeKernels directly, with raw buffers.
[assembly: InternalsVisibleTo("TubeSpeedAlgorithms.Tests")]
