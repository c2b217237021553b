/*
 * Base class for one settings update step. It holds the version the step targets, and
 * CheckRequired marks the step as needed when the given version is lower. Subclasses supply
 * Prepare and Apply.
 */
using NLog;
using System;

namespace TubeUpdate
{
    internal abstract class Update
    {
        internal Update(Version version)
        {
            RequiredBy = version;
        }
        internal Version RequiredBy { get; private set; }

        internal bool IsRequired { get; private set; }

        public bool CheckRequired(Version version)
        {
            IsRequired = version < RequiredBy;
            return IsRequired;
        }
        internal abstract void Prepare(CompatibilityInfo info);

        internal abstract void Apply(CompatibilityInfo info);
    }
}
