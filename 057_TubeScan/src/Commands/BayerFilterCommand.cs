/*
 * Gets, lists or sets the camera's Bayer mode over a command connection. Each call picks one of
 * two back ends through CameraSettings.UseVision. With vision on, all three operations go to the
 * vision instance's Bayer definitions. Otherwise the mode is an nqBayerFilter kept as a string in
 * the camera settings, and setting it also passes its color conversion mode to the stripe cameras.
 * Either way, a set ends by discarding the reference image.
 */
using CameraLogic;
using TubeContracts.Hardware;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;
using TubeHardware;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan.Commands
{
    public class BayerFilterCommand : Command
    {
        private const string COMMAND = "bayerfilter";

        public BayerFilterCommand() : base(COMMAND)
        { }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            // No arguments means a read of the current mode.
            if (string.IsNullOrWhiteSpace(args))
            {
                return "result: " + (CameraSettings.UseVision
                    ? ((uEyeThreadClass) Brilato.Core.Vision.Instance).GetCurrentBayerDefinitionFromVisionMaster()
                    : ((nqBayerFilter) CameraSettings.BayerFilter).ToGuiString());
            }

            else if (args.ToLowerInvariant() == "list")
            {
                // The "list" comparison ignores case but not surrounding spaces, so " list "
                // reaches the set branch as the name "list".
                var names = CameraSettings.UseVision
                    ? ((uEyeThreadClass) Brilato.Core.Vision.Instance).GetBayerDefinitionsFromVisionMaster()
                    : nqBayerFilter.GUINames();

                return "result: {" + string.Join(", ", names) + "}";
            }
            else
            {
                if (CameraSettings.UseVision)
                {
                    ((uEyeThreadClass) Brilato.Core.Vision.Instance).SetCurrentBayerDefinition(args.Trim());
                }
                else
                { 
                    // The trimmed text is converted to nqBayerFilter and back. The setting
                    // therefore stores the converted value's string, and the same value supplies
                    // the color conversion mode.
                    var name = (nqBayerFilter)args.Trim();
                    CameraSettings.BayerFilter = (string)name;
                    ((uEyeThreadClass)Brilato.Core.Vision.Instance).SetCurrentColorConverterForStripeCameras(name.ColorConversionMode);
                }
                
                // Reached after either set path, so every mode change drops the current reference
                // image.
                ReferenceImageService.DiscardReferenceImage();
                return "result: true";
            }
        }

        public override string GetHelp()
        {
                    return "bayerfilter lists, gets or sets the bayer modes of the camera" + System.Environment.NewLine +
                         "Usage: bayerfilter # gets the current bayer mode" + System.Environment.NewLine +
                         "       bayerfilter list # lists all bayer modes" + System.Environment.NewLine +
                         "       bayerfilter <bayer_mode> # sets the bayer mode" + System.Environment.NewLine;
    }

        /// <summary>
        /// Both properties look up the registry on every access and do not cache the result.
        /// </summary>
        private ICameraSettings      CameraSettings      => ServiceExtensions.Settings[SettingsType.Camera] as ICameraSettings;
        private static IReferenceImageProvider ReferenceImageService => ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageProvider;
    }
}
