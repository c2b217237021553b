using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brilato.Core;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeSystem.Objects;
using TubeUtilities;
using TubeWpfControls.Extensions;
using TubeWpfControls.Zoom;

namespace JalbeNix.QLink.UI
{
    /// <summary>
    /// Wires a minimap (reference image) and a separate zoom window (defect image) to the same
    /// defect overlay, keeps their rotation in step and reports the zoom window's bounds through
    /// ImageViewWindowSizeUpdate.
    /// </summary>
    public class DefectImageViewController : IDefectImageViewController
    {
        /// <summary>
        /// The x dpi value for the zoom windows.
        /// </summary>
        public static readonly int DpiX = SystemParametersDpiX;

        /// <summary>
        /// The y dpi value for the zoom windows.
        /// </summary>
        public static readonly int DpiY = SystemParametersDpiY;
        /// <summary>
        /// Static, so the rotation is shared by every instance. 180 means a half turn and 0 means
        /// none; RotateImages toggles between the two and ResetView sets it back to 180.
        /// </summary>
        private static int rotateByDegrees = 180;
        private BitmapPalette m_DefectOverlayBitmapPalette;
        /// <summary>
        /// Read once at construction. Unlike ZoneProcessingSettings below, it is not fetched again
        /// on each use.
        /// </summary>
        private IDefectImageViewControllerConfig m_Settings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.QLinkDefectImageView] as IDefectImageViewControllerConfig;
        /// <summary>
        /// Gets the system x DPI value, read from the internal DpiX property of <see cref="SystemParameters"/>.
        /// </summary>
        /// <value>
        /// The x DPI.
        /// </value>
        /// <res>false</res>
        /// <wiki>
        /// \iusage_plugin{nq8::JalbeNix::QLink::UI::DefectImageViewController, int get SystemParametersDpiX}{defectImageViewController}
        /// </wiki>
        public static int SystemParametersDpiX
        {
            get
            {
                // Reads a non-public static property through reflection, so GetProperty gives null
                // if the framework lacks a property of that name, and the call then throws.
                return (int)typeof(SystemParameters)
                    .GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .GetValue(null, null);
            }
        }

        /// <summary>
        /// Gets the system y DPI value, read from the internal Dpi property of <see cref="SystemParameters"/>.
        /// </summary>
        /// <value>
        /// The y DPI.
        /// </value>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{SystemParametersDpiY get}
        public static int SystemParametersDpiY
        {
            get
            {
                // The y value comes from the property named "Dpi", not "DpiY". DpiY is a static
                // readonly field, so this runs once, when the type is initialised.
                return (int)typeof(SystemParameters)
                    .GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .GetValue(null, null);
            }
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event Action<Rect> ImageViewWindowSizeUpdate = (Rect d) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="DefectImageViewController" /> class.
        /// </summary>
        /// <param name="mini">The mini.</param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{DefectImageViewController.cs ctor}
        public DefectImageViewController(nqWpfZoomPartMinimap mini)
        {
            // The overlay palette follows the zone colours. It is built here and rebuilt when
            // MatrixColor or SecondaryZoneColor changes. A new palette only affects masks created
            // after the change.
            m_DefectOverlayBitmapPalette = ZoneProcessingSettings.GetDefectViewBitmapPalette();
            this.mini = mini;
            mini.ImageViewWindowToggled += Minimap_ImageViewWindowToggled;
            mini.ImageRotated += MiniMap_ImageRotated;
            ZoneProcessingSettings.PropertyChanged += OnZoneProcessingSettingsChanged;
            // Must run after mini is assigned, because it attaches the zoom window's viewer and a
            // mouse handler to mini.
            ZoomViewWindowSetup();
        }

        /// <summary>
        /// True after a reset, or after an even number of toggles since then. Being static, it
        /// reflects toggles made through any instance.
        /// </summary>
        public bool Rotated => rotateByDegrees == 180;
        void OnZoneProcessingSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MatrixColor":
                case "SecondaryZoneColor":
                    m_DefectOverlayBitmapPalette = ZoneProcessingSettings.GetDefectViewBitmapPalette();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mini maps the image rotated.
        /// </summary>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{MiniMap_ImageRotated}
        private void MiniMap_ImageRotated()
        {
            RotateImages();
        }


        /// <summary>
        /// Minimaps the image view window toggled.
        /// </summary>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{Minimap_ImageViewWindowToggled}
        private void Minimap_ImageViewWindowToggled()
        {
            // A minimized window can still be Visible, so it counts as hidden here and the toggle
            // shows it again.
            if ((maxi.Visibility != Visibility.Visible || maxi.WindowState == WindowState.Minimized))
            {
                ShowImageView();
            }
            else
            {
                HideImageView();
            }
        }

        /// <summary>
        /// Zooms the view window setup.
        /// </summary>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{ZoomViewWindowSetup}
        private void ZoomViewWindowSetup()
        {
            // Creates the zoom window once and reuses it. Show and hide only change its
            // visibility; the window is never closed here.
            maxi = new nqWpfZoomImageViewWindow();
            maxi.IsVisibleChanged += OnMaxiIsVisibleChanged;
            maxi.LocationChanged += OnMaxiLocationChanged;
            maxi.SizeChanged += OnMaxiSizeChanged;
            maxi.Topmost = false;
            // set bounds from previous 
            maxi.SetWindowLocation(m_Settings.DefectImageWindowBounds);

            // Makes the minimap drive the zoom window's viewer, so both views show the same zoom
            // region.
            mini.ZoomPartViewer = maxi.Viewer;
            this.mini.MouseDown += ZoomMimimap_MouseDown;
            mini.FillBackground = Brushes.White;
        }

        private void OnMaxiSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ImageViewWindowSizeUpdate(maxi.GetBounds());
        }

        private void OnMaxiLocationChanged(object sender, EventArgs e)
        {
            this.ImageViewWindowSizeUpdate(maxi.GetBounds());
        }

        private void OnMaxiIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reports bounds only when the window becomes hidden, so the last position is reported
            // before it goes out of view.
            if (!(bool)e.NewValue)
            {
                this.ImageViewWindowSizeUpdate(maxi.GetBounds());
            }
        }

        /// <summary>
        /// Zooms the mimimap mouse down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Data for the MouseButton</param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{ZoomMimimap_MouseDown}
        private void ZoomMimimap_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowImageView();
        }

        /// <summary>
        /// Sets the state of the zoom window, show or hide.
        /// </summary>
        /// <param name="show">if set to <c>true</c> [show].</param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{SetZoomWindowState}
        public void SetZoomWindowState(bool show)
        {
            if (show)
            {
                ShowImageView();
            }
            else
            {
                HideImageView();
            }
        }

        /// <summary>
        /// Hides the image view.
        /// </summary>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{HideImageView}
        public void HideImageView()
        {
            this.maxi.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the image view.
        /// </summary>
        /// <param name="isParentVisible"></param>
        /// <notes>
        /// It is possible for the image to be set to normal but still minimized. This method unminimzes the image.
        /// </notes>
        public void ShowImageView(bool isParentVisible = true)
        {
            // A hidden parent forces the zoom window hidden, even when ShowDefectImage is asked to
            // show it.
            if (!isParentVisible)
            {
                HideImageView();
            }
            else
            {
                maxi.Visibility = Visibility.Visible;

                // Setting Visibility alone does not restore a minimized window, so the state is
                // set back to Normal as well.
                if (maxi.WindowState == WindowState.Minimized)
                {
                    maxi.WindowState = WindowState.Normal;
                }
            }

        }

        /// <summary>
        /// reset image view controller
        /// </summary>
        public void ResetView()
        {
            // Resets the shared rotation for all instances as well as clearing this instance's
            // images.
            rotateByDegrees = 180;
            referenceSource = null;
            defectMaskSource = null;
            defectImageSource = null;
            lastWasteInfo = null;
            mini.Bitmap = null;
            mini.BitmapOverlay = null;
            mini.WasteInfo = null;
            maxi.Bitmap = null;
            maxi.BitmapOverlay = null;
            maxi.WasteInfo = null;
        }

        /// <summary>
        /// Shows the defect image.
        /// </summary>
        /// <param name="buffers">The buffers.</param>
        /// <param name="wasteInfo">The waste information.</param>
        /// <param name="rotate"></param>
        /// <param name="zoomBounds"></param>
        /// <param name="isParentVisisble"></param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{ShowDefectImage}
        public void ShowDefectImage(
            RewinderImageBuffer buffers,
            IWasteInfo wasteInfo,
            bool rotate,
            Rect? zoomBounds,
            bool isParentVisisble = true)
        {
            // A failed attempt is retried once after 10 ms. If the retry fails too, the error is
            // dropped and the previous images may stay on screen. The view is shown either way.
            try
            {
                AssignDefectImage(
                    buffers.CroppedReferenceImage,
                    buffers.CroppedDefectImage,
                    buffers.CroppedDefectMask,
                    wasteInfo,
                    rotate,
                    zoomBounds);
            }
            catch
            {
                try
                {
                    Thread.Sleep(10);

                    AssignDefectImage(
                        buffers.CroppedReferenceImage,
                        buffers.CroppedDefectImage,
                        buffers.CroppedDefectMask,
                        wasteInfo,
                        rotate,
                        zoomBounds);
                }
                catch
                {
                    // Oh well, bad luck, probably we are closing of the program.
                }
            }

            ShowImageView(isParentVisisble);
        }

        /// <summary>
        /// Assigns the defect image.
        /// </summary>
        /// <param name="aReferenceImageBuffer">The a reference image buffer.</param>
        /// <param name="aDefectImageBuffer">The a defect image buffer.</param>
        /// <param name="aDefectMaskImageBuffer">The a defect mask image buffer.</param>
        /// <param name="wasteInfo">The waste information.</param>
        /// <param name="rotated">if set to <c>true</c> [rotated].</param>
        /// <param name="zoomBounds"></param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{AssignDefectImage}
        private void AssignDefectImage(
            Native.ExclusiveNativeBuffer aReferenceImageBuffer,
            Native.ExclusiveNativeBuffer aDefectImageBuffer,
            Native.ExclusiveNativeBuffer aDefectMaskImageBuffer,
            IWasteInfo wasteInfo,
            bool rotated,
            Rect? zoomBounds)
        {
            // A buffer with zero rows or columns in use is not drawn. SetImages then clears that
            // view, because GetBitmap returns null for it.
            bool useDefectMask = aDefectMaskImageBuffer.ColumnsInUse > 0 && aDefectMaskImageBuffer.RowsInUse > 0;
            bool useDefectImage = aDefectImageBuffer.ColumnsInUse > 0 && aDefectImageBuffer.RowsInUse > 0;
            bool useReference = aReferenceImageBuffer.ColumnsInUse > 0 && aReferenceImageBuffer.RowsInUse > 0;

            if (useDefectMask)
            {
                // Writes into the cached bitmap field by ref, so the bitmap can be reused or
                // replaced. Bitmaps for unused buffers are left as they were.
                nqBufferUtilities.Create8BitIndexedImage(
                    aDefectMaskImageBuffer,
                    m_DefectOverlayBitmapPalette,
                    ref defectMaskImage,
                    DpiX,
                    DpiY,
                    0);
            }

            if (useDefectImage)
            {
                nqBufferUtilities.CreateBgr32Image(
                    aDefectImageBuffer,
                    ref defectImage,
                    DpiX,
                    DpiY,
                    0);
            }

            if (useReference)
            {
                nqBufferUtilities.CreateBgr32Image(
                    aReferenceImageBuffer,
                    ref referenceImage,
                    DpiX,
                    DpiY,
                    0);
            }

            SetImages(rotated, useDefectMask, useDefectImage, useReference, wasteInfo);
            // Updates the zoom after the new bitmaps are set, passing the same rotation flag.
            mini.UpdateZoom(zoomBounds, rotated);
        }



        /// <summary>
        /// Sets the images.
        /// </summary>
        /// <param name="rotate">if set to <c>true</c> [rotate].</param>
        /// <param name="useDefectMask">if set to <c>true</c> [use defect mask].</param>
        /// <param name="useDefectImage">if set to <c>true</c> [use defect image].</param>
        /// <param name="useReference">if set to <c>true</c> [use reference].</param>
        /// <param name="wasteInfo">The waste information.</param>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{SetImages}
        private void SetImages(
                bool rotate,
                bool useDefectMask,
                bool useDefectImage,
                bool useReference,
                IWasteInfo wasteInfo = null)
        {
            // The reference goes only to the minimap and the defect image only to the zoom window.
            // Both share the same mask overlay.
            referenceSource = GetBitmap(useReference, rotate, referenceImage);
            defectMaskSource = GetBitmap(useDefectMask, rotate, defectMaskImage);
            defectImageSource = GetBitmap(useDefectImage, rotate, defectImage);
            lastWasteInfo = wasteInfo;

            mini.Bitmap = referenceSource;
            mini.BitmapOverlay = defectMaskSource;
            mini.WasteInfo = wasteInfo;

            maxi.Bitmap = defectImageSource;
            maxi.BitmapOverlay = defectMaskSource;
            maxi.WasteInfo = wasteInfo;
        }


        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        /// <param name="inUse">if set to <c>true</c> [in use].</param>
        /// <param name="rotate">if set to <c>true</c> [rotate].</param>
        /// <param name="bmp">The BMP.</param>
        /// <returns></returns>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{GetBitmap}
        private BitmapSource GetBitmap(bool inUse, bool rotate, nqDynamicWriteableBitmap bmp)
        {
            if (!inUse)
            {
                return null;
            }

            // Each call wraps the raw bitmap in a new TransformedBitmap, so a rotated result is
            // never rotated a second time.
            return rotate ? RotateBitmap(bmp.Source) : bmp.Source;
        }

        /// <summary>
        /// Rotates the bitmap.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{RotateBitmap}
        private static BitmapSource RotateBitmap(BitmapSource source)
        {
            TransformedBitmap newBitmap = new TransformedBitmap();
            newBitmap.BeginInit();
            newBitmap.Source = source;
            newBitmap.Transform = new RotateTransform(rotateByDegrees);
            newBitmap.EndInit();
            return newBitmap;
        }


        /// <summary>
        /// Rotates the images.
        /// </summary>
        /// <res>false</res>
        /// PlugInWikiDoc{xref:JalbeNix.QLink.UI.DefectImageViewController}{RotateImages}
        internal void RotateImages()
        {
            // The angle is flipped before the images are rebuilt, and SetImages is then called
            // with rotate true. With the angle at 0 the images are shown unrotated.
            rotateByDegrees = rotateByDegrees != 0 ? 0 : 180;

            // Sizes are read from the last displayed sources. Null counts as unused, because a
            // lifted comparison with null gives false.
            bool useDefectMask = defectMaskSource?.PixelWidth > 0
                                 && defectMaskSource?.PixelHeight > 0;
            bool useDefectImage = defectImageSource?.PixelWidth > 0
                                  && defectImageSource?.PixelHeight > 0;
            bool useReference = referenceSource?.PixelWidth > 0
                                && referenceSource?.PixelHeight > 0;

            // The last waste information is passed again, so both views keep their WasteInfo after a rotation.
            SetImages(
                true,
                useDefectMask,
                useDefectImage,
                useReference,
                lastWasteInfo);
        }

        private BitmapSource referenceSource;
        private BitmapSource defectMaskSource;
        private BitmapSource defectImageSource;
        private IWasteInfo lastWasteInfo;
        private nqWpfZoomPartMinimap mini;
        private nqWpfZoomImageViewWindow maxi;
        private nqDynamicWriteableBitmap defectMaskImage;
        private nqDynamicWriteableBitmap defectImage;
        private nqDynamicWriteableBitmap referenceImage;
        /// <summary>
        /// Looked up on every access, so each use sees the currently registered settings object.
        /// </summary>
        private IZoneProcessingSystemSettings ZoneProcessingSettings { get { return ServiceRegistry.ServiceExtensions.Settings[SettingsType.ZoneProcessing] as IZoneProcessingSystemSettings; } }
    }
}
