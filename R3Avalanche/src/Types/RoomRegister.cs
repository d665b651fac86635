/*
 * Keeps a register of named rooms in one dictionary that is shared through ObjectSynchronization
 * with manual sharing; each room holds participants with their RoomInvolvement and string custom
 * data. Reads go through SharingController.ReadLock() and changes through Lock(), and each public
 * writer records whether anything changed, raising OnRoomChanged only after the lock block ends.
 * Remote updates arrive through HandleSyncFieldUpdated, and clashing local edits are merged by the
 * nested conflict resolver, which diffs the old and new room maps to report just the rooms that
 * changed. A room appears on its first join and disappears when its last participant leaves or
 * when it is cleared.
 */
using System;
using System.Collections.Generic;
using ObjectSynchronization;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [SharingModeAttribute(SharingMode.ManualSharing)]
    public class RoomRegister : ISharedObject
    {
        public delegate void RoomChangedEventHandler(Set<string> roomNamesChanged);
        public event RoomChangedEventHandler OnRoomChanged;

        public const string DEFAULT_SYNC_ID = "RR";

        /// <summary>
        /// HandleSyncFieldUpdated and the conflict resolver look this up under the key "roomData",
        /// which matches the field name.
        /// </summary>
        [SharedField]
        private SharedDictionary<string, RoomData> roomData = new SharedDictionary<string, RoomData>();

        public RoomRegister()
        {
            // Each instance starts with its own SimpleSharingController. The property can be
            // reassigned, and every lock below goes through whichever controller is current.
            SharingController = new SimpleSharingController();
        }

        public Dictionary<string, RoomInvolvement> GetParticipants(string roomName)
        {
            using (SharingController.ReadLock())
            {
                if (roomData.ContainsKey(roomName))
                {
                    // Copied under the read lock so the caller can iterate after the lock is
                    // released. An unknown room gives an empty dictionary, not null.
                    return new Dictionary<string, RoomInvolvement>(roomData[roomName].Participants);
                }
            }
            return new Dictionary<string, RoomInvolvement>();
        }

        public Dictionary<string, RoomInvolvement> GetSubscribedRoomsForUser(string login)
        {
            // A null or empty login matches nothing, so an empty map comes back without taking the
            // lock.
            if (string.IsNullOrEmpty(login))
                return new Dictionary<string, RoomInvolvement>();

            using (SharingController.ReadLock())
            {
                // Maps each room that contains the login to that login's involvement there; e.g. a
                // user in room A as X and room B as Y gets {A: X, B: Y}.
                return
                    roomData.Filter(pair => pair.Value.Participants.ContainsKey(login))
                    .ConvertToDictionary(pair => pair.Key, pair => pair.Value.Participants[login]);
            }
        }

        public void JoinRoom(string roomName, string participant, RoomInvolvement roomInvolvement, bool requireRelayService)
        {
            bool changesMade = false;

            using (SharingController.Lock())
            {
                if (!roomData.ContainsKey(roomName))
                {
                    roomData[roomName] = new RoomData();
                }
                RoomData newData = roomData[roomName];
                // The relay flag is overwritten on every join and stored as "True" or "False".
                // Only a newly added participant counts as a change, so a join that only flips
                // this flag raises no OnRoomChanged.
                newData.CustomData[RoomCustomDataKey.RequireRelayService] = requireRelayService.ToString();
                // An existing participant keeps their old involvement; UpdateInvolvement is what
                // changes it.
                if (!newData.Participants.ContainsKey(participant))
                {
                    newData.Participants[participant] = roomInvolvement;
                    changesMade = true;
                }
            }       

            // Raised after the using block has released the lock.
            if (changesMade)
            {
                fireOnGroupChanged(roomName);
            }
        }

        public bool HasRoom(string roomName)
        {
            using (SharingController.ReadLock())
            {
                return roomData.ContainsKey(roomName);
            }
        }

        public void UpdateInvolvement(string roomName, string login, RoomInvolvement involvement)
        {
            bool changesMade = false;

            using (SharingController.Lock())
            {
                // Unknown rooms and absent logins are ignored. This never adds a participant, and
                // setting the same involvement again raises no event.
                if (!roomData.ContainsKey(roomName))
                    return;

                if (roomData[roomName].Participants.ContainsKey(login) &&
                    roomData[roomName].Participants[login] != involvement)
                {
                    roomData[roomName].Participants[login] = involvement;
                    changesMade = true;
                }
            }

            if (changesMade)
            {
                fireOnGroupChanged(roomName);
            }
        }

        public void LeaveRoom(string roomName, string participant)
        {
            bool changesMade = false;
            using (SharingController.Lock())
            {
                changesMade = removeParticipantFromRoom(roomName, participant);
            }

            if (changesMade)
            {
                fireOnGroupChanged(roomName);
            }
        }

        /// <summary>
        /// Both callers hold SharingController.Lock() around this, and it takes no lock of its own.
        /// It returns true only if the participant was present, but a room left with no
        /// participants is removed either way, so calling it on an empty room deletes that room
        /// without reporting a change.
        /// </summary>
        private bool removeParticipantFromRoom(string roomName, string participant)
        {
            if (roomData.ContainsKey(roomName))
            {
                bool changesMade = false;
                if (roomData[roomName].Participants.ContainsKey(participant))
                {
                    roomData[roomName].Participants.Remove(participant);
                    changesMade = true;
                }
                if (roomData[roomName].Participants.Count == 0) //if no more in room remove room
                {
                    roomData.Remove(roomName);
                }
                return changesMade;
            }
            return false;
        }

        public void RemoveUserFromAllRooms(string login)
        {
            List<string> tmp;

            using (SharingController.Lock())
            {
                // Room names are gathered into a list first, and the rooms are then edited from
                // that list rather than while roomData is being filtered.
                tmp =
                    roomData.Filter(pair => pair.Value.Participants.ContainsKey(login))
                            .ConvertAll(room_pair => room_pair.Key);

                tmp.Foreach(
                    room_name =>
                        {
                            removeParticipantFromRoom(room_name, login);
                        });
            }

            // One event covers every room the user left, and no event fires if the user was in no
            // room.
            if (tmp.Count > 0)
            {
                fireOnGroupChanged(new Set<string>(tmp));
            }
        }

        /// <summary>
        /// Returns null when the room or the key is absent, so a stored null and a missing key look
        /// the same to callers.
        /// </summary>
        public string GetCustomData(string roomName, RoomCustomDataKey dataKey)
        {
            using (SharingController.ReadLock())
            {
                if (roomData.ContainsKey(roomName))
                {
                    RoomData room = roomData[roomName];
                    if (room.CustomData.ContainsKey(dataKey))
                    {
                        return room.CustomData[dataKey];
                    }
                }
            }
            return null;
        }

        public void SetCustomData(string roomName, RoomCustomDataKey dataKey, string dataValue)
        {
            bool changesMade = false;
            using (SharingController.Lock())
            {
                // Only existing rooms are updated; custom data for an unknown room is dropped
                // without creating the room.
                if (roomData.ContainsKey(roomName))
                {
                    RoomData room = roomData[roomName];

                    // A change means a new key or a different value. The static Equals treats two
                    // nulls as equal, so writing the same value again raises no event.
                    changesMade = !room.CustomData.ContainsKey(dataKey) || !Equals(room.CustomData[dataKey], dataValue);

                    room.CustomData[dataKey] = dataValue;
                }
            }

            if(changesMade)
            {
                fireOnGroupChanged(roomName);
            }
        }

        public void ClearRoom(string roomName)
        {
            bool changesMade = false;
            using (SharingController.Lock())
            {
                // Removes the room together with all its participants and custom data in one step.
                if (roomData.ContainsKey(roomName))
                {
                    roomData.Remove(roomName);
                    changesMade = true;
                }                
            }

            if (changesMade)
            {
                fireOnGroupChanged(roomName);
            }
        }

        #region ISharedObject Members

        public ISharingController SharingController { get; set; }

        public void HandleSyncFieldUpdated(Dictionary<string, object> latestStates)
        {
            // Only the roomData entry is handled, and updates without it leave the register and
            // the event alone.
            if (latestStates.ContainsKey("roomData"))
            {
                // The diff must be taken against the current roomData before FillState below
                // replaces it; in the other order the new state would be compared with itself and
                // no rooms would be reported.
                Dictionary<string, RoomData> addedEntries;
                Dictionary<string, ChangedValues<RoomData>> changedEntries;
                Dictionary<string, RoomData> removedEntries;

                (roomData as IDictionary<string, RoomData>).CalculateDiff(
                    (SharedDictionary<string, RoomData>)latestStates["roomData"], 
                    out addedEntries, out changedEntries, out removedEntries);

                // Added, changed and removed names go into one set, so a room that shows up in
                // more than one list is reported once.
                Set<string> roomNamedChanged = new Set<string>();
                roomNamedChanged.Include(addedEntries.Keys);
                roomNamedChanged.Include(changedEntries.Keys);
                roomNamedChanged.Include(removedEntries.Keys);                
                                
                SyncUtils.FillState("roomData", latestStates, ref roomData);
                // This fires even when the set is empty, since no count check is made here.
                fireOnGroupChanged(roomNamedChanged);
            }           
        }

        /// <summary>
        /// Does a three-way merge when local uncommitted edits clash with the current state. The
        /// old base, the uncommitted changes and the current roomData are merged room by room
        /// through handleMergeRoomData, the result replaces roomData, and the rooms that differ
        /// from the state before the merge are reported.
        /// </summary>
        public class SharedGroupDataConflictResolver : ISharedObjectConflictResolver
        {
            public void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions,
                Dictionary<string, object> oldBaseState, Dictionary<string, object> uncommitedChanges)
            {

                // The cast throws InvalidCastException if the resolver is given any other shared
                // object type.
                RoomRegister realsharedObject = (RoomRegister)sharedObject;
                Set<string> roomNamesChanged = new Set<string>();


                SharedDictionary<string, RoomData> currentRoomData = realsharedObject.roomData;                                
                SharedDictionary<string, RoomData> oldBaseRoomData = (SharedDictionary<string, RoomData>) oldBaseState["roomData"];
                SharedDictionary<string, RoomData> unCommitedRoomData = (SharedDictionary<string, RoomData>) uncommitedChanges["roomData"];

                IDictionary<string, RoomData> mergedRoomData =
                    SyncUtilsPlus.MergeDictionary(oldBaseRoomData, unCommitedRoomData, currentRoomData,
                                                  handleMergeRoomData);

                // Wrapped in a new SharedDictionary so that roomData keeps its declared type after
                // the swap.
                SharedDictionary<string, RoomData> newRoomData = new SharedDictionary<string, RoomData>(mergedRoomData);
                Dictionary<string, RoomData> addedEntries;
                Dictionary<string, ChangedValues<RoomData>> changedEntries;
                Dictionary<string, RoomData> removedEntries;
                (currentRoomData as IDictionary<string, RoomData>).CalculateDiff(
                    newRoomData, out addedEntries, out changedEntries, out removedEntries);
                roomNamesChanged.Include(addedEntries.Keys);
                roomNamesChanged.Include(changedEntries.Keys);
                roomNamesChanged.Include(removedEntries.Keys);

                realsharedObject.roomData = newRoomData;
                realsharedObject.fireOnGroupChanged(roomNamesChanged);
            }

            /// <summary>
            /// An absent side becomes a room with empty participants and custom data, so a room
            /// present on only one side is merged as though the others had it empty. Participants
            /// and custom data are merged separately in the same old, uncommitted, new order, and
            /// the result always holds a value.
            /// </summary>
            private NullableValue<RoomData> handleMergeRoomData(NullableValue<RoomData> oldvalue, NullableValue<RoomData> uncommittedvalue, NullableValue<RoomData> newvalue)
            {
                SharedDictionary<string, RoomInvolvement> participantsOld = new SharedDictionary<string, RoomInvolvement>();
                SharedDictionary<RoomCustomDataKey, string> customDataOld = new SharedDictionary<RoomCustomDataKey, string>();
                if (oldvalue.HasValue)
                {
                    participantsOld = oldvalue.Value.Participants;
                    customDataOld = oldvalue.Value.CustomData;
                }

                SharedDictionary<string, RoomInvolvement> participantsUncommitted = new SharedDictionary<string, RoomInvolvement>();
                SharedDictionary<RoomCustomDataKey, string> customDataUncommitted = new SharedDictionary<RoomCustomDataKey, string>();
                if (uncommittedvalue.HasValue)
                {
                    participantsUncommitted = uncommittedvalue.Value.Participants;
                    customDataUncommitted = uncommittedvalue.Value.CustomData;
                }

                SharedDictionary<string, RoomInvolvement> participantsNew = new SharedDictionary<string, RoomInvolvement>();
                SharedDictionary<RoomCustomDataKey, string> customDataNew = new SharedDictionary<RoomCustomDataKey, string>();
                if (newvalue.HasValue)
                {
                    participantsNew = newvalue.Value.Participants;
                    customDataNew = newvalue.Value.CustomData;
                }

                IDictionary<string, RoomInvolvement> mergedParticipants = SyncUtilsPlus.MergeDictionary(participantsOld,
                                                                         participantsUncommitted, participantsNew);
                IDictionary<RoomCustomDataKey, string> mergedCustomData = SyncUtilsPlus.MergeDictionary(customDataOld,
                                                                         customDataUncommitted, customDataNew);

                NullableValue<RoomData> mergeResult = new NullableValue<RoomData>(new RoomData
                        {
                            Participants = new SharedDictionary<string, RoomInvolvement>(mergedParticipants),
                            CustomData = new SharedDictionary<RoomCustomDataKey, string>(mergedCustomData),
                        });
                return mergeResult;
            }                  
        }

        #endregion

        public void HandleSyncObjectUnsubscribed()
        {
        }

        /// <summary>
        /// Wraps the single name in a set for the overload below.
        /// </summary>
        private void fireOnGroupChanged(string groupName)
        {
            fireOnGroupChanged(new Set<string>(){groupName});
        }

        /// <summary>
        /// Passes the call to ThreadPoolInvoker.Queue. OnRoomChanged is read only when the queued
        /// action runs, so the handlers attached at that moment are the ones called, and a null
        /// event is skipped.
        /// </summary>
        private void fireOnGroupChanged(Set<string> groupNames)
        {
            ThreadPoolInvoker.Queue(()=>
                                        {
                                            if (OnRoomChanged != null)
                                            OnRoomChanged(groupNames);
                                        });
        }
    }

    /// <summary>
    /// Mutable room record. The copy constructor builds new SharedDictionary instances from the
    /// source's participants and custom data.
    /// </summary>
    [Serializable]
    public class RoomData
    {
        public SharedDictionary<string, RoomInvolvement> Participants = new SharedDictionary<string, RoomInvolvement>();
        public SharedDictionary<RoomCustomDataKey, string> CustomData = new SharedDictionary<RoomCustomDataKey, string>();
        public RoomData()
        {
        }

        public RoomData(RoomData reference)
        {
            Participants = new SharedDictionary<string, RoomInvolvement>(reference.Participants);
            CustomData = new SharedDictionary<RoomCustomDataKey, string>(reference.CustomData);
        }

        public RoomData Clone()
        {
            return new RoomData(this);
        }

        public virtual bool Equals(RoomData obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Equality relies on SharedDictionary's own Equals for both maps.
            return Equals(obj.Participants, Participants) && Equals(obj.CustomData, CustomData);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass never equals a RoomData.
            if (obj.GetType() != typeof(RoomData)) return false;
            return Equals((RoomData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two maps' hash codes by multiplying one by 397 and XOR-ing in the
                // other. unchecked lets the multiplication wrap instead of throwing, and a null
                // map contributes zero.
                return ((Participants != null ? Participants.GetHashCode() : 0)*397) ^ (CustomData != null ? CustomData.GetHashCode() : 0);
            }
        }
    }
}
