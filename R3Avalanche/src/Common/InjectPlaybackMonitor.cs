/*
 * Tracks which injects each user is currently playing, as a map from login to a list of inject
 * Guids that is shared through the object synchronization framework. A client-side instance has an
 * OwnerLogin and reports its own starts and finishes; the server-side instance (null OwnerLogin)
 * only drops users who disconnect. Every read and write goes through the SharingController's read
 * or write lock. Every change raises OnInjectPlaybackChanges through the thread-pool queue,
 * whether it is made locally, synced in through HandleSyncFieldUpdated or applied by the nested
 * conflict resolver. On a sync conflict, a client's own uncommitted entry wins over others'
 * changes.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Core;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Common
{
    [Serializable]
    [SharingMode(SharingMode.ManualSharing)]
    public class InjectPlaybackMonitor : IInjectPlaybackMonitor, ISharedObject, ISerializable
    {
        private string ownerLogin = null;  // The login for this IPM's owner, or null if it lives on the server.

        public const string INJECT_PLAYBACK_MONITOR_SYNC_ID = "IPM";

        /// <summary>
        /// The key is a user login and the value holds the Guids of that user's playing injects;
        /// the notify methods remove a login once its list empties, so a present key means at least
        /// one playing inject. HandleSyncFieldUpdated and the conflict resolver look this field up
        /// by the literal name "injectGuidsPerUser", so a rename must change those strings too.
        /// </summary>
        [SharedField]
        private ObjectSynchronization.SharedDictionary<string, ObjectSynchronization.SharedList<Guid>> injectGuidsPerUser;
        
        public event EventHandler OnInjectPlaybackChanges;

        /// <summary>
        /// Defaults to a SimpleSharingController; every member reads the property at call time, so
        /// a controller set later governs all later locks.
        /// </summary>
        private ISharingController sharingController = new SimpleSharingController();
        public ISharingController SharingController
        {
            get
            {
                return sharingController;
            }
            set
            {
                this.sharingController = value;
            }
        }

        /// <summary>
        /// The login for this IPM's owner, or null if it lives on the server.
        /// </summary>
        public string OwnerLogin
        {
            get { return ownerLogin; }
            set { ownerLogin = value; }
        }

        /// <summary>
        /// The SerializationInfo is ignored: the instance starts with an empty map and no
        /// OwnerLogin, so no playback state survives a round trip.
        /// </summary>
        protected InjectPlaybackMonitor(SerializationInfo original_info, StreamingContext context)
        {
            this.injectGuidsPerUser = new ObjectSynchronization.SharedDictionary<string, ObjectSynchronization.SharedList<Guid>>();
        }

        /// <summary>
        /// Serialization is refused: after calling Versioning.GetSerializer this always throws
        /// SerializationException.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            Versioning.GetSerializer(original_info, context, typeof(InjectPlaybackMonitor));
            throw new SerializationException("This class should no longer be serialized in this version of the software.");
        }

        public InjectPlaybackMonitor()
        {
            injectGuidsPerUser = new ObjectSynchronization.SharedDictionary<string, ObjectSynchronization.SharedList<Guid>>();
        }

        public bool IsAnyInjectPlaying
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    return injectGuidsPerUser.Count > 0;
                }
            }
        }

        /// <summary>
        /// Checks only for the login's key; e.g. after u1 starts g1 and then finishes g1 the key is
        /// gone, so this returns false.
        /// </summary>
        public bool IsAnyInjectPlayingFor(string name)
        {
            using (SharingController.ReadLock())
            {
                return injectGuidsPerUser.ContainsKey(name);
            }
        }

        /// <summary>
        /// Copies the keys into a new array under the read lock, so the caller gets a snapshot that
        /// later changes do not affect.
        /// </summary>
        public string[] UsersViewingInjects
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    return new List<string>(injectGuidsPerUser.Keys).ToArray();
                }
            }
        }

        /// <summary>
        /// Client-only: throws ArgumentException on the server instance. The start is recorded
        /// under the write lock against the owner's own login, and a Guid that is already recorded
        /// changes nothing.
        /// </summary>
        public void NotifyInjectStarted(Guid injectGuid)
        {
            if (ownerLogin == null)
                throw new ArgumentException("You shouldn't be notifying of inject playback monitoring changes on the server side");

            using (SharingController.Lock())
            {
                if (notifyInjectStarted(ownerLogin, injectGuid))
                {
                    printState("Inject started for " + ownerLogin + " : " + injectGuid);
                }
            }
        }

        public void NotifyInjectFinished(Guid injectGuid)
        {
            if (ownerLogin == null)
                throw new ArgumentException("You shouldn't be notifying of inject playback monitoring changes on the server side");

            using (SharingController.Lock())
            {
                if (notifyInjectFinished(ownerLogin, injectGuid))
                {
                    printState("Inject finished for " + ownerLogin + " : " + injectGuid);
                }
            }
        }

        /// <summary>
        /// Server-only: throws when OwnerLogin is set. Drops the user's whole entry, however many
        /// injects it held.
        /// </summary>
        public void NotifyUserDisconnected(string userLogin)
        {
            if (ownerLogin != null)
                throw new ArgumentException("Only the server can handle a disconnected user");
            using (SharingController.Lock())
            {
                if (notifyUserDisconnected(userLogin))
                {
                    printState("User disconnected : " + userLogin);
                }
            }
        }

        private void printState(string s)
        {
            if (ownerLogin == null)
                return;
            foreach (string login in injectGuidsPerUser.Keys)
            {
                string o = string.Format("{0}             | {1}", login, injectGuidsPerUser[login][0]);
                for (int i = 1; i < injectGuidsPerUser[login].Count; i++)
                {
                    o += string.Format("\r\n         | {0}", injectGuidsPerUser[login][i]);
                }
            }
        }

        /// <summary>
        /// Builds a plain Dictionary with a fresh List copy per login under the read lock, so
        /// callers can keep or change it without touching the shared state.
        /// </summary>
        public Dictionary<string, List<Guid>> GetPlaybackStateForAllUsers()
        {
            using (SharingController.ReadLock())
            {
                Dictionary<string, List<Guid>> returnMap = new Dictionary<string, List<Guid>>();
                foreach (string login in injectGuidsPerUser.Keys)
                {
                    returnMap[login] = new List<Guid>(injectGuidsPerUser[login]);
                }
                return returnMap;
            }
        }

        #region ISharedObject Members
        /// <summary>
        /// FillState takes the "injectGuidsPerUser" entry from latestStates and assigns it to the
        /// field by ref; a change event is then fired whatever arrived.
        /// </summary>
        public void HandleSyncFieldUpdated(Dictionary<string, object> latestStates)
        {
            ObjectSynchronization.SyncUtils.FillState<ObjectSynchronization.SharedDictionary<string, ObjectSynchronization.SharedList<Guid>>>("injectGuidsPerUser", latestStates, ref injectGuidsPerUser);

            fireInjectPlaybackChanges();
        }

        public void HandleSyncObjectUnsubscribed()
        {
        }
        #endregion

        /// <summary>
        /// A new login first gets an empty list, and the Guid is added only if absent, so each Guid
        /// appears at most once per user. Returns true, and fires the event, only when something
        /// was added.
        /// </summary>
        private bool notifyInjectStarted(string userLogin, Guid injectGuid)
        {
            if (!injectGuidsPerUser.ContainsKey(userLogin))
            {
                injectGuidsPerUser[userLogin] = new ObjectSynchronization.SharedList<Guid>();
            }
                
            List<Guid> injectGuids = injectGuidsPerUser[userLogin];
            if (!injectGuids.Contains(injectGuid))
            {
                injectGuids.Add(injectGuid);

                fireInjectPlaybackChanges();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the Guid and, if that empties the list, the login too. Example: u1 holds [g1,
        /// g2]; finishing g1 leaves [g2]; finishing g2 removes u1. An unknown login or Guid returns
        /// false with no event.
        /// </summary>
        private bool notifyInjectFinished(string userLogin, Guid injectGuid)
        {
            if (injectGuidsPerUser.ContainsKey(userLogin))
            {
                List<Guid> injectGuids = injectGuidsPerUser[userLogin];
                if (injectGuids.Contains(injectGuid))
                {
                    injectGuids.Remove(injectGuid);
                    if (injectGuids.Count == 0)
                    {
                        injectGuidsPerUser.Remove(userLogin);
                    }

                    fireInjectPlaybackChanges();
                    return true;
                }
            }
            return false;
        }

        private bool notifyUserDisconnected(string userLogin)
        {
            if (injectGuidsPerUser.ContainsKey(userLogin))
            {
                injectGuidsPerUser.Remove(userLogin);
                fireInjectPlaybackChanges();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The debug line is written at once, but the event is raised from the queued delegate,
        /// which checks for subscribers when it runs and passes null EventArgs.
        /// </summary>
        private void fireInjectPlaybackChanges()
        {
            Devel.DebugWriteLine("      --- Inject playback state changed.");
            ThreadPoolInvoker.Queue(delegate
            {
                if (OnInjectPlaybackChanges != null)
                {
                    OnInjectPlaybackChanges(this, null);
                }
            });
        }

        /// <summary>
        /// Makes the owner's entry match the owner's own uncommitted state: the uncommitted list is
        /// copied in when present, and otherwise the owner's key is removed. Other users' entries
        /// are left unchanged. For the server instance (null OwnerLogin) nothing is changed.
        /// </summary>
        public class InjectPlaybackMonitorConflictResolver : ISharedObjectConflictResolver
        {
            public void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions, Dictionary<string, object> oldBaseState, Dictionary<string, object> uncommitedChanges)
            {
                InjectPlaybackMonitor ipm = (InjectPlaybackMonitor)sharedObject;

                //     When we get a conflict, our local changes overwrite any changes made by others.
                string login = ipm.OwnerLogin;
                if (login == null)
                    return;

                // uncommitedChanges must contain the map under the field name; the Dictionary
                // indexer throws KeyNotFoundException otherwise.
                var injectUpdate = (ObjectSynchronization.SharedDictionary<string, ObjectSynchronization.SharedList<Guid>>)uncommitedChanges["injectGuidsPerUser"];

                Devel.DebugWriteLine("*** Conflict resolution for IPM: uncommitted: ");
                if (injectUpdate.ContainsKey(login))
                {
                    ipm.injectGuidsPerUser[login] = new ObjectSynchronization.SharedList<Guid>(injectUpdate[login]);
                    ipm.fireInjectPlaybackChanges();
                }
                else
                {
                    if (ipm.injectGuidsPerUser.ContainsKey(login))
                    {
                        ipm.injectGuidsPerUser.Remove(login);
                        ipm.fireInjectPlaybackChanges();
                    }
                }
            }
        }
    }
}
