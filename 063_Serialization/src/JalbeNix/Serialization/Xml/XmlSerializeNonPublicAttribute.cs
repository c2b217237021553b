using System;

namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Serializes a member the serializer would otherwise leave out: a non-public field or
	/// property, or a public property whose setter is private or protected.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class XmlSerializeNonPublicAttribute : Attribute
	{
	}
}
