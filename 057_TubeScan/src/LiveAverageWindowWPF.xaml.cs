/*
 * Shows externally supplied frames in the window's image control, taken either from a native
 * acquisition buffer or from a GDI+ bitmap in simulation. Both public entry points pass a raw
 * pointer and a stride to one routine. That routine copies the pixels into a WriteableBitmap that
 * is kept between calls, and closing the window only hides it.
 */
namespace TubeScan
{
  using System;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using AuxiliaryFunctions.Hardware;
  using Native;

  /// <summary>
  /// Interaction logic for LiveAverageWindowWPF.xaml
  /// </summary>
  public partial class LiveAverageWindowWPF : Window
  {
    private readonly int DPI_X;
    private readonly int DPI_Y;
    private WriteableBitmap iWBitmap = null;

    public LiveAverageWindowWPF()
    {
      DPI_X = ScreenInformations.SystemDpiX;
      DPI_Y = ScreenInformations.SystemDpiY;
      InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Cancelling the close and hiding instead keeps this window and its cached bitmap alive, so
      // it can be shown again for later frames.
      e.Cancel = true;
      base.OnClosing(e);
      Hide();
    }

    public void ShowWPFImage(ExclusiveNativeBuffer aBuffer, int ShowWidth, int ShowHeight, PixelFormat aPF)
    {
      ShowImageFromData(aBuffer.MemoryPtr, aBuffer.Stride, ShowWidth, ShowHeight, aPF);
    }

    public void ShowWPFImageSimulation(System.Drawing.Bitmap aBitmap, int NoOfBuffer, int ShowWidth, int ShowHeight, PixelFormat aPF)
    {
      var rect = new System.Drawing.Rectangle(0, 0, ShowWidth, ShowHeight);
      // The lock uses the bitmap's own pixel format, so aPF must describe the same layout;
      // unlocking waits until WritePixels has copied the bits.
      var bitmapData = aBitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, aBitmap.PixelFormat);
      ShowImageFromData(bitmapData.Scan0, bitmapData.Stride, ShowWidth, ShowHeight, aPF);
      aBitmap.UnlockBits(bitmapData);
    }

    private void ShowImageFromData(IntPtr aData, int aStride, int ShowWidth, int ShowHeight, PixelFormat aPF)
    {
      // The bitmap is rebuilt only when width, height or format change, so a stream of equal
      // frames writes into one buffer.
      if (iWBitmap == null || iWBitmap.PixelWidth != ShowWidth || iWBitmap.PixelHeight != ShowHeight || iWBitmap.Format != aPF)
      {
        iWBitmap = new WriteableBitmap(ShowWidth, ShowHeight, 72, 72, aPF, null);
      }

      // The bytes read are stride times height, e.g. stride 1024 and 512 rows read 524288 bytes
      // from aData.
      iWBitmap.WritePixels(new Int32Rect(0, 0, ShowWidth, ShowHeight), aData, aStride * ShowHeight, aStride);
      ShowImage(iWBitmap);
    }

    private void ShowImage(BitmapSource aWpfImg)
    {
      LiveAverageImage.Stretch = Stretch.Uniform;
      LiveAverageImage.Source = aWpfImg;
    }
  }
}
