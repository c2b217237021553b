/*
 * Declares three marker attributes with no state. The two logging markers may be applied only to
 * parameters, return values, fields and properties. The authentication marker has no usage
 * restriction.
 */
using System;

namespace TubeContracts.Infrastructure
{
    public class AuthenticationRequiredAttribute : Attribute
    {
        public AuthenticationRequiredAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public class NoLoggingAttribute : Attribute
    {
        public NoLoggingAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public class ForceLoggingAttribute : Attribute
    {
        public ForceLoggingAttribute()
        {
        }
    }
}
