/*
 * Keeps the robots of a simulation, who may see each one, which sound content each robot plays as
 * a greeting, and which role players each robot has contacted. Visibility changes from AddRobot,
 * AddPeopleWhoCanSeeRobot, HideRobotFromPerson and UpdateRobotVisibility all pass through
 * showRobotToPeople or hideRobotFromPeople, which edit the per-robot login sets and raise
 * RobotManagerEvents with the full current list. UpdateRobotGreetings records a greeting type per
 * robot and stores content IDs under a key of robot, track and greeting kind. GetRobotGreeting
 * reads that type back and picks the most specific matching key by zone weight. State round-trips
 * through ISerializable, with a fallback for an older sound format, and Clone gives a copy whose
 * collections are separate.
 */
namespace R3.Avalanche.Types {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using R3.Avalanche.Utils;

    /// <summary>
    /// Responsibilities
    /// Manages messages that are sent to all robots or specific robots
    /// 
    /// Known collaborators
    /// None
    /// 
    /// State:
    /// 1. Set of people with dynamic visibility to each robot
    /// 3. Possible robots and who they are visible to
    /// </summary>
    [Serializable]
    public class RobotManager : MarshalByRefObjectPersistent, IRobotManager, IRobotManagement, ISerializable {
        /// <summary>
        /// In the shown code this is only stored, serialized and handed to clones.
        /// </summary>
        private ISimArena simArena;

        /// <summary>
        /// Robot summaries keyed by robot ID. This is the registry that ContainsRobot, GetAllRobots
        /// and GetRobotsVisibleToUser read.
        /// </summary>
        private Dictionary<string, RobotSummary> knownRobotsTable;
        /// <summary>
        /// Logins that can see each robot. A robot with no key here is visible to nobody, and
        /// hideRobotFromPeople deletes the key when the last login is removed.
        /// </summary>
        private Dictionary<string, UniqueStringCollection> peopleWhoCanSeeEachRobot;
        

        /// <summary>
        /// Greeting content IDs keyed by robot, track and greeting kind, so the same robot and kind
        /// can hold different content for different tracks.
        /// </summary>
        private Dictionary<RobotSoundKey, string> robotSounds;
        /// <summary>
        /// Contact records. RegisterRobotContacted keeps at most one per robot, role and medium by
        /// removing matches before adding.
        /// </summary>
        private List<RobotCommunicationOccurrence> knownCommunications;

        /// <summary>
        /// Greeting type per robot. A robot with no entry is treated as Simple by
        /// getRobotGreetingType.
        /// </summary>
        private Dictionary<string, ChangeRobotGreetingEffectType> robotsGreetingType;
        

        /// <summary>
        /// Kinds of stored greeting sound. Hello and Goodbye serve the Simple greeting type, while
        /// Recorded and Conversation each hold one content ID.
        /// </summary>
        public enum RobotGreetingType {
            Hello,
            Goodbye,
            Recorded,
            Conversation,
        }

        /// <summary>
        /// 01. Create and manage a set of possible robots
        /// </summary>
        public RobotManager(ISimArena simArena) {
            this.simArena = simArena;
            knownRobotsTable = new Dictionary<string, RobotSummary>();            
            peopleWhoCanSeeEachRobot = new Dictionary<string, UniqueStringCollection>();
            knownCommunications = new List<RobotCommunicationOccurrence>();            
            robotSounds = new Dictionary<RobotSoundKey, string>();
            robotsGreetingType = new Dictionary<string, ChangeRobotGreetingEffectType>();            
        }

        /// <summary>
        /// Unlike the public constructor, no collection is created here, so every field comes from
        /// the stream.
        /// </summary>
        protected RobotManager(SerializationInfo original_info, StreamingContext context) {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RobotManager));
            simArena = (ISimArena)info.GetValue("RobotManager_simArena", typeof(ISimArena));
            knownRobotsTable = (Dictionary<string, RobotSummary>)info.GetValue("RobotManager_knownRobotsTable", typeof(Dictionary<string, RobotSummary>));
            peopleWhoCanSeeEachRobot = (Dictionary<string, UniqueStringCollection>)info.GetValue("RobotManager_peopleWhoCanSeeEachRobot", typeof(Dictionary<string, UniqueStringCollection>));
            knownCommunications = (List<RobotCommunicationOccurrence>)info.GetValue("RobotManager_knownCommunications", typeof(List<RobotCommunicationOccurrence>));

            // An empty dictionary is passed as the fallback value for streams that lack greeting
            // types.
            robotsGreetingType = (Dictionary<string, ChangeRobotGreetingEffectType>)info.GetValue(
                    "RobotManager_robotsGreetingType", typeof(Dictionary<string, ChangeRobotGreetingEffectType>), 
                    new Dictionary<string, ChangeRobotGreetingEffectType>()
                    );

            try {
                robotSounds = (Dictionary<RobotSoundKey, string>)info.GetValue(
                        "RobotManager_robotSounds", typeof(Dictionary<RobotSoundKey, string>));
            } catch ( Exception ) {
                // OK, we must be upgrading from a serialized version that does not have the target enlargement so lets load it from the old style:
                robotSounds = null; // force the next block of code to perform the initialization!
            }

            // A null here comes from the failed read above or from a stored null, and both are
            // rebuilt from the older format.
            if ( robotSounds == null ) {
                //we're loading from the old simulation!
                robotSounds = new Dictionary<RobotSoundKey, string>();

                // The same key is read again as a dictionary of SoundURI values. Only entries of
                // type DatabaseContent are kept, by their Name; any other sound type is dropped.
                var old_robot_sounds = (Dictionary<RobotSoundKey, SoundURI>)info.GetValue(
                        "RobotManager_robotSounds", typeof(Dictionary<RobotSoundKey, SoundURI>));

                foreach ( var robot_sound_pair in old_robot_sounds ) {
                    var uri = robot_sound_pair.Value;
                    if ( uri.Type == SoundUriType.DatabaseContent ) {
                        robotSounds[robot_sound_pair.Key] = uri.Name;
                    }
                }
                    
            }
        }        
            
        /// <summary>
        /// A struct used as a dictionary key. Its default equality compares all three fields, so
        /// the same robot and kind on two different tracks are separate entries.
        /// </summary>
        [Serializable]
        private struct RobotSoundKey {
            private string robotId;
            private TrackReference track;
            private RobotGreetingType type;

            public RobotSoundKey(string robotId, TrackReference track, RobotGreetingType type) {
                this.robotId = robotId;
                // A new TrackReference is built from the given one instead of storing the caller's
                // reference inside the key.
                this.track = new TrackReference(track);
                this.type = type;
            }

            public string RobotId {
                get { return robotId; }
                set { robotId = value; }
            }


            public TrackReference Track {
                get { return track; }
                set { track = value; }
            }

            /// <summary>
            /// These pass through to the track. getRobotGreeting reads them to filter by role and
            /// to weight by zone.
            /// </summary>
            public ScenarioEventZone ZoneType {
                get { return track.ZoneType; }
                set { track.ZoneType = value; }
            }

            public string ZoneTitle {
                get { return track.ZoneTitle; }
                set { track.ZoneTitle = value; }
            }

            public RobotGreetingType Type {
                get { return type; }
                set { type = value; }
            }
        }

        /// <summary>
        /// robotSounds is written in the string-valued form under the same key that the legacy
        /// SoundURI form used, so the deserializer tries the new type first.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context) {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RobotManager));
            info.AddValue("RobotManager_simArena", simArena);
            info.AddValue("RobotManager_knownRobotsTable", knownRobotsTable);
            info.AddValue("RobotManager_peopleWhoCanSeeEachRobot", peopleWhoCanSeeEachRobot);
            info.AddValue("RobotManager_robotSounds", robotSounds);
            info.AddValue("RobotManager_knownCommunications", knownCommunications);
            info.AddValue("RobotManager_robotsGreetingType", robotsGreetingType);
            
        }

        /// <summary>
        /// create and return a deep copy of this robot manager
        /// </summary>        
        public RobotManager Clone() {
            // The object initializer runs after the constructor and replaces the empty collections
            // it made. simArena is shared, and the event starts with no subscribers on the copy.
            return new RobotManager(simArena) {
                // create a new copy (in case it gets modified in the future these lines need to change)
                knownCommunications = new List<RobotCommunicationOccurrence>(knownCommunications),
                // create a new copy (in case it gets modified in the future these lines need to change)
                knownRobotsTable = new Dictionary<string,RobotSummary>(knownRobotsTable),
                // create a new copy (in case it gets modified in the future these lines need to change)
                peopleWhoCanSeeEachRobot = copyPeopleWhoCanSeeEachRobot(),
                // create a new copy (in case it gets modified in the future these lines need to change)
                robotSounds = new Dictionary<RobotSoundKey,string>(robotSounds),
                // create a new copy (in case it gets modified in the future these lines need to change)
                robotsGreetingType = new Dictionary<string,ChangeRobotGreetingEffectType>(robotsGreetingType),
            };
        }

        /// <summary>
        /// Each robot gets its own new login set, so showing or hiding on a clone leaves the
        /// original unchanged. A null set stays null.
        /// </summary>
        private Dictionary<string, UniqueStringCollection> copyPeopleWhoCanSeeEachRobot() {
            var copy = new Dictionary<string, UniqueStringCollection>();
            foreach ( var pair in peopleWhoCanSeeEachRobot ) {
                UniqueStringCollection people = null;
                if ( pair.Value != null ) {
                    people = new UniqueStringCollection();
                    foreach ( string login in pair.Value.ToStringArray() ) {
                        people.Add(login);
                    }
                }
                copy.Add(pair.Key, people);
            }
            return copy;
        }

        /// <param name="reason">a string indicating why this snapshot is being taken (useful for debugging to see context in the log)</param>
        private void printState(string reason) {
        }

        public bool ContainsRobot(string robotId) {
            return knownRobotsTable.ContainsKey(robotId);
        }

        /// <summary>
        /// Returns a snapshot array of the robot IDs, so later adds and removes do not change it.
        /// </summary>
        public string[] GetRobotsIdsInvolved() {
            string[] result = new string[knownRobotsTable.Count];
            knownRobotsTable.Keys.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Returns null for an unknown ID rather than throwing.
        /// </summary>
        public RobotSummary GetRobotDetails(string robotId) {
            if ( knownRobotsTable.ContainsKey(robotId) ) {
                return knownRobotsTable[robotId];
            }

            return null;
        }

        /// <summary>
        /// A duplicate ID throws before anything changes. A visibility entry is created even when
        /// whoCanSeeIt is null, but the event fires only for a non-null array.
        /// </summary>
        public void AddRobot(RobotSummary robot, string[] whoCanSeeIt) {
            if ( !knownRobotsTable.ContainsKey(robot.RobotId) ) {
                knownRobotsTable.Add(robot.RobotId, robot);
                showRobotToPeople(robot.RobotId, whoCanSeeIt);
            } else {
                throw new Exception("A robot with that id already exists");
            }
            printState("Added robot " + robot.Description);
        }
        /// <summary>
        /// A null array returns before showRobotToPeople, so unlike AddRobot no empty entry is
        /// created for the robot.
        /// </summary>
        public void AddPeopleWhoCanSeeRobot(string robotId, string[] loginsToAdd) {
            if ( loginsToAdd == null ) {
                return;
            }
            showRobotToPeople(robotId, loginsToAdd);
            printState("Added " + loginsToAdd.Length + " people who can see robot " + robotId);
        }
        /// <summary>
        /// The robot does not have to be in knownRobotsTable; its visibility entry is made on
        /// demand.
        /// </summary>
        private void showRobotToPeople(string robotId, string[] peopleToAdd) {
            if ( !peopleWhoCanSeeEachRobot.ContainsKey(robotId) ) {
                peopleWhoCanSeeEachRobot.Add(robotId, new UniqueStringCollection());
            }
            if ( peopleToAdd != null ) {
                UniqueStringCollection peopleWhoCanSeeRobot = peopleWhoCanSeeEachRobot[robotId];
                // Entries created here are never null, but copied or deserialized maps may hold
                // null values, and this branch catches those.
                if ( peopleWhoCanSeeRobot != null ) {
                    foreach ( string personLogin in peopleToAdd ) {
                        peopleWhoCanSeeRobot.Add(personLogin);
                    }
                } else {
                    throw new Exception("list of people who can see robot should not be null");
                }

                // The event carries every login that can now see the robot, not only the newly
                // added ones.
                fireRobotEvent(robotId, getListOfPeopleWhoCanSeeRobot(robotId));
            }
        }

        /// <summary>
        /// Returns all the robots that are visible to the specified user
        /// </summary>        
        public List<string> GetRobotsVisibleToUser(string userLogin) {
            List<string> visibleRobots = new List<string>();
            foreach ( string robotId in knownRobotsTable.Keys ) {
                // Robots with no visibility entry count as invisible. Only registered robots are
                // reported, even if visibility was set for other IDs.
                if ( peopleWhoCanSeeEachRobot.ContainsKey(robotId) && peopleWhoCanSeeEachRobot[robotId].Contains(userLogin) ) {
                    visibleRobots.Add(robotId);
                }
            }

            return visibleRobots;
        }

        private string[] getListOfPeopleWhoCanSeeRobot(string robotId) {
            if ( peopleWhoCanSeeEachRobot.ContainsKey(robotId) ) {
                return peopleWhoCanSeeEachRobot[robotId].ToStringArray();
            }

            return new string[0];
        }

        public RobotSummary[] GetAllRobots() {
            RobotSummary[] results = new RobotSummary[knownRobotsTable.Count];
            knownRobotsTable.Values.CopyTo(results, 0);
            return results;
        }

        #region Hide [] From a robot
        public void HideRobotFromPerson(string robotId, string[] peopleWhoCanNoLongerSeeRobot) {
            hideRobotFromPeople(robotId, peopleWhoCanNoLongerSeeRobot);
        }

        /// <summary>
        /// An unknown robot ID or a robot with no entry does nothing and raises no event.
        /// </summary>
        private void hideRobotFromPeople(string robotId, string[] peopleWhoCanNoLongerSeeRobot) {
            if ( peopleWhoCanSeeEachRobot.ContainsKey(robotId) ) {
                UniqueStringCollection peopleWhoCanSeeRobot = peopleWhoCanSeeEachRobot[robotId];
                if ( peopleWhoCanNoLongerSeeRobot != null ) {
                    foreach ( string personLogin in peopleWhoCanNoLongerSeeRobot ) {
                        peopleWhoCanSeeRobot.Remove(personLogin);
                    }
                }
                // Dropping the empty entry keeps "no key" as the single way of saying nobody sees
                // the robot. A later show re-creates the entry.
                if ( peopleWhoCanSeeRobot.Count == 0 ) {
                    peopleWhoCanSeeEachRobot.Remove(robotId);
                }

                // If the entry was just removed, the event carries an empty array.
                fireRobotEvent(robotId, getListOfPeopleWhoCanSeeRobot(robotId));
            }
        }
        #endregion

        /// <summary>
        /// Only the registry and the visibility entry go, and no event is raised. Sounds, greeting
        /// types and contact records for that ID are left in place.
        /// </summary>
        public void RemoveRobot(string robotId) {
            if ( knownRobotsTable.ContainsKey(robotId) ) {
                knownRobotsTable.Remove(robotId);
                peopleWhoCanSeeEachRobot.Remove(robotId);
            }
            printState("Removed robot " + robotId);
        }


        /// <summary>
        /// A null robot array does nothing. Otherwise each robot is shown to or hidden from the
        /// same users, in array order.
        /// </summary>
        public void UpdateRobotVisibility(string[] robotIds, bool visible, string[] relatedUsers) {
            robotIds = robotIds ?? new string[0];
            foreach ( var robotId in robotIds ) {
                updateRobotVisibility(robotId, visible, relatedUsers);
            }
        }
        /// <summary>
        /// With a null user array, showing only ensures the entry exists. Hiding removes nobody but
        /// can still drop an empty entry and fire the event.
        /// </summary>
        private void updateRobotVisibility(string robot_id, bool visible, string[] relatedUsers) {
            if ( visible ) {
                showRobotToPeople(robot_id, relatedUsers);
            } else {
                hideRobotFromPeople(robot_id, relatedUsers);
            }
        }

        /// <summary>
        /// You can find the end content id in the result.EndContentId value only if the result.RobotGreetingType is Simple 
        /// </summary>        
        public GetRobotGreetingResponse GetRobotGreeting(string robotId, string roleTitle)
        {
            string startContentId = null;
            string endContentId = null;

            // The type is read before the null check, so a null robot ID returns Simple with both
            // content IDs null.
            var greetingType = getRobotGreetingType(robotId);
            if (robotId != null) {
                // A type value outside the three handled cases throws rather than returning an
                // empty response.
                switch ( greetingType ) {
                    case ChangeRobotGreetingEffectType.Simple:
                        getSimpleRobotGreeting(robotId, roleTitle, out startContentId, out endContentId);
                        break;

                    case ChangeRobotGreetingEffectType.Recorded:
                        getRecordedRobotGreeting(robotId, roleTitle, out startContentId);
                        break;

                    case ChangeRobotGreetingEffectType.Conversation:
                        getConversationRobotGreeting(robotId, roleTitle, out startContentId);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("robotGreetingType");
                }
            }

            return new GetRobotGreetingResponse {
                StartContentId = startContentId,
                EndContentId = endContentId,
                RobotGreetingType = greetingType,
            };
        }

        /// <summary>
        /// Recorded and Conversation each look up one content ID, which stays null when nothing
        /// matches.
        /// </summary>
        private void getConversationRobotGreeting(string robotId, string roleTitle, out string contentId) {
            contentId = null;
            KeyValuePair<RobotSoundKey, string>? greeting = getRobotGreeting(robotId, roleTitle, RobotGreetingType.Conversation);
            if ( greeting.HasValue ) {
                contentId = greeting.Value.Value;
            }
        }

        private void getRecordedRobotGreeting(string robotId, string roleTitle, out string contentId) {
            contentId = null;
            KeyValuePair<RobotSoundKey, string>? greeting = getRobotGreeting(robotId, roleTitle, RobotGreetingType.Recorded);
            if ( greeting.HasValue ) {
                contentId = greeting.Value.Value;
            }
        }

        /// <summary>
        /// Hello and Goodbye are looked up separately, so one can be found while the other stays
        /// null.
        /// </summary>
        private void getSimpleRobotGreeting(string robotId, string roleTitle, out string helloContentId, out string goodByeContentId) {
            helloContentId = null;
            goodByeContentId = null;

            KeyValuePair<RobotSoundKey, string>? hello = getRobotGreeting(robotId, roleTitle, RobotGreetingType.Hello);
            if ( hello.HasValue ) {
                helloContentId = hello.Value.Value;
            }

            KeyValuePair<RobotSoundKey, string>? goodbye = getRobotGreeting(robotId, roleTitle, RobotGreetingType.Goodbye);
            if ( goodbye.HasValue ) {
                goodByeContentId = goodbye.Value.Value;
            }
        }

        /// <summary>
        /// For example, a Global entry and a Role entry for "Medic" both match robot R1 and Hello.
        /// With roleTitle "Medic" the Role entry wins, weight 2 over 0. With roleTitle "Pilot" the
        /// Role entry is skipped and the Global one is returned.
        /// </summary>
        private KeyValuePair<RobotSoundKey, string>? getRobotGreeting(string robotId, string roleTitle, RobotGreetingType greeting_type) {
            KeyValuePair<RobotSoundKey, string>? result = null;

            foreach ( KeyValuePair<RobotSoundKey, string> pair in robotSounds ) {
                RobotSoundKey key = pair.Key;
                if ( key.RobotId == robotId && key.Type == greeting_type ) {
                    // Only Role-zone keys are filtered by title. Person, Location and Global keys
                    // match whatever roleTitle is given.
                    if ( key.ZoneType == ScenarioEventZone.Role ) {
                        if ( roleTitle != key.ZoneTitle ) {
                            continue;
                        }
                    }

                    bool result_is_empty;
                    if ( result.HasValue ) {
                        result_is_empty = false;
                        // since its not empty we have to compare the result.Value.Key.Track and pair.Key.Track
                        // And pair will replace the result only if pair.Key has greater priority than result.Value.Key


                        if ( isWeakerPriority(result.Value, pair) ) {
                            // cool, we found a more specific key (the last one has stronger priority)
                            result_is_empty = true;
                        }
                    } else {
                        result_is_empty = true;
                    }

                    // isWeakerPriority uses a strict comparison, so between two keys of equal zone
                    // weight the one met first in enumeration is kept.
                    if ( result_is_empty ) {
                        result = pair;
                    }

                }
            }
            return result;
        }

        private bool isWeakerPriority(KeyValuePair<RobotSoundKey, string> weaker, KeyValuePair<RobotSoundKey, string> stronger) {

            return getZoneWeight(weaker.Key.ZoneType) < getZoneWeight(stronger.Key.ZoneType);
        }

        /// <summary>
        /// More specific zones weigh more: Person 3, Role 2, Location 1, Global 0. Any other zone
        /// value gets -1, so all listed zones outrank it.
        /// </summary>
        private int getZoneWeight(ScenarioEventZone zoneType) {            
            switch ( zoneType ) {
                case ScenarioEventZone.Person:
                    return 3;                    
                case ScenarioEventZone.Role:
                    return 2;                    
                case ScenarioEventZone.Location:
                    return 1;
                case ScenarioEventZone.Global:
                    return 0;
                default:
                    return -1;
            }

        }
        
        /// <summary>
        /// A null ID or a robot never given a type falls back to Simple.
        /// </summary>
        private ChangeRobotGreetingEffectType getRobotGreetingType(string robotId) {
            if ( robotId != null && robotsGreetingType.ContainsKey(robotId) ) {
                return robotsGreetingType[robotId];
            }

            return ChangeRobotGreetingEffectType.Simple;
        }

        public void UpdateRobotGreetings(string robotId, ChangeRobotGreetingEffectType greetingType, string startContentId, string endContentId, 
            TrackReference relatedTrack)
        {
            // The type is stored before the switch. Content held for other greeting kinds is not
            // cleared, so switching the type back makes it reachable again.
            robotsGreetingType[robotId] = greetingType;
            switch ( greetingType ) {
                case ChangeRobotGreetingEffectType.Simple:
                    updateRobotSimpleGreeting(robotId, relatedTrack, startContentId, endContentId);
                    break;

                case ChangeRobotGreetingEffectType.Recorded:
                    updateRobotRecordedGreeting(robotId, relatedTrack, startContentId);
                    break;

                case ChangeRobotGreetingEffectType.Conversation:
                    updateRobotConversationGreeting(robotId, relatedTrack, startContentId);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("greetingType");
            }
        }

        private void updateRobotRecordedGreeting(string robotId, TrackReference relatedTrack, string contentId) {
            updateGreetingType(robotId, relatedTrack, RobotGreetingType.Recorded, contentId);
        }

        private void updateRobotConversationGreeting(string robotId, TrackReference relatedTrack, string contentId) {
            updateGreetingType(robotId, relatedTrack, RobotGreetingType.Conversation, contentId);
        }

        private void updateRobotSimpleGreeting(string robotId, TrackReference relatedTrack,
                                         string helloContentId, string goodbyeContentId)
        {

            updateGreetingType(robotId, relatedTrack, RobotGreetingType.Hello, helloContentId);
            updateGreetingType(robotId, relatedTrack, RobotGreetingType.Goodbye, goodbyeContentId);

        }

        /// <summary>
        /// An empty content ID deletes the entry for this robot, track and kind. A null one leaves
        /// any existing entry untouched. Any other value overwrites it.
        /// </summary>
        private void updateGreetingType(string robotId, TrackReference relatedTrack, RobotGreetingType greetingType, string contentId) {
            RobotSoundKey key = new RobotSoundKey(robotId, relatedTrack, greetingType);
            if ( contentId == "" ) {
                robotSounds.Remove(key);
            } else if ( contentId != null ) {
                robotSounds[key] = contentId;
            }
        }

        /// <summary>
        /// Register that a given robot has contacted a role player via a given type of communication medium.
        /// </summary>        
        public void RegisterRobotContacted(TimeSpan sessionTime, string robotId, string roleTitle, CommunicationMedium communicationMedium) {
            Devel.Assert(communicationMedium != CommunicationMedium.Any,
                         "You can only register robot communications of a specific type (i.e. Phone, Email or SMS)");
            // Removing matches first keeps only the latest occurrence. With an empty or null
            // roleTitle, Matches treats the role as a wildcard, so the robot's earlier contacts
            // over that medium with every role are removed.
            removeRobotContactOccurencesFor(robotId, roleTitle, communicationMedium);
            knownCommunications.Add(new RobotCommunicationOccurrence(sessionTime, robotId, roleTitle, communicationMedium));
        }

        /// <summary>
        /// Checks whether the given robot has contacted the specified role player.
        /// </summary>        
        public bool HasRobotBeenContacted(string robotId, string roleTitle, CommunicationMedium communicationMedium) {
            // An empty roleTitle matches any role and CommunicationMedium.Any matches any medium,
            // so callers can ask broad questions. The robot ID must match exactly.
            foreach ( RobotCommunicationOccurrence co in knownCommunications ) {
                if ( co.Matches(robotId, roleTitle, communicationMedium) ) {
                    return true;
                }
            }

            return false;
        }

        public void ForgetThatRobotHasBeenContacted(string robotId, string roleTitle, CommunicationMedium communicationMedium) {
            removeRobotContactOccurencesFor(robotId, roleTitle, communicationMedium);
        }

        private void removeRobotContactOccurencesFor(string robotId, string roleTitle, CommunicationMedium communicationMedium) {
            // Iterating from the end lets RemoveAt run without skipping the element that shifts
            // into the removed slot.
            for ( int i = knownCommunications.Count - 1; i >= 0; i-- ) {
                if ( knownCommunications[i].Matches(robotId, roleTitle, communicationMedium) ) {
                    knownCommunications.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Raised after each visibility change with the robot ID and the full list of logins that
        /// can see it.
        /// </summary>
        public event RobotManagerEventHandler RobotManagerEvents;
        private void fireRobotEvent(string robotId, string[] whoCanSeeRobot) {
            if ( RobotManagerEvents != null ) {
                RobotManagerEvents(this, new RobotManagerEventArgs(robotId, whoCanSeeRobot));
            }
        }
        
    }
}
