using System.Runtime.CompilerServices;

// The tests start the cameras with the services the tool's Main registers.
[assembly: InternalsVisibleTo("ImageProcessingTool.Tests")]
