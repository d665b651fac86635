/*
 * Tracks which users are connected to a simulation context, whether each one is ready, and since
 * when each has been reported missing. AddUser, RemoveUser and SetUserReadiness raise
 * UsersConnectedChanged so listeners can follow the set; NotifyUserMissing and
 * NotifyUserNotMissing only record timing and raise nothing. Missing times live only in memory, so
 * after binary deserialization OnDeserialization recreates them empty and supplies readiness data
 * absent from older payloads. HasActualConnectedUsers and UsersMissingTooLong both compare missing
 * times against the 60-second limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace R3.Avalanche.Types
{
    [Serializable]
    [ProtoContract]
    public struct ConnectedUserInfo
    {
        /// <summary>
        /// Protobuf matches stored data by tag, so login keeps tag 1 and readiness keeps tag 3.
        /// </summary>
        [ProtoMember(1)]
        private string login;

        /// <summary>
        /// OptionalField lets binary data written before this field existed still deserialize,
        /// leaving isReady false.
        /// </summary>
        [OptionalField]
        [ProtoMember(3)]
        private bool isReady;

        public ConnectedUserInfo(string login, bool isReady)
        {
            this.login = login;
            this.isReady = isReady;
        }

        public string Login { get { return login; } }

        public bool IsReady
        {
            get { return isReady; }
            set { isReady = value; }
        }

        public override string ToString()
        {
            return login;
        }
    }

    /// <summary>
    /// Keep track of all the users that are connected to a given simulation context (that is, a role server
    /// on a given scenario).
    /// </summary>
    [Serializable]
    public class ConnectedUsersInfo : IDeserializationCallback
    {
        public event EventHandler<UsersConnectedChangeArgs> UsersConnectedChanged;
        public static TimeSpan MAXIMUM_MISSING_TIME_BEFORE_DISCONNECTION = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Keys are the connected logins; AddUser stores the value "unknown", which is what
        /// GetAddress then returns.
        /// </summary>
        private Dictionary<string, string> users;
        [OptionalField]
        private Dictionary<string, bool> isUserReady;
        /// <summary>
        /// Not serialized, so it is null right after binary deserialization until OnDeserialization
        /// recreates it.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, DateTime> userMissingSince;
        
        public ConnectedUsersInfo()
        {
            users = new Dictionary<string, string>();
            isUserReady = new Dictionary<string, bool>();
            userMissingSince = new Dictionary<string, DateTime>();
        }

        public void OnDeserialization(object sender)
        {
            // Drops any handlers that travelled with the serialized data, so the restored object
            // starts with no subscribers.
            UsersConnectedChanged = null;

            isUserReady = isUserReady ?? new Dictionary<string, bool>();
            userMissingSince = new Dictionary<string, DateTime>();
        }

        public ConnectedUsersInfo Clone()
        {
            // This is a shallow copy: the clone shares the three dictionaries and the event
            // subscribers with this object. Where replaces two of those dictionaries with its own
            // copies.
            return (ConnectedUsersInfo)this.MemberwiseClone();
        }
        public int Count { get { return users.Count; } }

        public bool ContainsUser(string login)
        {
            return users.ContainsKey(login);
        }

        public string[] GetUserLogins()
        {
            return users.Keys.ToArray();
        }

        public bool GetUserReadiness(string login)
        {
            // Unknown logins, and users never given a readiness value, count as not ready.
            return isUserReady.ContainsKey(login) && isUserReady[login];
        }

        public void SetUserReadiness(string login, bool isReady)
        {
            // Readiness for logins not in the connected set is ignored, and no event is raised for
            // them.
            if (users.ContainsKey(login))
            {
                isUserReady[login] = isReady;
                firePeopleChangeEvent(ModificationType.Modified, login);
            }
        }

        public bool IsUserMissing(string login)
        {
            return userMissingSince.ContainsKey(login);
        }

        public void NotifyUserMissing(string login)
        {
            // Keeps the first timestamp, so repeated reports do not restart the 60-second limit.
            // The login does not have to be a connected user.
            if (!userMissingSince.ContainsKey(login))
            {
                userMissingSince[login] = DateTime.UtcNow;
            }
        }

        public void NotifyUserNotMissing(string login)
        {
            if (userMissingSince.ContainsKey(login))
            {
                userMissingSince.Remove(login);
            }
        }

        public bool HasActualConnectedUsers
        {
            get
            {
                if (users.Count == 0)
                {
                    return false; // no one is here
                }
                foreach (var login in users.Keys)
                {
                    if (!userMissingSince.ContainsKey(login))
                    {
                        return true; // someone isn't missing
                    }
                    // A user missing for 45 seconds still counts as connected. At 60 seconds or
                    // more, the result is true only if another user qualifies.
                    if (DateTime.UtcNow - userMissingSince[login] < MAXIMUM_MISSING_TIME_BEFORE_DISCONNECTION)
                    {
                        return true; // this person hasn't been missing too long
                    }
                }
                return false;
            }
        }

        public List<string> UsersMissingTooLong
        {
            get
            {
                if (userMissingSince == null || userMissingSince.Count == 0)
                {
                    return new List<string>();
                }
                // Uses >= where HasActualConnectedUsers uses <, so at exactly the limit a login is
                // listed here and is no longer counted there. Every login in the missing table is
                // checked, connected or not.
                return (from loginAndMissingSince in userMissingSince where DateTime.UtcNow - loginAndMissingSince.Value >= MAXIMUM_MISSING_TIME_BEFORE_DISCONNECTION select loginAndMissingSince.Key).ToList();
            }
        }
        
        public ConnectedUserInfo[] GetUsers()
        {
            List<ConnectedUserInfo> connectedUsers = new List<ConnectedUserInfo>();
            foreach (var userLoginString in users)
            {
                var userLogin = userLoginString.Key;
                // Each entry gets the current readiness, or false if none was set.
                connectedUsers.Add(new ConnectedUserInfo(userLogin, GetUserReadiness(userLogin)));
            }

            return connectedUsers.ToArray();
        }

        public void AddUser(string login)
        {
            // Re-adding a connected login does nothing and raises no event.
            if (users.ContainsKey(login))
                return;

            users[login] = "unknown";
            firePeopleChangeEvent(ModificationType.Added, login);
        }

        public void RemoveUser(string login)
        {
            if (users.ContainsKey(login))
            {
                users.Remove(login);
                // Clears any missing mark so the login does not keep appearing in
                // UsersMissingTooLong after removal.
                if (userMissingSince.ContainsKey(login))
                {
                    userMissingSince.Remove(login);
                }
                firePeopleChangeEvent(ModificationType.Removed, login);
            }
        }

        public void Clear()
        {
            users.Clear();
        }

        public string GetAddress(string login)
        {
            if (users.ContainsKey(login))
            {
                return users[login];
            }
            return null;
        }

        /// <summary>
        /// Called after the dictionaries are updated, so the readiness sent with the event reflects
        /// the new state.
        /// </summary>
        private void firePeopleChangeEvent(ModificationType changeType, string login)
        {
            if (UsersConnectedChanged != null)
            {
                UsersConnectedChanged(this, new UsersConnectedChangeArgs(changeType, login, GetUserReadiness(login)));
            }
            
        }

        /// <summary>
        /// Returns a copy without the logins for which filterMethod returns true. For example, with
        /// users "a" and "b" and the filter login == "a", only "b" is left.
        /// </summary>
        public ConnectedUsersInfo Where(Func<string, bool> filterMethod)
        {
            ConnectedUsersInfo connectedUsers = Clone();
            // The copy gets new users and readiness dictionaries so the removals below leave this
            // object unchanged; they are made directly on the dictionaries, so no events fire.
            connectedUsers.users = new Dictionary<string, string>(users);
            connectedUsers.isUserReady = new Dictionary<string, bool>(isUserReady);
            foreach (var loginToRemove in connectedUsers.users.Keys.Where(filterMethod).ToList())
            {
                connectedUsers.users.Remove(loginToRemove);
                connectedUsers.isUserReady.Remove(loginToRemove);
            }
            return connectedUsers;
        }
    }
}
