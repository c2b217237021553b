/*
 * Implements a window that shows an unrolled inspection image, an overlay bitmap and waste
 * information through a hosted zoom viewer. Closing only hides the window, so one instance can be
 * shown again and keep its state. SetWindowLocation chooses a secondary screen for the window
 * based on how much of it a requested rectangle covers, then fits the window to that rectangle or
 * to the screen's working area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TubeContracts.Inspection;

namespace TubeWpfControls.Zoom
{
    /// <summary>
    /// Logic for a zoom screen displaying the unrolled inspection data
    /// </summary>
    public partial class nqWpfZoomImageViewWindow : System.Windows.Window
    {
        public delegate void WindowStateChangedEvent();

        public static readonly DependencyProperty BitmapProperty =
            DependencyProperty.Register("Bitmap", typeof(BitmapSource), typeof(nqWpfZoomImageViewWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty BitmapOverlayProperty =
            DependencyProperty.Register("BitmapOverlay", typeof(BitmapSource), typeof(nqWpfZoomImageViewWindow), new PropertyMetadata(null));

        public nqWpfZoomImageViewWindow()
        {
            InitializeComponent();

            this.Closing += NqWpfZoomImageViewWindow_Closing;
        }

        private void NqWpfZoomImageViewWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window and its viewer alive for
            // reuse.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        public void SetWindowLocation(Rect bounds)
        {
            if (bounds.IsEmpty) return;
            double overlap = 0;

            AuxiliaryFunctions.Hardware.Screen best = AuxiliaryFunctions.Hardware.Screen.PrimaryScreen;
            foreach (var secondaryScreen in AuxiliaryFunctions.Hardware.Screen.SecondaryScreens)
            {
                Rect interior = secondaryScreen.Bounds;
                // When there is no overlap, Intersect gives Rect.Empty, whose width and height are
                // negative infinity. Their product is infinite and is skipped below.
                interior.Intersect(bounds);
                var tmpOverlap = interior.Width * interior.Height;
                if (double.IsInfinity(tmpOverlap) || double.IsNaN(tmpOverlap))
                    continue;

                // The screen with the largest covered area wins. For example, an 800×600 rectangle
                // lying wholly on one secondary screen scores 480000 there.
                if (tmpOverlap > overlap)
                {
                    overlap = tmpOverlap;
                    best = secondaryScreen;
                }
            }
            // The primary screen remains chosen only when no secondary screen overlaps at all, so
            // the window is then moved to the largest secondary screen.
            if (best.Primary)
                best = AuxiliaryFunctions.Hardware.Screen.LargestSecondary;

            Rect area = best.WorkingArea;

            // A rectangle that does not fit entirely inside the chosen working area is replaced by
            // the whole working area.
            if (!area.Contains(bounds))
                bounds = area;

            // A degenerate size falls back to the second screen listed by Windows Forms, or to the
            // primary screen when only one screen exists.
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                var map = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                if (System.Windows.Forms.Screen.AllScreens.Length > 1)
                    map = System.Windows.Forms.Screen.AllScreens[1].WorkingArea;
                Top = map.Top;
                Left = map.Left;
                Width = map.Width;
                Height = map.Height;
            }
            else
            {
                Top = bounds.Top;
                Left = bounds.Left;
                Width = bounds.Width;
                Height = bounds.Height;
            }
        }

        public void ClearView()
        {
            ViewrControl.ClearView();
        }

        public nqWpfZoomPartViewer Viewer
        {
            get { return ViewrControl; }
        }

        public BitmapSource Bitmap
        {
            set
            {
                SetValue(BitmapProperty, value);
                // Repositioning runs only when the image is assigned through this property; values
                // set directly on the dependency property, for example by binding, bypass it.
                Viewer.AdjustImagePosition(false);
            }
            get
            {
                return ((BitmapSource)GetValue(BitmapProperty));
            }
        }

        public BitmapSource BitmapOverlay
        {
            set
            {
                SetValue(BitmapOverlayProperty, value);
            }
            get
            {
                return ((BitmapSource)GetValue(BitmapOverlayProperty));
            }
        }

        public IWasteInfo WasteInfo
        {
            get { return ViewrControl.WasteInfo; }
            set
            {
                ViewrControl.WasteInfo = value;

            }
        }
    }
}
