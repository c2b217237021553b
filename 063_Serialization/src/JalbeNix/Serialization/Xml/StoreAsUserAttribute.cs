using System;

namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Marks a member that is stored with the user's settings; MemberSerializationOptions.MemberStoreAsUser
	/// writes only these members, MemberStoreAsSystem all the others.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class StoreAsUserAttribute : Attribute
	{
	}
}
