using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// The rules of the PDF comparison of the reference: available with the PdfComparison licence
    /// feature; inspection may start once the reference was compared, or without comparison when
    /// the settings allow it.
    /// </summary>
    public static class PdfComparisonConfigurationExtension
    {
        private static bool ReferenceCompared =>
            ServiceExtensions.Services[ServiceType.ReferenceValidation] is IReferenceValidationService validation && validation.ReferenceImageComparedAgainstPDF;

        public static bool IsEnabled(PdfComparisonSettings settings)
        {
            return ServiceExtensions.Services[ServiceType.License] is ILicenseService license && license.IsLicenseFeatureEnabled(Licenses.PdfComparison);
        }

        public static bool IsInspectionAllowed(PdfComparisonSettings settings)
        {
            return !IsEnabled(settings) || settings.InspectionWithoutComparison || ReferenceCompared;
        }

        /// <summary>
        /// True when the comparison window is to be opened now: the comparison opens
        /// automatically, and the reference was not compared yet or may be validated again.
        /// </summary>
        public static bool ShowInspectionWindow(PdfComparisonSettings settings)
        {
            return IsEnabled(settings) && settings.OpenComparisonAutomatically && (!ReferenceCompared || settings.MultipleValidationsAllowed);
        }
    }
}
