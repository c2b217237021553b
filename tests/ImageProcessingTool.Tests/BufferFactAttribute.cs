using System;
using Xunit;

namespace ImageProcessingTool.Tests
{
    /// <summary>
    /// ExclusiveNativeBuffer implements IExclusiveNativeBuffer, whose GetBitmapSource names WPF
    /// types, so the class only loads where PresentationCore is there (not under Mono).
    /// </summary>
    public sealed class BufferFactAttribute : FactAttribute
    {
        public BufferFactAttribute()
        {
            if (Type.GetType("System.Windows.Media.Imaging.BitmapPalette, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "ExclusiveNativeBuffer needs WPF (PresentationCore)";
        }
    }
}
