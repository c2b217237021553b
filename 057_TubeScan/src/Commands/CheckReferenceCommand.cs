/*
 * Answers with one number for the current reference image: the mean of the values from
 * CalculateAverageGrayValue, written in invariant culture. It returns -1 when no reference image
 * has ever been taken.
 */
using System.Linq;
using Brilato.Core.ImageProcessing;
using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan.Commands
{
    class CheckReferenceCommand : Command
    {
        private const string COMMAND = "checkreference";

        public CheckReferenceCommand() :base(COMMAND, null, false)

        {
        }

        /// <summary>
        /// Resolved once, when the command object is created, so the reference service has to be
        /// registered by then.
        /// </summary>
        private readonly IReferenceImageService m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;

        public override string Execute(ICommandClient client, string command, string args)
        {
            string result;
            if (m_ReferenceImageService.VeryFirstReferenceImageHasBeenTaken)
            {
                // The using block disposes the Image wrapper once the average is computed.
                using (Image referenceImage = new Image(m_ReferenceImageService.ReferenceImage, false))
                {
                    double average = referenceImage.CalculateAverageGrayValue().Average();
                    result = average.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else
            {
                return "-1";
            }

            return result;
        }

        public override string GetHelp() => $"{COMMAND} # tests the reference image for certain properties";
    }
}
