/*
 * Stores user records: lookup by login or by linked account information, listing, existence
 * checks, adding, updating, deleting and a per-user deletable flag. CanUserBeDeleted lets a caller
 * check a user before calling DeleteUser.
 */
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public interface IUserStore :IAvailabilityTestable
	{
        /// <summary>
        /// return null if user is invalid
        /// </summary>
        UserDetails GetUserDetails(string login);

        UserDetails[] GetUserList();

	    bool CheckUsernameExists(string username);

        void AddNewUser(UserDetails userDetails);
		void UpdateUserDetails(UserDetails userDetails);
		void UpdateUserDeletability(string login, bool deletable);

	    void DeleteUser(string login);

	    bool CanUserBeDeleted(string userToBeDeleted);

	    UserDetails GetUserDetailsByAccountInfo(UserAccountInformation accountInfo);
	}
}
