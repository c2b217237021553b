/*
 * A marker attribute with no members, so code that reflects over attributes can only test whether
 * it is present.
 */
using System;

namespace TubeContracts.Attributes
{
    public class AsDefaultIgnoreAttribute : Attribute
    {
    }
}
