/*
 * Extension methods that decide QLink access by checking several adherence-server license features
 * and passing when any one of them is enabled.
 */
using Brilato.Licensing;

namespace TubeSystem.Objects.Orders
{
    internal static class LicenseServiceExtension
    {
        /// <summary>
        /// Any of three features grants write access. IsReadableQLink also checks all three, so a
        /// writable licence is always readable too.
        /// </summary>
        public static bool IsWritableQLink(this ILicenseService lic)
        {
            return lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerManualModification) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerManualModificationRestricted) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerWarpRatio);
        }

        /// <summary>
        /// Read access accepts a wider set, including the view-only and MES features.
        /// </summary>
        public static bool IsReadableQLink(this ILicenseService lic)
        {
            return lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerView) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerManualModification) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerManualModificationRestricted) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerMesUnnumberedCoils) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerWarpRatio) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerWarpRatioWaste) ||
                   lic.IsLicenseFeatureEnabled(Licenses.AdherenceServerMesSkipCoil);
        }
    }
}
