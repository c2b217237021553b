using ImagingCore.Contracts;
namespace ImagingCore
{
    /// <summary>
    /// Only switches the measure to squared differences; all state and cleanup come from
    /// RegistrationBase.
    /// </summary>
    public class SumOfSquaredDifferencesAvx2 : RegistrationBase, IRegistration
    {
        public SumOfSquaredDifferencesAvx2()
        {
        }

        protected override bool SquaredDifferences
        {
            get { return true; }
        }

    }
}
