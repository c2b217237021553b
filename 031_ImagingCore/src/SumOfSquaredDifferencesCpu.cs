using ImagingCore.Contracts;
namespace ImagingCore
{
    /// <summary>
    /// Only switches the measure to squared differences; all state and cleanup come from
    /// RegistrationBase.
    /// </summary>
    public class SumOfSquaredDifferencesCpu : RegistrationBase, IRegistration
    {
        public SumOfSquaredDifferencesCpu()
        {
        }

        protected override bool SquaredDifferences
        {
            get { return true; }
        }
    }
}
