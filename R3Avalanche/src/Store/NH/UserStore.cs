/*
 * Maps stored user rows to UserDetails objects and back through NHibernate sessions. Each public
 * method opens its own session from the shared factory. Write methods commit an explicit
 * transaction. Lookups either go by the login primary key or build a criteria query that
 * getDetailsWithCondition runs, keeping the first match. Two helpers, updateUserFromDetails and
 * convertDBToUserDetails, are the only places where fields are copied, so a new column must be
 * added to both. Passwords are re-encrypted in both directions rather than copied as stored.
 */
#region

using System;
using System.Collections.Generic;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using NHibernate;
using NHibernate.Criterion;


#endregion

namespace R3.Avalanche.Store.NH
{
    public class UserStore : IUserStore, IAvailabilityTestable
    {
        /// <summary>
        /// Held for the lifetime of the store; each call opens and disposes its own session, so no
        /// entity or session state is shared between calls.
        /// </summary>
        private readonly ISessionFactory sessionFactory;

        public UserStore(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        #region IAvailabilityTestable Members

        public void TestAvailability()
        {
        }

        #endregion

        #region IUserStore Members

        public UserDetails GetUserDetails(string login)
        {
            using (var sessionSource = sessionFactory.OpenSession())
                    using (sessionSource.BeginTransaction())
                    {
                        // Get looks up by primary key and returns null when no row has this login,
                        // which the next check turns into an exception.
                        var user = sessionSource.Get<SimTypes.db_user>(login);
                        if (user == null)
                        {
                            throw new DataStoreException("Cannot retrieve user " + login + " details");
                        }
                        return convertDBToUserDetails(user);
                    }
        }

        public UserDetails GetUserDetailsByAccountInfo(UserAccountInformation accountInfo)
        {
            ProviderSourceTypes accountType = accountInfo.AccountType;
            string accountId = accountInfo.AccountId;
            var username = accountInfo.UserName;

            Action<ICriteria> condition;
            // Local accounts are matched on username alone, while linked accounts are matched on
            // the provider type and id together.
            if (accountType == ProviderSourceTypes.NotAssociated)
            {
                // This is a local account so find it by username
                condition = (ICriteria criteria) =>
                    criteria.Add(Restrictions.Eq("username", username));
            }
            else
            {
                // This is a pass through account so find it by providersourcetype and providersourceid
                condition = (ICriteria criteria) => {
                        // Restrictions added to the same criteria are combined with AND, so both
                        // provider fields must match.
                        criteria.Add(Restrictions.Eq("providersourcetype", accountType));
                        criteria.Add(Restrictions.Eq("providersourceid", accountId));
                }; 
            }

            return getDetailsWithCondition(condition);
        }

        /// <summary>
        /// Returns null rather than throwing when nothing matches; callers use that null as "not
        /// found".
        /// </summary>
        private UserDetails getDetailsWithCondition(Action<ICriteria> condition)
        {
            using (var sessionSource = sessionFactory.OpenSession())
                {
                    ICriteria criteria = sessionSource.CreateCriteria<SimTypes.db_user>();
                    condition.Invoke(criteria);
                    var users = criteria.List<SimTypes.db_user>();
                    // The query has no ordering, so if several rows match, which one is returned
                    // depends on the database's row order.
                    if (users.Count > 0)
                    {
                        return convertDBToUserDetails(users[0]);
                    }

                    return null;
                }
        }

        /// <summary>
        ///   Returns UserDetails of all users
        /// </summary>
        /// <returns> UserDetails of all users </returns>
        public UserDetails[] GetUserList()
        {
            using (var sessionSource = sessionFactory.OpenSession())
                    using (sessionSource.BeginTransaction())
                    {
                        // An empty table yields an empty array, not null.
                        var dbUsers = sessionSource.CreateCriteria<SimTypes.db_user>().List<SimTypes.db_user>();
                        return
                            StructureUtils.ConvertAll(
                                                              dbUsers, (SimTypes.db_user user) => convertDBToUserDetails(user))
                                                      .
                                          ToArray();
                    }
        }

        /// <summary>
        ///   Check if a given user ID already exists in the underlying data store
        /// </summary>
        /// <param name="username"> User ID to check </param>
        /// <returns> true if user ID already exists. Otherwise false </returns>
        public bool CheckUsernameExists(string username)
        {
            // Null and empty names are both rejected before any session is opened.
            if (string.IsNullOrEmpty(username))
            {
                throw new DataStoreException("username can't be empty.");
            }
            Action<ICriteria> condition = (ICriteria criteria) =>
                                          criteria.Add(Restrictions.Eq("username", username));
            // A matching row is fully converted, password decryption included, only so that the
            // result can be tested against null.
            return getDetailsWithCondition(condition) != null;
        }

        /// <summary>
        ///   Add a new user to the underlying data store
        /// </summary>
        /// <param name="userDetails"> Information for the user to be added </param>
        public void AddNewUser(UserDetails userDetails)
        {
            // Only UserId is checked here; it becomes the row's login key, and every other field
            // is copied as given.
            if (string.IsNullOrEmpty(userDetails.UserId))
            {
                throw new DataStoreException("login can't be empty.");
            }

            var user = new SimTypes.db_user();
            // The entity is filled before the session opens, so a conversion failure leaves the
            // database untouched.
            updateUserFromDetails(user, userDetails);

            using (var sessionSource = sessionFactory.OpenSession())
                    using (var tx = sessionSource.BeginTransaction())
                    {
                        sessionSource.Save(user);
                        // If the commit is not reached, disposing the transaction rolls back the
                        // insert.
                        tx.Commit();
                    }
        }

        /// <summary>
        ///   Update a given user in the underlying data store
        /// </summary>
        /// <param name="userDetails"> Details for the user to be updated </param>
        public void UpdateUserDetails(UserDetails userDetails)
        {
            using (var sessionSource = sessionFactory.OpenSession())
                    using (var tx = sessionSource.BeginTransaction())
                    {
                        // Load, unlike Get, does not return null for an unknown login; NHibernate
                        // raises an exception instead, at the latest when the entity is first
                        // touched.
                        var user = sessionSource.Load<SimTypes.db_user>(userDetails.UserId);
                        updateUserFromDetails(user, userDetails);

                        sessionSource.Update(user);
                        // The commit flushes the changed properties of the loaded entity to the
                        // database.
                        tx.Commit();
                    }
        }

        public void UpdateUserDeletability(string login, bool deletable)
        {
            using (var sessionSource = sessionFactory.OpenSession())
                    using (var tx = sessionSource.BeginTransaction())
                    {
                        var user = sessionSource.Load<SimTypes.db_user>(login);
                        // Only the deletable flag changes; all other stored fields are left as
                        // loaded.
                        user.deletable = deletable;

                        sessionSource.Update(user);
                        tx.Commit();
                    }
        }

        #endregion

        /// <summary>
        ///   Permanently delete a given user from the underlying data store
        /// </summary>
        /// <param name="login"> Login of the user to be deleted </param>
        public void DeleteUser(string login)
        {
            using (var sessionSource = sessionFactory.OpenSession())
                    using (var tx = sessionSource.BeginTransaction())
                    {
                        // An unknown login makes Load or the delete raise an exception instead of
                        // silently doing nothing.
                        var user = sessionSource.Load<SimTypes.db_user>(login);

                        sessionSource.Delete(user);
                        tx.Commit();
                    }
        }

        /// <summary>
        /// Test whether a given user (or a generic user without userName) can be deleted
        /// </summary>
        /// <param name="userToBeDeleted">Login of the user to check</param>
        public bool CanUserBeDeleted(string userToBeDeleted)
        {
            // A null or empty login is reported as deletable without querying the database.
            if (string.IsNullOrEmpty(userToBeDeleted)) // Avalanche user
            {
                return true;
            }
            using (var sessionSource = sessionFactory.OpenSession())
                    using (sessionSource.BeginTransaction())
                    {
                        var criteria = sessionSource.CreateCriteria<SimTypes.db_session>();
                        // peopleinvolved holds the logins joined by single spaces, so the login is
                        // matched, ignoring case, as the whole value or as one space-separated name
                        // at its start, end or inside it.
                        criteria.Add(Restrictions.Disjunction()
                            .Add(Restrictions.InsensitiveLike("peopleinvolved", userToBeDeleted))
                            .Add(Restrictions.InsensitiveLike("peopleinvolved", userToBeDeleted + " ", MatchMode.Start))
                            .Add(Restrictions.InsensitiveLike("peopleinvolved", " " + userToBeDeleted, MatchMode.End))
                            .Add(Restrictions.InsensitiveLike("peopleinvolved", " " + userToBeDeleted + " ", MatchMode.Anywhere)));
                        // For login "bob", a value of "alice bob carol" matches the Anywhere
                        // pattern " bob ", while "bobby alice" matches none of the four, because
                        // the Start pattern needs "bob " followed by more text.
                        var sessionList = criteria.List<SimTypes.db_session>();
                        // True only when no stored session mentions the login.
                        return sessionList.Count == 0;
                    }
        }

        private void updateUserFromDetails(
            SimTypes.db_user user,
            UserDetails details)
        {
            // A missing password is replaced by an encrypted empty string, and that replacement is
            // written back into the caller's details object.
            details.EncryptedPassword = details.EncryptedPassword ?? VolatileEncryptedString.CreateEncryptedString("");

            user.login = details.UserId;
            
            // The password is decrypted with the static key and passed to PasswordString, whose
            // string form is what gets stored. convertDBToUserDetails reverses this with
            // PasswordString.DecryptText and re-encrypts the result.
            string password = details.EncryptedPassword.DecryptText(VolatileEncryptedString.STATIC_KEY);
            user.password = new PasswordString(password).ToString();

            user.firstname = details.FirstName;
            user.lastname = details.LastName;
            // Permissions are stored as an integer; convertDBToUserDetails turns them back with
            // UserPermissions.FromInteger.
            user.permissions = details.Permissions.AsInteger;
            user.defaultrole = details.DefaultRole;
            user.emailaddress = details.EmailAddress;
            user.phonenumber = details.PhoneNumber;
            user.notes = details.Notes;
            user.deletable = details.Deletable;
            user.disabled = details.IsDisabled;
            user.username = details.Username;
            user.providersourcetype = details.ProviderSourceType;
            user.providersourceid = details.ProviderSourceId;
        }

        /// <summary>
        /// Copies every field that updateUserFromDetails writes, so a row saved and read back gives
        /// the same details, with the password freshly wrapped in a new encrypted string.
        /// </summary>
        private UserDetails convertDBToUserDetails(SimTypes.db_user user)
        {
            return new UserDetails
                   {
                       UserId = user.login,
                       EncryptedPassword = VolatileEncryptedString.CreateEncryptedString(PasswordString.DecryptText(user.password)),
                       FirstName = user.firstname,
                       LastName = user.lastname,
                       Permissions = UserPermissions.FromInteger(user.permissions),
                       DefaultRole = user.defaultrole,
                       EmailAddress = user.emailaddress,
                       PhoneNumber = user.phonenumber,
                       Notes = user.notes,
                       Deletable = user.deletable,
                       IsDisabled = user.disabled,
                       Username = user.username,
                       ProviderSourceType = user.providersourcetype,
                       ProviderSourceId = user.providersourceid
                   };
        }
    }
}
