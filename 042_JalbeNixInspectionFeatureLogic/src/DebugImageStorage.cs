/*
 * Writes debug images of several in-memory image types into a named subfolder of the debug
 * directory, gated by a global setting. The constructor builds the saver through Refresh, and Save
 * picks the saver call by the image's runtime type, sharing one lock with Refresh.
 */
using AuxiliaryFunctions.IO;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using TubeContracts.Configuration;
using Brilato.Core;
using Brilato.Core.ImageProcessing;
using Native;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.InspectionFeatureLogic
{
    public abstract class DebugImageStorage
    {
        /// <summary>
        /// Subfolder name under Directories.PathDebug, kept so Refresh can rebuild the saver for
        /// the same location.
        /// </summary>
        protected string m_folder;

        public object LockObject { get; private set; } = new object();

        /// <summary>
        /// Read from the global settings on every access; it only affects Save through the saver
        /// that Refresh builds with it.
        /// </summary>
        protected bool DoSave => GlobalInspectionFeatureSettings.SaveInspectionFeatureDebugImages;

        public DebugImageStorage(string folder)
        {
            m_folder = folder;
            // Refresh runs here so Saver exists before the first Save.
            Refresh();
        }

        protected IGlobalInspectionFeatureSettings GlobalInspectionFeatureSettings => Settings[SettingsType.GlobalInspectionFeature] as IGlobalInspectionFeatureSettings;

        public DebugImageSaver Saver { get; protected set; }

        public void Refresh()
        {
            lock (LockObject)
            {
                Saver = new DebugImageSaver(Path.Combine(Directories.PathDebug, m_folder), DoSave);
            }
        }

        public void Save<T>(T image, string fileName)
        {
            // Returns without taking the lock when the saver reports saving is off.
            if (!Saver.DoSave)
                return;

            // Shares the lock with Refresh, so Saver is not replaced while a save is running.
            lock (LockObject)
            {
                // An image of any type not matched below is skipped without error.
                if (image is Image im)
                {
                    Saver.SaveFromImage(im, fileName);
                }
                else if (image is ExclusiveNativeBuffer buf)
                {
                    Saver.SaveFromBuffer(buf, fileName, false, false);
                }
                else if (image is Bitmap bmp)
                {
                    Saver.SaveFromBitmap(bmp, fileName);
                }
                else if (image is WpfImage wpf)
                {
                    Saver.SaveFromWriteableBitmap(wpf.Writeable, fileName);
                }
                else if (image is WriteableBitmap wbmp)
                {
                    Saver.SaveFromWriteableBitmap(wbmp, fileName);
                }
            }
        }
    }
}
