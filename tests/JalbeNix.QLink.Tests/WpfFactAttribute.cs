using System;
using Xunit;

namespace JalbeNix.QLink.Tests
{
    /// <summary>
    /// For classes that hold WPF windows in fields: they only load where PresentationFramework is
    /// there (not under Mono).
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "Needs WPF (PresentationFramework)";
        }
    }
}
