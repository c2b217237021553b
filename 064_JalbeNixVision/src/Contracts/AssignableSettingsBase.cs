using AuxiliaryFunctions;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// This base class implements the Assign-Function which simply copies the properties values from another instance found in the function arguments to this instance.
    /// </summary>
    public class AssignableSettingsBase
    {
        /// <summary>
        /// Copies property values from other onto this instance through the reflection helper.
        /// </summary>
        public virtual void Assign(object other)
        {
            Reflection.AssignFromOther(other, this);
        }
        /// <summary>
        /// Same as Assign, skipping the named properties.
        /// </summary>
        protected virtual void Assign(object other, params string[] ignore)
        {
            Reflection.AssignFromOther(other, this, ignore);
        }
    }
}
