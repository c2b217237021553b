/*
 * Draws a histogram as bars scaled to the largest frequency, with a blue lower and a red upper
 * threshold line that the user can drag. A left button press picks the nearer line, captures the
 * mouse and moves that line at once; further moves keep dragging it until the button is released.
 * Each drag step keeps lower at or below upper, reports the new value through the matching handler
 * and repaints.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Bars of 256 relative frequencies with a lower and an upper threshold line; dragging a line
    /// with the left mouse button moves that threshold and reports it.
    /// </summary>
    public class HistogramViewer : UserControl
    {
        private double[] frequencies = new double[256];
        private byte lower;
        private byte upper = 255;
        /// <summary>
        /// Null while no line is dragged; true for the lower line, false for the upper one.
        /// </summary>
        private bool? draggingLower;

        public HistogramViewer()
        {
            Background = Brushes.White;
            ClipToBounds = true;
        }

        public Action<byte> LowerThresholdChangedHandler { get; set; }

        public Action<byte> UpperThresholdChangedHandler { get; set; }

        /// <summary>
        /// Shows new frequencies (one per value 0..255) and thresholds.
        /// </summary>
        public void Change(double[] relativeFrequencies, byte lowerThreshold, byte upperThreshold)
        {
            frequencies = relativeFrequencies;
            lower = lowerThreshold;
            upper = upperThreshold;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            // With no or only zero frequencies the divisor falls back to double.Epsilon, so every
            // bar gets height 0 instead of a division by zero.
            var max = Math.Max(frequencies.DefaultIfEmpty(0).Max(), double.Epsilon);
            var step = ActualWidth / Math.Max(1, frequencies.Length);
            for (var i = 0; i < frequencies.Length; i++)
            {
                var height = frequencies[i] / max * ActualHeight;
                drawingContext.DrawRectangle(Brushes.DimGray, null, new Rect(i * step, ActualHeight - height, Math.Max(step, 1), height));
            }
            drawingContext.DrawLine(new Pen(Brushes.Blue, 1), new Point(X(lower), 0), new Point(X(lower), ActualHeight));
            drawingContext.DrawLine(new Pen(Brushes.Red, 1), new Point(X(upper), 0), new Point(X(upper), ActualHeight));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var x = e.GetPosition(this).X;
            // On equal distances, which includes equal thresholds, the lower line is taken.
            draggingLower = Math.Abs(x - X(lower)) <= Math.Abs(x - X(upper));
            CaptureMouse();
            Drag(x);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (draggingLower != null)
                Drag(e.GetPosition(this).X);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            draggingLower = null;
            ReleaseMouseCapture();
        }

        private double X(byte value)
        {
            // Centre of the value's column: on a 256-wide control value 0 sits at x 0.5 and value
            // 255 at 255.5.
            return (value + 0.5) * ActualWidth / 256;
        }

        private void Drag(double x)
        {
            // Inverse of X, cut to 0..255: x 128.7 on a 256-wide control gives 128, and a captured
            // mouse left of the control gives 0.
            var value = (byte)Math.Max(0, Math.Min(255, (int)(x * 256 / Math.Max(1, ActualWidth))));
            if (draggingLower == true)
            {
                // A lower line dragged past the upper one stops at it; the handler fires even when
                // the value stays the same.
                lower = Math.Min(value, upper);
                LowerThresholdChangedHandler?.Invoke(lower);
            }
            else
            {
                upper = Math.Max(value, lower);
                UpperThresholdChangedHandler?.Invoke(upper);
            }
            InvalidateVisual();
        }
    }
}
