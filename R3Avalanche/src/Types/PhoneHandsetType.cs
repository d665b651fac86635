/*
 * Tells whether a handset is an office desk phone or a mobile phone.
 */
namespace R3.Avalanche.Types
{
	public enum PhoneHandsetType
	{
		OfficeDesk,
		MobilePhone
	}
}
