// Stand-in for the product's HLSL pixel shader effects: the compiled shader bytecode (.ps) is not
// in the tree and cannot be built here, so these effects hold their parameters and draw the image
// unchanged (a ShaderEffect without PixelShader).
using System.Windows;
using System.Windows.Media.Effects;

namespace HLSLShader
{
    /// <summary>
    /// Unsharp masking of the strobe image: radius Width (device pixels) and strength Amount.
    /// </summary>
    public class nqSharpenShaderEffect : ShaderEffect
    {
        public static nqSharpenShaderEffect Create() => new nqSharpenShaderEffect();

        public Size TextureSize2D { get; set; }
        public double Width { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>
    /// Zooms the strobe image by Zoom, leaving the given paddings free.
    /// </summary>
    public class nqZoomShaderEffect : ShaderEffect
    {
        public static nqZoomShaderEffect Create() => new nqZoomShaderEffect();

        public Size TextureSize2D { get; set; }
        public double Zoom { get; set; }
        public Thickness Paddings { get; private set; }

        public void SetPaddings(double left, double top, double right, double bottom)
        {
            Paddings = new Thickness(left, top, right, bottom);
        }
    }
}
