// Stand-in for Apitron.PDF.Rasterizer (not served): the rendering settings the callers set.
namespace Apitron.PDF.Rasterizer.Configuration
{
    public enum RenderMode
    {
        Normal,
        Low
    }

    public enum ScaleMode
    {
        /// <summary>The page's media box is stretched over the whole output bitmap.</summary>
        StretchToMediaBox
    }

    public class RenderingSettings
    {
        public RenderMode RenderMode { get; set; }

        public ScaleMode ScaleMode { get; set; }

        /// <summary>ARGB; opaque white unless set.</summary>
        public uint BackgroundColor { get; set; } = 0xFFFFFFFF;
    }
}

namespace Apitron.PDF.Rasterizer.ErrorHandling
{
    /// <summary>
    /// Receives rendering problems; the callers pass none.
    /// </summary>
    public interface IErrorLogger
    {
    }
}
