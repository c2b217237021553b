using System.Runtime.CompilerServices;

// The tests call the kernels in NativeMethods directly, with raw buffers.
[assembly: InternalsVisibleTo("TubeSpeedBaseAlgorithms.Tests")]
