/*
 * Holds the master copy of each shared sync object and sends changes out to connected local
 * managers. A manager registers through Connect or RegisterLocalManager, then registers or
 * subscribes to objects, which records it as holding the master's current revision. Commit applies
 * a manager's updates only when their base revision equals the master's. It then bumps the
 * revision, records which fields changed and queues the object. A one-shot timer, restarted after
 * each commit, then runs doPushUpdate. That builds a diff from the last recorded revision for each
 * subscribed, ready manager that is behind, and posts it. Shared dictionaries are guarded by the
 * sync lock; only the registered objects and the delay are persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

using Timer = System.Timers.Timer;
using IStateAccumulator = System.Collections.Generic.Dictionary<string, byte[]>;
using LocalManagerId = System.String;
using InterStateFieldName = System.String;
using SyncUniqueId = System.String;
using Revision = System.UInt64;
using ProtoBuf;

namespace ObjectSynchronization
{
    /// <summary>
    /// Runs as one WCF service instance that takes concurrent calls, so the methods that touch
    /// shared state take the sync lock themselves.
    /// </summary>
    [Serializable]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SharedObjectMasterRepository : MarshalByRefObjectPersistent, ISharedObjectMasterRepositoryWCF, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// One instance shared with diffGeneratorGroup and handed to every SyncObjectDataCentral
        /// through Initialise, so field bytes are decoded the same way everywhere.
        /// </summary>
        private CustomSerializerGroup customSerializerGroup;


        /// <summary>
        /// Default push delay in milliseconds; also the fallback when a serialized stream has no
        /// pushUpdateDelayTimer value.
        /// </summary>
        private const int PUSH_UPDATE_DELAY_TIMER_MSEC = 250;


        /// <summary>
        /// Guards registeredManagers, registeredObjects, each entry's subscriber and revision
        /// records, and pendingSyncObjectUpdates. Monitor locks are re-entrant, so
        /// getUpdateForeachLocalManager can lock it again while doPushUpdate already holds it.
        /// </summary>
        private object sync;


        /// <summary>
        /// Connected managers by id; a manager must be here before it can register, subscribe to or
        /// commit objects, otherwise assertLocalManagerIsAlreadyRegistered throws.
        /// </summary>
        private Dictionary<LocalManagerId, LocalManagerData> registeredManagers;


        /// <summary>
        /// Master-side record of one sync object: the master copy, the revision and field states
        /// each subscribed manager was last brought to, and the set of fields changed in each
        /// revision. GetObjectData writes only the sync object, so subscribers and change history
        /// start empty after loading, via Initialise.
        /// </summary>
        [Serializable]
        class SyncObjectDataCentral : ISerializable
        {
            /// <summary>
            /// Contains the actual synchronization object and its internal state
            /// </summary>
            private InternalSynchronizationObject internal_internalSyncObject;
            /// <summary>
            /// Associate each local manager to its latest recorded state
            /// </summary>
            [NonSerialized()]
            public Dictionary<string, SubscribedManagerData> SubscribedManagers;

            /// <summary>
            /// Not persisted; Initialise must set this and diffGeneratorGroup before
            /// CreateDiffUpdateFromRevision is called.
            /// </summary>
            [NonSerialized()]
            private CustomSerializerGroup customSerializerGroup;
            [NonSerialized()]
            private DiffGeneratorGroup diffGeneratorGroup;

            /// <summary>
            /// Associate a revision number to a set of fields who have changed state
            /// </summary>
            public Dictionary<Revision, Set<string>> StateChangesPerRevision = new Dictionary<Revision, Set<string>>();


            /// <summary>
            /// Leaves SubscribedManagers null; callers run Initialise right after, as
            /// RegisterSyncObject does.
            /// </summary>
            public SyncObjectDataCentral(InternalSynchronizationObject syncObject)
            {
                InternalSyncObject = syncObject;
            }

            #region ISerializable implmentation
            // this constructor is used for object de-serialization
            protected SyncObjectDataCentral(SerializationInfo original_info, StreamingContext context)
            {
                ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SyncObjectDataCentral));
                // Only the sync object is restored here; the remaining members are set later by
                // Initialise.
                internal_internalSyncObject = info.GetValue<InternalSynchronizationObject>("internal_internalSyncObject");
            }

            // this method will be used during serialization
            public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
            {
                ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SyncObjectDataCentral));
                info.AddValue("internal_internalSyncObject", internal_internalSyncObject);
            }
            #endregion

            /// <summary>
            /// Calling this drops every subscriber record and all revision history, so managers
            /// must subscribe again to be tracked.
            /// </summary>
            public void Initialise(DiffGeneratorGroup diffGeneratorGroup, CustomSerializerGroup customSerializerGroup)
            {
                this.diffGeneratorGroup = diffGeneratorGroup;
                this.customSerializerGroup = customSerializerGroup;
                SubscribedManagers = new Dictionary<string, SubscribedManagerData>();
                StateChangesPerRevision = new Dictionary<ulong, Set<string>>();
            }

            public InternalSynchronizationObject InternalSyncObject
            {
                get
                {
                    return internal_internalSyncObject;
                }
                private set
                {
                    internal_internalSyncObject = value;
                }
            }

            /// <summary>
            /// Revision and field bytes a manager was last brought up to;
            /// CreateDiffUpdateFromRevision diffs the master's state against these.
            /// </summary>
            public class SubscribedManagerData
            {
                public Revision Revision = 0;
                public IStateAccumulator InternalStates = new IStateAccumulator();
            }

            /// <summary>
            /// Returns the union of field names changed after fromRevision up to the current
            /// revision, or every extractable field when the history does not contain fromRevision
            /// + 1.
            /// </summary>
            public Set<string> GetStateChangesSinceRevisionUntilLast(Revision fromRevision)
            {
                Revision actualFromRevision = fromRevision + 1;
                // If the first needed revision is missing (pruned or never recorded), all fields
                // are returned instead. Example: manager at 3, master at 5, records for 4 and 5
                // give their union; without record 4, every field is returned.
                if (StateChangesPerRevision.ContainsKey(actualFromRevision))
                {
                    Set<string> allChanges = new Set<string>();
                    for (Revision ix = actualFromRevision; ix <= InternalSyncObject.Revision; ix++)
                    {
                        if (StateChangesPerRevision.ContainsKey(ix))
                        {
                            allChanges.Include(StateChangesPerRevision[ix]);
                        }
                    }
                    return allChanges;
                }
                return new Set<string>(internal_internalSyncObject.ExtractableFieldNames);
            }

            /// <summary>
            /// Builds one update moving a manager from its recorded revision to the master's
            /// current one. For each changed field it decodes the manager's last bytes and the
            /// master's bytes, sending a diff when one can be generated and the master's full bytes
            /// otherwise.
            /// </summary>
            public SynchronizationDiffUpdate CreateDiffUpdateFromRevision(LocalManagerId localManagerId, Revision latest_revision_on_manager)
            {
                SynchronizationDiffUpdate update = new SynchronizationDiffUpdate(
                    InternalSyncObject.SyncUniqueId,
                    latest_revision_on_manager, //BaseRevision
                    InternalSyncObject.Revision // NewRevision
                    );
                Set<InterStateFieldName> interFields = GetStateChangesSinceRevisionUntilLast(latest_revision_on_manager);
                foreach (var f in interFields)
                {
                    byte[] df;
                    // Requires the manager to be in SubscribedManagers with stored bytes for every
                    // changed field; a missing key throws.
                    object lastValue = customSerializerGroup.FromByteArray(SubscribedManagers[localManagerId].InternalStates[f]);
                    object nextValue = customSerializerGroup.FromByteArray(InternalSyncObject.InternalState[f]);
                    // A false result selects the full-value path below instead of a diff.
                    bool diffSuccessful = diffGeneratorGroup.GenerateDiff(lastValue, nextValue, out df);

                    if (diffSuccessful)
                    {
                        update.DiffUpdates[f] = df;
                    }
                    else
                    {
                        update.FullUpdates[f] = InternalSyncObject.InternalState[f];
                    }
                }
                return update;
            }

            /// <summary>
            /// Records that a manager now holds the master's current revision and state, adding it
            /// as a subscriber when absent; subscribing, committing and pushing all enroll or
            /// advance managers through this.
            /// </summary>
            public void MarkSubscribedManagerAsLatest(string localManagerId)
            {
                if (!SubscribedManagers.ContainsKey(localManagerId))
                {
                    SubscribedManagers[localManagerId] = new SubscribedManagerData();
                }
                var lastRecord = SubscribedManagers[localManagerId];
                lastRecord.Revision = internal_internalSyncObject.Revision;
                // Stores the master's current state dictionary reference itself as the base for
                // later diffs; no copy is made here.
                lastRecord.InternalStates = internal_internalSyncObject.InternalState;
            }

            /// <summary>
            /// Prunes per-revision change records that no subscriber still needs.
            /// </summary>
            public void RemoveObsoeleteStateChangesRecord()
            {
                if (SubscribedManagers.Count > 0)
                {
                    Revision minRevision = SubscribedManagers.Min(pair => pair.Value.Revision);
                    Revision maxRevision = StateChangesPerRevision.Min(pair => pair.Key);
                    // Removes keys from the oldest recorded revision up to, but excluding, the
                    // lowest subscriber revision. Example: records 2..9 with subscribers at 6 and
                    // 8 remove 2..5, so record 7 is still there for the manager at 6.
                    for (Revision revision = maxRevision; revision < minRevision; revision++)
                    {
                        StateChangesPerRevision.Remove(revision);
                    }
                }
                else
                {
                    // With no subscribers, no diff will be requested, so the whole history is
                    // dropped.
                    StateChangesPerRevision.Clear();
                }
            }
        }


        /// <summary>
        /// Sync objects by unique id; GetObjectData persists the whole dictionary as one byte
        /// array.
        /// </summary>
        private Dictionary<SyncUniqueId, SyncObjectDataCentral> registeredObjects;


        private DiffGeneratorGroup diffGeneratorGroup;


        /// <summary>
        /// Set only when an older stream stored registeredObjects in a different shape;
        /// OnDeserialization converts them into registeredObjects.
        /// </summary>
        private Dictionary<string, SyncObjectDataCentral> backcompatibility_registeredObjects_old_2;
        private Dictionary<Guid, SyncObjectDataCentral> backcompatibility_registeredObjects_old_1;

        /// <summary>
        /// Deserialization skips the normal constructors, so this one reads the persisted values
        /// and then runs the same initialization they do.
        /// </summary>
        protected SharedObjectMasterRepository(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SharedObjectMasterRepository));
            registeredObjects = null;
            // Current format: the dictionary as a byte array produced by SerializeUtils.
            byte[] byteArray = (byte[])info.GetValue("registeredObjects", typeof(byte[]));
            if (byteArray != null)
            {
                registeredObjects = (Dictionary<string, SyncObjectDataCentral>) SerializeUtils.FromByteArray(byteArray);
            }
            // Without a byte array, it tries the older string-keyed dictionary, then the
            // Guid-keyed one with an empty default. Converting them is left to OnDeserialization,
            // which runs once the whole object graph has been read.
            if (registeredObjects == null)
            {
                registeredObjects = new Dictionary<string, SyncObjectDataCentral>();
                backcompatibility_registeredObjects_old_2 = (Dictionary<string, SyncObjectDataCentral>)info.GetValue("registeredObjects", typeof(Dictionary<string, SyncObjectDataCentral>));
                if (backcompatibility_registeredObjects_old_2 == null)
                {
                    backcompatibility_registeredObjects_old_1 = (Dictionary<Guid, SyncObjectDataCentral>)info.GetValue("registeredObjects", typeof(Dictionary<Guid, SyncObjectDataCentral>), new Dictionary<Guid, SyncObjectDataCentral>());
                }
            }
            // Streams without a stored delay get the 250 ms default.
            pushUpdateDelayTimer = info.GetInt32("pushUpdateDelayTimer", PUSH_UPDATE_DELAY_TIMER_MSEC);
            initDefaultStates();
            initRegisteredObjects();
        }

        public void OnDeserialization(object sender)
        {
            // Guid keys are turned into their string form, and the string-keyed dictionary is
            // copied as is. The entries are then initialised, since they were not in
            // registeredObjects when the constructor ran.
            if (backcompatibility_registeredObjects_old_1 != null)
            {
                registeredObjects = new Dictionary<string, SyncObjectDataCentral>();
                foreach (var kv_pair in backcompatibility_registeredObjects_old_1)
                {
                    registeredObjects[kv_pair.Key.ToString()] = kv_pair.Value;
                }
            }
            else if (backcompatibility_registeredObjects_old_2 != null)
            {
                registeredObjects = new Dictionary<string, SyncObjectDataCentral>(backcompatibility_registeredObjects_old_2);
            }
            initRegisteredObjects();
        }

        // this method will be used during serialization
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Held so commits and pushes can't change registeredObjects while it is turned into
            // bytes.
            lock (sync)
            {
                ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SharedObjectMasterRepository));
                // Only the registered objects and the delay are saved; managers, pending pushes
                // and the timer are rebuilt by initDefaultStates.
                info.AddValue("registeredObjects", SerializeUtils.ToByteArray(registeredObjects));
                info.AddValue("pushUpdateDelayTimer", pushUpdateDelayTimer);
            }
        }


        // Constructors

        public SharedObjectMasterRepository() : this(PUSH_UPDATE_DELAY_TIMER_MSEC)
        {
        }

        public SharedObjectMasterRepository(int pushUpdateDelayTimer)
        {
            registeredObjects = new Dictionary<string, SharedObjectMasterRepository.SyncObjectDataCentral>();
            // Must be set before initDefaultStates, which copies it into the timer interval.
            this.pushUpdateDelayTimer = pushUpdateDelayTimer;
            initDefaultStates();
            initRegisteredObjects();
        }

        /// <summary>
        /// In a separate method from constructor, because deserializing need them too.
        /// </summary>
        private void initDefaultStates()
        {
            // Recreates each runtime-only member, including the lock and the timer, with no
            // managers and no pending pushes.
            sync = new object();
            registeredManagers = new Dictionary<string, SharedObjectMasterRepository.LocalManagerData>();
            customSerializerGroup = new CustomSerializerGroup();
            diffGeneratorGroup = new DiffGeneratorGroup(customSerializerGroup);
            pendingSyncObjectUpdates = new Set<SyncUniqueId>();
            pushUpdateLock = new object();
            pushingUpdate = false;
            needToPushUpdate = false;
            pushUpdateTimer = new Timer2();
            // With AutoReset off and the Stop below, the timer stays idle until Commit starts it.
            pushUpdateTimer.AutoReset = false;
            pushUpdateTimer.Interval = pushUpdateDelayTimer;
            pushUpdateTimer.Enabled = true;
            pushUpdateTimer.Stop();
            pushUpdateTimer.Elapsed += new EventHandler<ElapsedEventArgs>(pushUpdateTimer_Elapsed);
        }

        /// <summary>
        /// Hands the shared serializer and diff groups to every entry and resets its subscriber and
        /// revision records.
        /// </summary>
        private void initRegisteredObjects()
        {
            foreach (var entry in registeredObjects.Values)
            {
                entry.Initialise(diffGeneratorGroup, customSerializerGroup);
            }
        }

        #region Pushing update code
        /// <summary>
        /// Ids of objects committed since the last push; doPushUpdate copies and clears the set
        /// under sync.
        /// </summary>
        private Set<SyncUniqueId> pendingSyncObjectUpdates;

        private Timer2 pushUpdateTimer;

        /// <summary>
        /// Available while pushingUpdate is true
        /// </summary>
        private bool needToPushUpdate;
        /// <summary>
        /// Guards against concurrent calls from pushUpdateTimer events
        /// </summary>
        private bool pushingUpdate;

        /// <summary>
        /// Makes doPushUpdate runs from timer callbacks take place one at a time.
        /// </summary>
        private object pushUpdateLock = new object();
        /// <summary>
        /// in milisecond, this is how long we delay the push update
        /// </summary>
        private int pushUpdateDelayTimer;

        /// <summary>
        /// Runs on a timer thread. needToPushUpdate is raised first, so a callback arriving during
        /// a push returns early but leaves a flag. The running callback sees that flag at its end
        /// and restarts the timer.
        /// </summary>
        private void pushUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // pushUpdateTimer has reset, so we will need to push update again
                needToPushUpdate = true;

                if (pushingUpdate) return; // Prevents two consecutive calls from Timer.

                lock (pushUpdateLock)     // Allows only one parallel call to doPushUpdate.
                {
                    try
                    {
                        pushingUpdate = true;
                        needToPushUpdate = false;
                        doPushUpdate();
                    }
                    finally
                    {
                        pushingUpdate = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the push are written to the console and not rethrown.
                handleSyncException(ex);
            }

            // check if need to re-push update (because pushUpdateTimer has reset again while we were pushing)
            if (needToPushUpdate && pushUpdateTimer != null)
            {
                // Only the callback that did the push gets here, because the early return above
                // skips it; a late Elapsed during a push therefore leads to another timer run.
                pushUpdateTimer.Start();
            }
        }

        private void handleSyncException(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        /// <summary>
        /// Copies the pending ids and clears the set before building updates, so ids queued after
        /// this point wait for the next push. Everything, including the PostUpdate calls, runs
        /// under sync.
        /// </summary>
        private void doPushUpdate()
        {
            lock (sync)
            {
                // nothing to update, just skip
                if (pendingSyncObjectUpdates.Count == 0)
                {
                    return;
                }

                Set<SyncUniqueId> nextUpdates = new Set<SyncUniqueId>(pendingSyncObjectUpdates);
                pendingSyncObjectUpdates.Clear();

                // Generate update for each local manager, only one generation for each
                var localMgrUpdates = getUpdateForeachLocalManager(nextUpdates);

                // push update with local manager instances
                foreach (var pair in localMgrUpdates)
                {
                    var localManager = pair.Key;
                    var latestUpdates = pair.Value;
                    localManager.PostUpdate(latestUpdates);
                }
            }
        }

        /// <summary>
        /// Builds at most one update per object for each subscribed, ready manager whose revision
        /// differs from the master's, and marks that manager as latest. It then maps manager ids to
        /// their LocalManagerData objects.
        /// </summary>
        private Dictionary<LocalManagerData, List<SynchronizationDiffUpdate>> getUpdateForeachLocalManager(Set<SyncUniqueId> nextUpdates)
        {
            Dictionary<LocalManagerId, List<SynchronizationDiffUpdate>> internalUpdate = new Dictionary<string, List<SynchronizationDiffUpdate>>();

            foreach (SyncUniqueId syncObjectId in nextUpdates)
            {
                lock (sync)
                {
                    var localSyncObject = registeredObjects[syncObjectId];
                    Revision latestRevisionOnMaster = localSyncObject.InternalSyncObject.Revision;

                    // if a local manager hasn't updated to the latest state on master, include it in
                    // the latest update
                    foreach (var pair in new Dictionary<LocalManagerId, SyncObjectDataCentral.SubscribedManagerData>(localSyncObject.SubscribedManagers))
                    {
                        LocalManagerId localManagerId = pair.Key;
                        Revision latestRevisionOnManager = pair.Value.Revision;

                        // defensive, just in case
                        assertLocalManagerIsAlreadyRegistered(localManagerId);

                        // Busy or disposed managers are skipped and keep their old revision, so a
                        // later push for this object diffs from that revision.
                        if (registeredManagers[localManagerId].IsReadyForUpdate && latestRevisionOnMaster != latestRevisionOnManager)
                        {
                            if (!(latestRevisionOnMaster > latestRevisionOnManager))
                            {
                                Devel.DebuggerBreak();
                            }

                            if (!internalUpdate.ContainsKey(localManagerId))
                            {
                                internalUpdate[localManagerId] = new List<SynchronizationDiffUpdate>();
                            }

                            // The diff must be built before the manager is marked latest, because
                            // marking overwrites the revision and states the diff is based on.
                            var update = localSyncObject.CreateDiffUpdateFromRevision(localManagerId, latestRevisionOnManager);
                            internalUpdate[localManagerId].Add(update);

                            // mark as update-to-date
                            localSyncObject.MarkSubscribedManagerAsLatest(localManagerId);
                        }
                    }

                    // release STRAYED recorded state changes
                    localSyncObject.RemoveObsoeleteStateChangesRecord();
                }
            }

            Dictionary<LocalManagerData, List<SynchronizationDiffUpdate>> returnUpdates = new Dictionary<LocalManagerData, List<SynchronizationDiffUpdate>>();

            foreach (var pair in internalUpdate)
            {
                var managerId = pair.Key;
                // Only managers still in registeredManagers get updates; other ids are left out of
                // the result.
                if (registeredManagers.ContainsKey(managerId))
                {
                    LocalManagerData managerData = registeredManagers[managerId];
                    returnUpdates[managerData] = pair.Value;
                }
                else
                {
                    Devel.DebuggerBreak();
                }
            }

            return returnUpdates;
        }
        #endregion


        public void PingService()
        {
        }

        /// <summary>
        /// Detaches, disposes and nulls the timer under sync; Commit and the Elapsed callback check
        /// for null and then stop scheduling pushes. It then drops every manager and subscription,
        /// and errors are logged, not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (sync)
                {
                    // Turn off the push update timer
                    if (pushUpdateTimer != null)
                    {
                        pushUpdateTimer.Elapsed -= new EventHandler<ElapsedEventArgs>(pushUpdateTimer_Elapsed);
                        pushUpdateTimer.Enabled = false;
                        pushUpdateTimer.Dispose();
                        pushUpdateTimer = null;
                    }
                    unsubscribeAllManager();
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
        }

        /// <summary>
        /// Iterates a copy of the manager list because UnregisterLocalManager removes entries from
        /// registeredManagers.
        /// </summary>
        private void unsubscribeAllManager()
        {
            // Dispose all registered manager
            foreach (var pair in new List<LocalManagerData>(registeredManagers.Values))
            {
                try
                {
                    UnregisterLocalManager(pair._managerId);
                }
                catch (Exception e)
                {
                    Devel.CriticalWriteException(e);
                }
            }
            // Also clears subscriptions of ids that were no longer in registeredManagers.
            foreach (SyncObjectDataCentral syncData in registeredObjects.Values)
            {
                syncData.SubscribedManagers.Clear();
            }
        }



        /// <summary>
        /// This method is called on when a new manager logs on.
        /// </summary>
        public void Connect(string localManagerUniqueId)
        {
            // Gets the client callback for the current call through ServerSideWcfProxyToClient and
            // registers it under the given id.
            ISharedObjectLocalRepositoryWCF callback = ServerSideWcfProxyToClient.GetCallback<ISharedObjectLocalRepositoryWCF>();
            RegisterLocalManager(localManagerUniqueId, callback);
        }

        /// <summary>
        /// Registering an id again disposes the old LocalManagerData and replaces it; the manager's
        /// existing subscriptions and revisions stay in place.
        /// </summary>
        public void RegisterLocalManager(string localManagerId, ISharedObjectLocalRepositoryWCF callback)
        {
            lock (sync)
            {
                if (registeredManagers.ContainsKey(localManagerId))
                {
                    registeredManagers[localManagerId].Dispose();
                }
                registeredManagers[localManagerId] = new LocalManagerData(this, localManagerId, callback);
            }
        }


        public void Disconnect(string localManagerUniqueId)
        {
            UnregisterLocalManager(localManagerUniqueId);
        }

        /// <summary>
        /// An unknown id is not an error; it is still removed from every object's subscribers.
        /// </summary>
        public void UnregisterLocalManager(string localManagerUniqueId)
        {
            lock (sync)
            {
                if (registeredManagers.ContainsKey(localManagerUniqueId))
                {
                    var exMgr = registeredManagers[localManagerUniqueId];
                    registeredManagers.Remove(localManagerUniqueId);
                    exMgr.Dispose();
                }

                foreach (SyncObjectDataCentral syncData in registeredObjects.Values)
                {
                    syncData.SubscribedManagers.Remove(localManagerUniqueId);
                }
            }
        }


        public bool HasSyncUniqueId(string syncUniqueId)
        {
            lock (sync)
            {
                return registeredObjects.ContainsKey(syncUniqueId);
            }
        }

        #region Sync object registration and subscription
        /// <summary>
        /// if the desired sync ID already exist, throw an exception
        /// </summary>
        public string RegisterSyncObject(string desiredSyncId, string localManagerId, InternalSynchronizationObject internalSyncObject)
        {
            string result;
            lock (sync)
            {
                // Throws before anything changes if the manager is unknown or the id is taken.
                assertLocalManagerIsAlreadyRegistered(localManagerId);
                if (registeredObjects.ContainsKey(desiredSyncId))
                {
                    throw new ArgumentException("The desired sync id already exists.");
                }

                // Sets the id on the caller's object too, then keeps the clone as the master copy.
                internalSyncObject.SyncUniqueId = desiredSyncId;
                SyncObjectDataCentral internalData = new SyncObjectDataCentral(internalSyncObject.Clone());
                internalData.Initialise(diffGeneratorGroup, customSerializerGroup);

                registeredObjects[internalSyncObject.SyncUniqueId] = internalData;
                // The registering manager is enrolled at the current revision, so it isn't pushed
                // its own initial state.
                subscribeToSyncObject(internalSyncObject.SyncUniqueId, localManagerId);
                result = internalSyncObject.SyncUniqueId;
            }
            return result;
        }

        /// <summary>
        /// Unknown ids map to null in the result; an unregistered manager makes it throw unless
        /// syncIds is empty.
        /// </summary>
        public Dictionary<string, InternalSynchronizationObject> SubscribeToSyncObjects(string localManagerId, string[] syncIds)
        {
            lock (sync)
            {
                Dictionary<SyncUniqueId, InternalSynchronizationObject> result = new Dictionary<string,InternalSynchronizationObject>();
                foreach (var syncId in syncIds)
                {
                    result[syncId] = subscribeToSyncObject(syncId, localManagerId);
                }
                return result;
            }
        }

        public InternalSynchronizationObject SubscribeToSyncObject(string localManagerId, SyncUniqueId syncUniqueId)
        {
            lock (sync)
            {
                return subscribeToSyncObject(syncUniqueId, localManagerId);
            }
        }

        /// <summary>
        /// Caller must hold sync. It returns null for an unknown object. Otherwise it enrolls the
        /// manager at the current revision and returns a clone of the master object, so the state
        /// returned matches the recorded base.
        /// </summary>
        private InternalSynchronizationObject subscribeToSyncObject(SyncUniqueId syncUniqueId, string localManagerId)
        {
            assertLocalManagerIsAlreadyRegistered(localManagerId);
            if (!registeredObjects.ContainsKey(syncUniqueId))
            {
                return null;
            }
            // first, mark local manager state to latest
            var masterCopy = registeredObjects[syncUniqueId];
            masterCopy.MarkSubscribedManagerAsLatest(localManagerId);
            // second, return the latest state from master
            return masterCopy.InternalSyncObject.Clone();
        }

        public void UnsubscribeToSyncObject(string localManagerId, SyncUniqueId syncUniqueId)
        {
            lock (sync)
            {
                // An unknown object throws; a manager that wasn't subscribed leaves the object
                // unchanged.
                if (!registeredObjects.ContainsKey(syncUniqueId))
                {
                    throw new ArgumentException("Attempting to unregister an unregistered sync object");
                }

                unsubscribeLocalManagerFromSyncUniqueId(localManagerId, syncUniqueId);
            }
        }

        /// <summary>
        /// This method is called by local manager when it is going down safely
        /// </summary>
        public void UnsubscribeAllSyncObject(string localManagerId)
        {
            lock (sync)
            {
                // Walks a copy of the entries; objects the manager wasn't subscribed to are
                // unaffected.
                foreach (var syncData in new List<SyncObjectDataCentral>(registeredObjects.Values))
                {
                    unsubscribeLocalManagerFromSyncUniqueId(localManagerId, syncData.InternalSyncObject.SyncUniqueId);
                }
            }
        }

        private void unsubscribeLocalManagerFromSyncUniqueId(LocalManagerId localManagerId, SyncUniqueId syncUniqueId)
        {
            registeredObjects[syncUniqueId].SubscribedManagers.Remove(localManagerId);
        }
        #endregion

        #region Commit update routine
        /// <summary>
        /// Each update must be based on the master's current revision of its object. Returns null
        /// when every update was applied or skipped, and also when the repository is disposed.
        /// Otherwise it returns the conflicts, each carrying the rejected update and a clone of the
        /// master object.
        /// </summary>
        public List<SynchronizationCommitConflict> Commit(LocalManagerId localManagerId, List<SynchronizationDiffUpdate> commitUpdates)
        {
            lock (sync)
            {
                // A null timer means Dispose ran; nothing is applied.
                if (pushUpdateTimer == null) return null;
                // Stop timer: We don't want the Timer.Elapsed event to raise before we enter critical region
                pushUpdateTimer.Stop();
            }

            List<SynchronizationCommitConflict> commitConflicts = new List<SynchronizationCommitConflict>();

            try
            {
                // A null list applies nothing but still restarts the timer.
                List<SynchronizationDiffUpdate> nextCommit = commitUpdates ?? new List<SynchronizationDiffUpdate>();

                lock (sync)
                {
                    // Throws ArgumentException for an unknown manager; the finally block still
                    // restarts the timer.
                    assertLocalManagerIsAlreadyRegistered(localManagerId);

                    foreach (var update in nextCommit)
                    {
                        if(update.FullUpdates.Count == 0 && update.DiffUpdates.Count == 0)
                        {
                            continue; // defensive, just in case
                        }
                        // Updates for unknown objects are dropped without a conflict.
                        if (registeredObjects.ContainsKey(update.SyncUniqueId))
                        {
                            var localSyncObject = registeredObjects[update.SyncUniqueId];

                            // Example: master at 7 and BaseRevision 7 applies and moves to 8. A
                            // second update for the same object in the same list, or one from
                            // another manager still at 7, then conflicts.
                            if (localSyncObject.InternalSyncObject.Revision == update.BaseRevision)
                            {
                                IStateAccumulator state = InternalSyncObjectUtils.ApplyStateChangesDiff(customSerializerGroup, diffGeneratorGroup,
                                    localSyncObject.InternalSyncObject.InternalState, update);

                                localSyncObject.InternalSyncObject.InternalState = state;

                                // Queued for the next push; several commits before the timer fires
                                // lead to one diff per manager for this object.
                                pendingSyncObjectUpdates.Include(update.SyncUniqueId);
                                var nextRevision = update.BaseRevision + 1;
                                localSyncObject.InternalSyncObject.Revision = nextRevision;
                                // Records which fields changed in the new revision, so
                                // GetStateChangesSinceRevisionUntilLast can build diffs for
                                // managers behind it.
                                localSyncObject.StateChangesPerRevision[nextRevision] = update.StateChanges;
                                // The committer already has this state, so marking it latest keeps
                                // it from being pushed its own change.
                                localSyncObject.MarkSubscribedManagerAsLatest(localManagerId);
                            }
                            else
                            {
                                // Add a commit conflict
                                commitConflicts.Add(new SynchronizationCommitConflict(
                                    update,
                                    localSyncObject.InternalSyncObject.Clone()
                                    ));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Restarted even when the commit threw, so queued pushes still go out.
                lock (sync)
                {
                    // Start pushUpdateTimer: Allow the Timer.Elapsed event to raise again
                    if (pushUpdateTimer != null)
                    {
                        pushUpdateTimer.Start();
                    }
                }
            }

            if (commitConflicts.Count == 0)
            {
                return null;
            }
            return commitConflicts;
        }
        #endregion

        /// <summary>
        /// One of the purposes is, it's used to serialize (binary) the sync object on demand
        /// </summary>
        public List<InternalSynchronizationObject> GetLatestState(Set<SyncUniqueId> syncObjectIds)
        {
            // Unknown ids are skipped, so the result can be shorter than the input and is not
            // keyed by id.
            List<InternalSynchronizationObject> returnList = new List<InternalSynchronizationObject>();
            lock (sync)
            {
                foreach (SyncUniqueId oid in syncObjectIds)
                {
                    if (registeredObjects.ContainsKey(oid))
                    {
                        var objData = registeredObjects[oid];
                        returnList.Add(objData.InternalSyncObject.Clone());
                    }
                }

            }
            return returnList;
        }

        private void assertLocalManagerIsAlreadyRegistered(LocalManagerId localManagerId)
        {
            if (!registeredManagers.ContainsKey(localManagerId))
            {
                Devel.DebuggerBreak();
                throw new ArgumentException("Local manager is not registered.");
            }
        }

        /// <summary>
        /// One connected manager: wraps its callback in a dispatcher whose pending sends gate
        /// pushes through IsReadyForUpdate.
        /// </summary>
        private class LocalManagerData : IDisposable
        {
            public LocalManagerId _managerId;
            /// <summary>
            /// null if it has been disposed
            /// </summary>
            private GenericDispatcher<ISharedObjectLocalRepositoryWCF> updateBroadcaster;

            private SharedObjectMasterRepository parent;


            public LocalManagerData(SharedObjectMasterRepository parent, LocalManagerId managerId, ISharedObjectLocalRepositoryWCF localRepository)
            {
                this.parent = parent;
                this._managerId = managerId;
                this.updateBroadcaster = new GenericDispatcher<ISharedObjectLocalRepositoryWCF>();
                updateBroadcaster.AddListener(managerId, localRepository);
            }

            public bool IsReadyForUpdate
            {
                get
                {
                    // False once disposed or while a send is still active, so
                    // getUpdateForeachLocalManager skips this manager.
                    return updateBroadcaster != null && updateBroadcaster.ActiveTaskCount == 0;
                }
            }

            /// <summary>
            /// Disposes the dispatcher once and nulls it, after which PostUpdate and
            /// IsReadyForUpdate treat the manager as gone.
            /// </summary>
            public void Dispose()
            {
                if (updateBroadcaster != null)
                {
                    updateBroadcaster.Dispose();
                    updateBroadcaster = null;
                }
            }

            public void PostUpdate(List<SynchronizationDiffUpdate> updates)
            {
                if (updateBroadcaster != null)
                {
                    // Serialized once with protobuf, and the same bytes go to every listener;
                    // after Dispose, updates are dropped.
                    byte[] updates_bin = ProtoSerializerUtils.ToByteArray(updates);

                    updateBroadcaster.ForEach(receipient =>
                        {
                            receipient.HandlePushUpdates(updates_bin);
                        });
                }
            }
        }
    }
}
