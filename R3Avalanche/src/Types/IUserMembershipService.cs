using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public interface IUserMembershipService
	{
		/// <summary>
		/// Returns nothing, so unavailability can only surface as an exception.
		/// </summary>
		void TestAvailability();

		UserDetails GetUserDetails(string login);
		UserDetails[] GetUserList();
		void AddNewUser(UserDetails newUserDetails);
		/// <summary>
		/// CanAddNewUser and CanUserBeDeleted pair with AddNewUser and DeleteUser, so a caller can
		/// check before acting.
		/// </summary>
		bool CanAddNewUser(UserDetails newUserDetails);
		void DeleteUser(string userToRemove);
		bool CanUserBeDeleted(string userToRemove);
		void UpdateUserDeletability(string userToDelete, bool deletable);
		void UpdateUserDetails(UserDetails userDetails);
		/// <summary>
		/// Returns the outcome as a bool and the user's details through userDetails.
		/// </summary>
		bool ValidateMembership(string username, VolatileEncryptedString password, out UserDetails userDetails);

        ProviderSourceTypes ProviderType { get; }

        /// <summary>
        /// Gets whether the user is disabled.  A disabled user has no access to the application.
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        bool IsUserDisabled(string login);
    }
}
