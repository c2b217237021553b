/*
 * Writes a two-pixel zone map into a fresh job directory, makes the storage service report that
 * directory and registers an overlay transparency of 255, then lets DrawMask paint onto a white
 * bitmap. The pixel painted blue in the map must come out exactly blue, and the pixel left unset
 * in the map must stay white.
 */
using System.Drawing;
using System.IO;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    public class ZoneProcessingTests
    {
        /// <summary>
        /// ZoneProcessingSettings implements IZoneProcessingSystemSettings, whose defect view
        /// palette is a WPF type, so like the buffers it only loads where PresentationCore is.
        /// </summary>
        [BufferFact]
        public void DrawMask_BlendsThePaintedZonesWithTheRegisteredOverlayTransparency()
        {
            Isolated.Run(() =>
            {
                // A random name gives each run its own directory, so runs do not share a map file.
                var job = Path.Combine(Path.GetTempPath(), "ZoneProcessingTests", Path.GetRandomFileName());
                Directory.CreateDirectory(job);
                using (var map = new Bitmap(2, 1))
                {
                    map.SetPixel(0, 0, Color.FromArgb(255, 0, 0, 255));
                    map.Save(Path.Combine(job, nqZoneProcessing.PixelMapFileName));
                }
                var storage = Fake.Of(typeof(IStorage)).Proxy;
                Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage)
                    .Answer("CurrentJobDirectory", job);
                // At 255 the expected result is the map colour replacing white outright, which
                // lets the assertion compare exact colours.
                new ZoneProcessingSettings { PixelMapOverlayTransparency = 255 }.Register();
                Isolated.InitializeServices();

                using (var bitmap = new Bitmap(2, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    bitmap.SetPixel(0, 0, Color.White);
                    bitmap.SetPixel(1, 0, Color.White);

                    // The image shares the 32-bit bitmap it is made of.
                    new nqZoneProcessing().DrawMask(new Brilato.Core.ImageProcessing.Image(bitmap, "reference"), null);

                    Assert.Equal(Color.FromArgb(255, 0, 0, 255).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                    // Only pixel (0,0) was set in the map, so pixel (1,0) is expected to be
                    // unchanged.
                    Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
                }
            });
        }
    }
}
