/*
 * Stores user groups and memberships through NHibernate, while the built-in Everyone group is
 * handled in code rather than in the table. Groups are db_usergroup rows keyed by the string form
 * of their GUID; memberships are db_groupassignment rows pairing a group with a login. Each public
 * method opens its own session and transaction: writes commit, reads only dispose. Everyone needs
 * no query: looked up by id it is returned directly, its members are every db_user login, it is
 * appended to group lists, and adding or removing its members is refused. AddNewGroup and
 * RemoveGroup(Guid) first call other public methods, each in its own session.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Store.NH
{
    public class GroupStore : IGroupStore, IAvailabilityTestable
    {
        /// <summary>
        /// Every public method opens a fresh session from this factory; nothing is cached between
        /// calls.
        /// </summary>
        private readonly ISessionFactory sessionFactory;

        public GroupStore(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        #region IAvailabilityTestable Members

        /// <summary>
        /// Does nothing and opens no session, so it returns without touching the database.
        /// </summary>
        public void TestAvailability()
        {
        }

        #endregion

        #region IGroupStore Members

        public GroupDetails AddNewGroup(string groupName)
        {
            // Both the reserved-name check and the duplicate lookup by name run before the write
            // session is opened; GetGroup uses a session of its own.
            if (GroupDetails.IsSpecialGroup(groupName))
                throw new ArgumentException("This group name is reserved by Avalanche.");

            if (GetGroup(groupName) != null)
                throw new ArgumentException(string.Format("Group with name {0} already exists.", groupName));

            // The id is generated here, and the returned details carry the same id and name that
            // were saved.
            GroupDetails group = new GroupDetails(Guid.NewGuid(), groupName);
            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    // Create a usergroup object and save it
                    db_usergroup userGroup = new db_usergroup(group.GroupId.ToString(), group.GroupName);
                    session.Save(userGroup);
                    tx.Commit();
                }

            return group;
        }

        public void RemoveGroup(Guid groupId)
        {
            if (GroupDetails.IsSpecialGroup(groupId))
                throw new ArgumentException("This group name is reserved by Avalanche.");

            // Deletion is refused while any assignment row for the group remains.
            if (GetUsersInGroup(groupId).Count > 0)
                throw new ArgumentException("Can't remove a group that still has users in it.");

            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    db_usergroup userGroup = getUserGroupFromId(session, groupId);
                    // An unknown id deletes nothing; the transaction is disposed uncommitted and
                    // no error is raised.
                    if (userGroup != null)
                    {
                        session.Delete(userGroup);
                        tx.Commit();
                    }
                }
        }

        public void RemoveGroup(string groupName)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    // Deletes the group whose groupname matches; a name with no row changes
                    // nothing.
                    db_usergroup userGroup = getUserGroupFromName(session, groupName);
                    if (userGroup != null)
                    {
                        session.Delete(userGroup);
                        tx.Commit();
                    }
                }
        }

        private db_usergroup getUserGroupFromId(ISession session, Guid groupId)
        {
            // Looks up by primary key, which is the GUID as a string; NHibernate's Get returns
            // null when no row exists.
            return session.Get<db_usergroup>(groupId.ToString());
        }

        private db_usergroup getUserGroupFromName(ISession session, string groupName)
        {
            ICriteria criteria = session.CreateCriteria<db_usergroup>();
            criteria.Add(Restrictions.Eq("groupname", groupName));

            // UniqueResult throws if several groups share the name; AddNewGroup checks names
            // through this lookup before inserting.
            return criteria.UniqueResult<db_usergroup>();
        }

        public void AddUserToGroup(String userLogin, Guid groupId)
        {
            if (GroupDetails.Everyone.GroupId == groupId)
                throw new ArgumentException("You can't add user to group Everyone.");

            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    // Load supplies a group reference without running a select, so a group id with
                    // no row is not detected at this point.
                    db_groupassignment assignment = new db_groupassignment(session.Load<db_usergroup>(groupId.ToString()), userLogin);                    
                    session.SaveOrUpdate(assignment);

                    tx.Commit();
                }
        }

        public void RemoveUserFromGroup(String userLogin, Guid groupId)
        {
            if (GroupDetails.Everyone.GroupId == groupId)
                throw new ArgumentException("You can't remove user from group Everyone.");

            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_groupassignment>();
                    criteria.Add(Restrictions.Eq("group.groupid", groupId.ToString()));
                    criteria.Add(Restrictions.Eq("login", userLogin));
                    // Both the group id and the login must match; with no match nothing is deleted
                    // and nothing is committed.
                    db_groupassignment assignment = criteria.UniqueResult<db_groupassignment>();
                    if (assignment != null)
                    {
                        session.Delete(assignment);
                        tx.Commit();
                    }
                }
        }

        public GroupDetails GetGroup(Guid groupId)
        {
            // Everyone is returned from the constant without opening a session.
            if (GroupDetails.Everyone.GroupId == groupId)
                return GroupDetails.Everyone;

            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    db_usergroup userGroup = getUserGroupFromId(session, groupId);
                    return convertUserGroupToGroupDetails(userGroup);
                }
        }

        private GroupDetails convertUserGroupToGroupDetails(db_usergroup user_group)
        {
            if (user_group == null)
                return null;

            // A null or empty stored id becomes Guid.Empty instead of failing in the Guid
            // constructor.
            Guid groupid = Guid.Empty;
            if (!string.IsNullOrEmpty(user_group.groupid))
                groupid = new Guid(user_group.groupid);
            
            return new GroupDetails(groupid, user_group.groupname);
        }

        public List<GroupDetails> GetAllGroups()
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_usergroup>();
                    List<GroupDetails> groups =
                        StructureUtils.ConvertAll(criteria.List<db_usergroup>(), (group => convertUserGroupToGroupDetails(group)));
                    // Everyone is added after the stored groups, so it is always the last item.
                    groups.Add(GroupDetails.Everyone);

                    return groups;
                }
        }

        public List<GroupDetails> GetGroupsForUser(String userLogin)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_groupassignment>();
                    criteria.Add(Restrictions.Eq("login", userLogin));

                    System.Collections.Generic.List<GroupDetails> groups =
                        StructureUtils.ConvertAll(criteria.List<db_groupassignment>(),
                                                 (group_assignment => convertUserGroupToGroupDetails(group_assignment.group)));
                    // Everyone is appended even when the user has no assignments, so the list is
                    // never empty.
                    groups.Add(GroupDetails.Everyone);

                    return groups;
                }
        }

        public GroupDetails GetGroup(string groupName)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    db_usergroup userGroup = getUserGroupFromName(session, groupName);
                    return convertUserGroupToGroupDetails(userGroup);
                }
        }

        public Set<String> GetUsersInGroup(Guid groupId)
        {
            if (GroupDetails.Everyone.GroupId == groupId)
                return getAllUserIds();

            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_groupassignment>();
                    criteria.Add(Restrictions.Eq("groupid", groupId.ToString()));

                    // Only the login of each assignment is kept for the result.
                    return new Set<string>(StructureUtils.ConvertAll(criteria.List<db_groupassignment>(),
                                                                    (assignment => assignment.login)));
                }
        }

        public void GetUsersInMyGroups(string login, out List<string> visibleUsers,
                                       out List<GroupDetails> visibleGroups)
        {
            // The login argument is not used; the result is always just Everyone plus every user
            // login.
            visibleGroups = new List<GroupDetails>();
            visibleGroups.Add(GroupDetails.Everyone);
            visibleUsers = new List<string>(getAllUserIds());
        }

        private Set<String> getAllUserIds()
        {
            // Opens its own session; GetUsersInGroup returns this result before opening a session
            // of its own.
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_user>();

                    return new Set<string>(StructureUtils.ConvertAll(criteria.List<db_user>(),
                                                                    (user => user.login)));
                }
        }

        #endregion
    }
}
