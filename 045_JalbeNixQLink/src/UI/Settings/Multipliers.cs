/*
 * Time spans in seconds, since Hours is 60 * 60, running from Immediate (0) to Never
 * (uint.MaxValue).
 */
namespace JalbeNix.QLink.UI.Settings
{
	public enum Multipliers : uint
	{
		Immediate = 0,
		Hours = 60 * 60,
		Days = Hours * 24,
		Weeks = Days * 7,
		/// <summary>
		/// A month is 30.4 days: 86400 * 304 / 10 = 2626560.
		/// </summary>
		Months = Days * 304 / 10,
		Years = Days * 36525 / 100,
		Never = uint.MaxValue
	}
}
