/*
 * Builds full paths for per-camera configuration files inside one config directory. White balance
 * bitmaps are keyed by camera model and serial number, with an optional angled variant. A default
 * white balance bitmap is keyed by model only. A reflective-bright settings file is named after
 * the camera's default settings file. The Has… properties check the disk again on every read, so
 * their result follows files being added or removed.
 */
namespace JalbeNix.CameraLogic.CameraControl
{
    using System.IO;

    using JalbeNix.Vision.Contracts;

    public class CameraSpec
    {
        #region Constants

        public const string ReflectiveBrightSettingsSuffix = "_ReflectiveBright";
        private const char separator = '_';
        private const string whiteBalancePrefix = "WhiteBalance";
        private const string whiteBalanceFileExtension = ".bmp";
        private const string partAngled = "Angled";
        private const string cameraMode = "Stripe";

        #endregion

        private readonly string configPath;

        private readonly IAcquisitionDevice camera;


        public bool HasReflectiveBrightConfiguration
        {
            get
            {
                return File.Exists(GetReflectiveBrightSettingsFileName());
            }
        }

        public bool HasWhiteBalanceConfiguration
        {
            get
            {
                // True if either the straight or the angled camera-specific bitmap exists; the
                // model-only default file is not counted here.
                return File.Exists(GetWhiteBalanceFilename()) || File.Exists(GetWhiteBalanceFilename(true));
            }    
        }

        public CameraSpec(IAcquisitionDevice camera, string configPath)
        {
            this.camera = camera;
            this.configPath = configPath;
        }

        /// <summary>
        /// For model "M" and serial "S" this gives WhiteBalance_M_Stripe_S.bmp, or
        /// WhiteBalance_Angled_M_Stripe_S.bmp when isAngled is true.
        /// </summary>
        public string GetWhiteBalanceFilename(bool isAngled = false)
        {
            var filename = GetWhiteBalanceFilenameWithoutExtension(isAngled);
            return MakeFullPathWithExtension(filename, whiteBalanceFileExtension);
        }

        /// <summary>
        /// Same name without the serial number and never angled, e.g. WhiteBalance_M_Stripe.bmp for
        /// model "M".
        /// </summary>
        public string GetDefaultWhiteBalanceFilename()
        {
            return MakeFullPathWithExtension(GetStartOfWhiteBalanceFilename(), whiteBalanceFileExtension);
        }

        private string GetWhiteBalanceFilenameWithoutExtension(bool isAngled = false)
        {
            var filename = GetStartOfWhiteBalanceFilename(isAngled);
            filename += separator + camera.SerialNumber;
            return filename;
        }

        private string GetStartOfWhiteBalanceFilename(bool isAngled = false)
        {
            var modelNumber = camera.Model;
            var filename = whiteBalancePrefix + separator;
            if (isAngled)
            {
                filename += partAngled + separator;
            }
            filename += modelNumber + separator + cameraMode;
            return filename;
        }

        private string GetReflectiveBrightSettingsFileName()
        {
            // Path.GetFileNameWithoutExtension drops both the directory and the extension of the
            // default settings file. The suffix and the settings extension are then appended, and
            // the result is placed in configPath rather than the original folder.
            return MakeFullPathWithExtension(Path.GetFileNameWithoutExtension(camera.Settings.DefaultFileName) + ReflectiveBrightSettingsSuffix,
                camera.Settings.SettingsFileExtension);
        }

        /// <summary>
        /// The extension is appended as given, so it must carry its own leading dot, as
        /// whiteBalanceFileExtension does.
        /// </summary>
        private string MakeFullPathWithExtension(string filename, string ext)
        {
            return Path.Combine(configPath, filename + ext);
        }
    }
}
