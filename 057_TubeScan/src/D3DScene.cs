/*
 * Declares P/Invoke entry points into D3DScene.dll to initialise, render and release a scene. SIZE
 * is marshalled sequentially as two ints and passed in both directions to RenderScene.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace TubeScan {
    static class D3DScene {

        [StructLayout(LayoutKind.Sequential)]
        internal class SIZE {
            public int Width;
            public int Height;
        }
        [DllImport("D3DScene.dll")]
        internal static extern IntPtr InitializeScene();

        [DllImport("D3DScene.dll")]
        internal static extern void RenderScene([Out][In] SIZE size);

        [DllImport("D3DScene.dll")]
        internal static extern void ReleaseScene();
    }
}
