/*
 * Uses RegistrationBase unchanged, so its searches sum absolute differences.
 */
using ImagingCore.Contracts;
namespace ImagingCore
{
    public class SumOfAbsoluteDifferencesAvx2 : RegistrationBase, IRegistration
    {
        public SumOfAbsoluteDifferencesAvx2()
        {

        }
    }
}
