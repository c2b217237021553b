namespace Brilato.Licensing
{
	/// <summary>
	/// How a feature is licensed, as LicenseServiceImpl.GetLicenseType reports it.
	/// </summary>
	public enum LicenseType
	{
		Disabled,
		NeverExpires,
		WithExpirationDate
	}
}
