/*
 * Supplies user details, either as the full list or for one login.
 */
namespace R3.Avalanche.Types
{
	public interface IUserDetailsSource : IUserDetailsEventSource
	{
		UserDetails[] GetUsersList();
		UserDetails GetUserDetails(string login);
	}
}
