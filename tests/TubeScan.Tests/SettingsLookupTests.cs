using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using TubeContracts.Configuration;
using Xunit;

namespace TubeScan.Tests
{
    public class SettingsLookupTests
    {
        /// <summary>
        /// The settings the readers look up and cast (036 StripeCameraControl, 044 the PDF comparison, 056
        /// BlobFilterExtensions), as TubeScan's start registers them.
        /// </summary>
        [Fact]
        public void TheStartsSettingsAnswerTheInterfacesTheirReadersCastTo()
        {
            StartTests.OnOwnRegistry(() =>
            {
                StartTests.StartOnEmptyConfig(withLicense: false);
                ServiceExtensions.Services.Initialize();

                Assert.IsAssignableFrom<IAoiSettings>(ServiceExtensions.Settings[SettingsType.ImageAcquisition]);
                Assert.IsAssignableFrom<IPdfComparisonConfiguration>(ServiceExtensions.Settings[SettingsType.PdfComparison]);
                Assert.IsAssignableFrom<IDefectViewEnhancementSettings>(ServiceExtensions.Settings[SettingsType.DefectViewEnhancement]);
            });
        }
    }
}
