/*
 * Licence levels, from None up through the demo and sales-kit variants.
 */
namespace R3.Avalanche.Types
{
	public enum LicenceValues
	{
		None,
		Basic,
		Advanced,
		Avalanche,
		SalesKit,
		CrippledDemo,
		FullDemo,
	}
}
