namespace JalbeNix.Serialization.Xml // 2010 06 07
{
	/// <summary>
	/// Options for how to update the model with this record, with no update, merge, override, or update from File
	/// </summary>
	public enum nqUpdateMethod
	{
		/// <summary>
		/// No update method is specified in code.  This is updated to either Override, or FromFile when attributed
		/// </summary>
		None        = 0,

		/// <summary>
		/// when a member is both declared by the code, and defined by the serialization, this prevents serialization
		/// from updating the member with the serialized data
		/// __in general: this_wont_update_data__
		/// </summary>
		Skip,

		/// <summary>
		/// Attempts to preserve existing elements/members by effectively merging the 
		/// __in general: <see cref="Skip"/> is a more flexible way to do this__
		/// </summary>
		Preserve,

		/// <summary>
		/// The default way to serialize objects, it writes the values to the member's regardless as to what type/when it is declared causing conflicts
		/// __in general: this_will_update_data__
		/// </summary>
		Override,

		/// <summary>
		/// same as override, but it indicates that the value was updated from an external file
		/// __in general: this_will_update_data__
		/// </summary>
		FromFile,
	}
}
