/*
 * Enum of three member storage choices; DontCare is zero, the default value.
 */
namespace JalbeNix.Serialization
{
	public enum MemberSerializationOptions
	{
		DontCare = 0,
		MemberStoreAsSystem = 1,
		MemberStoreAsUser = 2
	}
}
