/*
 * Declares two WCF contracts for user handling. IUserServiceListener is a contract of one-way
 * notifications covering user connections, disconnections, detail and group changes, server
 * shutdown, pings and external username links. IUserServiceWCF is the server contract for active
 * users, login and logout, user and group management, clock and port queries, and external
 * username registration. One-way operations return to the caller before the other side handles
 * them, so the caller gets no result or fault back from them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Castle.DynamicProxy;
using Castle.DynamicProxy.Generators;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IUserServiceListener : IReconnectibleClient
    {
        #region WCF accessible methods

        /// <summary>
        /// Every listener operation is one-way, so the sender does not wait for the receiver to
        /// process a notification.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HandleUserConnected(string login);

        [OperationContract(IsOneWay = true)]
        void HandleUserDetailsChanged(UsersChangedEventArgs obj);

        [OperationContract(IsOneWay = true)]
        void HandleServerDisconnectionForServerShutdown();

        [OperationContract(IsOneWay = true)]
        void HandleUserDisconnected(string login);

        [OperationContract(IsOneWay = true)]
        void Ping();

        [OperationContract(IsOneWay = true)]
        void HandleUserGroupChanged();

        [OperationContract(IsOneWay = true)]
        void OnExternalSystemUserAssociationsChanged(Dictionary<string, string> skypeUsername);

        #endregion
    }

    /// <summary>
    /// The callback contract is declared as IReconnectibleClient rather than as
    /// IUserServiceListener.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
	public interface IUserServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
	{
		/// <summary>
		/// Each property in this contract reaches WCF through an OperationContract on its getter
		/// only.
		/// </summary>
		bool HasActiveUsers
        {
            [OperationContract] get;
        }

		string[] ActiveUserLogins
		{
            [OperationContract] get;
		}

		string[] ActiveUserNames
		{
            [OperationContract] get;
		}

		byte[] ServerSecurityKey
		{
            [OperationContract] get;
		}

		DateTime LastKnownTimestampUsed
		{
            [OperationContract] get;
		}

        #region WCF accessible methods

        /// <summary>
        /// LogoutUser is one-way, so the caller gets no confirmation and no fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LogoutUser(string login);

        [OperationContract]
        void AddUser(string login, UserDetails userDetails);

        [OperationContract]
        void RemoveUser(string login, string user);

        [OperationContract]
        void UpdateUserPassword(string login, VolatileEncryptedString oldPassword, VolatileEncryptedString newPassword);

        [OperationContract]
        void UpdateUserDetails(string login, UserDetails userDetails);

		[OperationContract]
		void UpdateUserDeletability(string login, string userToDelete, bool deletable);

		[OperationContract]
		DateTime GetServerSystemClockTime();

        [OperationContract]
        ServerConfiguration GetServerPortConfiguration();

        [OperationContract]
        UserDetails[] GetUsersList();

        [OperationContract]
        UserDetails GetUserDetails(string userLogin);

        [OperationContract]
        LoginUserResponse LoginUser(string username, VolatileEncryptedString password, string locationHash);

        [OperationContract]
        void AddNewGroup(string groupName);

        [OperationContract]
        void RemoveGroup(Guid roleId);

        [OperationContract]
        void AddUserToGroup(string userId, Guid groupId);

        [OperationContract]
        void RemoveUserFromGroup(string userId, Guid groupId);

        [OperationContract]
        GroupDetails GetGroup(Guid groupId);

        [OperationContract]
        List<GroupDetails> GetAllGroups();

        [OperationContract]
        Set<string> GetUsersInGroup(Guid groupId);

        [OperationContract]
        List<GroupDetails> GetGroupsForUser(string userId);

        [OperationContract]
        GetUsersInMyGroupsResponse GetUsersInMyGroups(string login);
        
        /// <summary>
        /// These two operations link an Avalanche login to a username on the external system named
        /// by externalSystemId, and remove that link; removing the link needs no username.
        /// </summary>
        [OperationContract]
        void RegisterExternalSystemUsername(string externalSystemId, string avalancheLogin, string externalSystemUsername);

        [OperationContract]
        void UnregisterExternalSystemUsername(string externalSystemId, string avalancheLogin);
        #endregion
    }
}
