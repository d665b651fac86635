/*
 * Kinds of role, from functional roles to observers and presentation sites.
 */
namespace R3.Avalanche.Types
{
	public enum RoleType
	{
		FunctionalRole,
		Observer,
		PresentationSite,
		TabletopParticipant,
		Unknown,
		PresentationSiteWithoutFacilitator,
	}
}
