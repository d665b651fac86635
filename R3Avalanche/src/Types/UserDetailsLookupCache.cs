/*
 * Caches user records fetched from a remote user service, both one per login and as a whole list
 * under a single key, in in-process dictionary-backed caches. A set of logins known not to exist
 * short-circuits repeated failed lookups. Change events evict the affected login, update that set
 * and drop the cached list. Loading the list also fills the per-user cache and the set, so that
 * path holds both locks, taking the list lock before the user lock.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using CacheManager.Core;

namespace R3.Avalanche.Types
{
    public class UserDetailsLookupCache : MarshalByRefObjectPersistent, IUserDetailsSource, IUserDetailsEventSource
    {
        private readonly IUserServiceWCF _remoteSource;
        private readonly ICacheManager<UserDetails> _userCache;
        private readonly ICacheManager<UserDetails[]> _allUsersCache;
        private readonly object _userCacheLock = new object();
        private readonly object _allUsersCacheLock = new object();
        /// <summary>
        /// A login in this set is answered with null without calling the server, until a change
        /// event or a list load removes it.
        /// </summary>
        private readonly HashSet<string> _knownNonExistentLogins;
        /// <summary>
        /// The single key under which the whole user array is stored in its own cache.
        /// </summary>
        private const string ALL_USERS_LIST = "[[[ALL_USERS]]]";

        public UserDetailsLookupCache(IUserServiceWCF remoteSource)
        {
            _remoteSource = remoteSource;
            _knownNonExistentLogins = new HashSet<string>();
            _userCache = CacheFactory.Build<UserDetails>(
                p => p.WithDictionaryHandle());

            _allUsersCache = CacheFactory.Build<UserDetails[]>(
                p => p.WithDictionaryHandle());
        }

        public void InvalidateAllUsersCache()
        {
            lock (_allUsersCacheLock)
            {
                _allUsersCache.Clear();
            }
        }

        public void HandleUserDetailsChanged(UsersChangedEventArgs args)
        {
            Devel.LogInfo("User details changed for {0} - cache will be invalidated for them", args.UserLogin ?? "<Null>");
            lock (_userCacheLock)
            {
                string login = args.UserLogin;

                // Remove from individually cached users...
                _userCache.Remove(login);

                // ...and remember whether the user now exists or not
                if (args.Type == ModificationType.Removed)
                {
                    _knownNonExistentLogins.Add(login);
                }
                else
                {
                    _knownNonExistentLogins.Remove(login);
                    _userCache.Remove(login);
                }
            }

            // Invalidate users list
            lock (_allUsersCacheLock)
            {
                // Clearing the list forces the next GetUsersList to reload it, and that reload
                // also repopulates the per-user entries.
                InvalidateAllUsersCache();
            }
        }

        /// <summary>
        /// Both a null reply and a UserServiceException mark the login as missing; other exceptions
        /// propagate to the caller.
        /// </summary>
        private UserDetails getUserDetailsFromServer(string userLogin)
        {
            if (_knownNonExistentLogins.Contains(userLogin))
                return null;

            try
            {
                UserDetails retval = _remoteSource.GetUserDetails(userLogin);
                if (retval == null)
                    _knownNonExistentLogins.Add(userLogin);

                return retval;
            }
            catch (UserServiceException)
            {
                _knownNonExistentLogins.Add(userLogin);
                return null;
            }
        }

        private UserDetails[] getUsersListFromServer()
        {
            UserDetails[] retval = _remoteSource.GetUsersList();
            if (retval != null)
            {
                // Each user is cached under its UserId and cleared from the missing set, so one
                // list load can spare later per-login server calls.
                foreach (UserDetails userDetail in retval)
                {
                    _userCache.Add(userDetail.UserId, userDetail);
                    _knownNonExistentLogins.Remove(userDetail.UserId);
                }
            }
            return retval;
        }

        public UserDetails[] GetUsersList()
        {
            lock (_allUsersCacheLock)
            {
                lock (_userCacheLock)
                {
                    return _allUsersCache.GetOrAdd(ALL_USERS_LIST, _ => getUsersListFromServer());
                }
            }
        }

        public UserDetails GetUserDetails(string login)
        {
            // Null or empty logins return null before any lock is taken or the cache is touched.
            if (string.IsNullOrEmpty(login))
                return null;

            lock (_userCacheLock)
            {
                //Add if not exist, Return from cache if exist
                try
                {
                    return _userCache.GetOrAdd(login, getUserDetailsFromServer);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }
    }
}
