/*
 * Declares a group store that adds groups, removes them by id or by name, adds and removes users,
 * and reads groups and their members.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Handles methods to access the groups stored with the users information in the database
    /// </summary>
    public interface IGroupStore : IAvailabilityTestable
    {
        GroupDetails AddNewGroup(string groupName);
        void RemoveGroup(Guid groupId);
        void RemoveGroup(string groupName);
        void AddUserToGroup(string userLogin, Guid groupId);
        void RemoveUserFromGroup(string userLogin, Guid groupId);
        GroupDetails GetGroup(Guid groupId);
        List<GroupDetails> GetAllGroups();
        List<GroupDetails> GetGroupsForUser(string userLogin);
        GroupDetails GetGroup(string groupName);
        Set<string> GetUsersInGroup(Guid groupId);
        /// <summary>
        /// Returns two lists in one call through out parameters: the users and the groups visible
        /// to the given login.
        /// </summary>
        void GetUsersInMyGroups(string login, out List<string> visibleUsers, out List<GroupDetails> visibleGroups);
    }
}
