/*
 * Converts a WPF point to a GDI point, truncating each coordinate toward zero, so 2.7 becomes 2.
 */
using System;
using System.Drawing;
using System.Windows;

namespace AuxiliaryFunctions.Convert 
{
    public static class ToGdi
    {
        public static System.Drawing.Point FromWpfPoint(System.Windows.Point p) => new System.Drawing.Point( (int)p.X, (int)p.Y);
    }
}
