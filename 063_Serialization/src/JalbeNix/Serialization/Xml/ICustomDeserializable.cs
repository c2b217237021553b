namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Defines a contract that allows an object to act on certain parts of deserialization, eg. not deserialize when it is a copy in RestoreContext
	/// </summary>
	public interface ICustomDeserializable
	{
		/// <summary>
		/// Deserializing event, when set to false we have completed the object (raise events, start threads, whatever you need to do after the objects been deserialized, not while it is being deserialized)
		/// </summary>
		bool IsDeserializing { get; set; }
	}
}
