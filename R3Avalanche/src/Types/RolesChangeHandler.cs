/*
 * Sender-plus-arguments handler raised when the roles change.
 */
namespace R3.Avalanche.Types
{
	public delegate void RolesChangeHandler(object sender, RolesChangeArgs args);
}
