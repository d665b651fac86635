/*
 * Keeps client-side copies of shared objects in step with a master repository, reached either
 * directly or through a WCF connector. Subscribing loads an object's serialized state into a
 * SyncObjectDataLocal record, whose LocalSharingController hands out locks; releasing a lock flags
 * the object and starts a short commit timer. DoCommit then diffs each flagged or polled object
 * against its last known base state and sends the diffs. It either promotes the sent state to base
 * revision + 1 or gives the master's state and the rejected changes to the conflict resolver.
 * Pushed updates are queued, then applied when their base revision matches, dropped when older,
 * and batched for a GetLatestState refresh when newer. Two monitors guard shared state:
 * commitLock, always taken first, serializes commits with push handling, and sync guards the
 * subscription table and the pending-refresh set.
 */
namespace ObjectSynchronization
{
    using R3.Avalanche.Types;
    using R3.Avalanche.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.Linq;
    using System.Threading;
    using System.Timers;

    /// <summary>
    /// WCF may deliver master callbacks such as HandlePushUpdates on several threads at once and
    /// outside the caller's synchronization context, which is why the shared fields below are read
    /// and written under sync or commitLock.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SharedObjectLocalRepository : MarshalByRefObjectPersistent, ISharedObjectLocalRepositoryWCF, IReconnectibleClient
    {
        #region Constants

        /// <summary>
        /// Delay before refreshing objects whose pushed update was ahead of the local revision;
        /// each such update stops and restarts this timer, so ids pushed close together are fetched
        /// in one GetLatestState call.
        /// </summary>
        private const int PUSH_UPDATE_CONFLICT_REFRESH_DELAY_IN_MSEC = 250;

        /// <summary>
        /// The local repository waits for COMMIT_WAIT_DELAY_IN_MSEC before
        /// sending its changes to the master, so that it can summarize the diffs
        /// from multiple changes instead of sending them out piecemeal.
        /// </summary>
        private const int COMMIT_WAIT_DELAY_IN_MSEC = 150;

        /// <summary>
        /// Subscribed objects with polling enabled are checked for state changes every
        /// STATE_CHANGES_POLLING_INTERVAL_IN_MSEC.
        /// </summary>
        private const int STATE_CHANGES_POLLING_INTERVAL_IN_MSEC = 100;

        #endregion

        #region Backward compatibility fields

        /// <summary>
        /// Shared by every SyncObjectDataLocal created here: customSerializerGroup turns field
        /// values into bytes and back, and diffGeneratorGroup, built on that same serializer group
        /// in init, produces and applies per-field diffs.
        /// </summary>
        private DiffGeneratorGroup diffGeneratorGroup;
        private CustomSerializerGroup customSerializerGroup;

        #endregion

        /// <summary>
        /// A unique id generated at client side on startup, used to identify
        /// local synchronization manager to central manager at server.
        /// This unique id is required because a client can have more than
        /// one local synchronization manager at the same time.
        /// </summary>
        private readonly string managerUniqueId;

        /// <summary>
        /// The target object for remote method invocation -- commit, update, broadcast
        /// data.
        /// </summary>
        private ISharedObjectMasterRepositoryWCF _masterRepository;

        /// <summary>
        /// Set only by the WCF constructor, where its Proxy becomes _masterRepository;
        /// Dispose(true) shuts it down and nulls it.
        /// </summary>
        private WcfConnector<ISharedObjectMasterRepositoryWCF, ISharedObjectLocalRepositoryWCF> _masterRepositoryConnector;
        
        /// <summary>
        /// Timers for refreshing objects that conflicted with a pushed update, for checking
        /// subscribed objects with polling enabled for state changes every
        /// <see cref="STATE_CHANGES_POLLING_INTERVAL_IN_MSEC"/>, and for committing pending changes.
        /// Read only objects are not checked.
        /// </summary>
        Timer2 pushUpdateConflictRefreshTimer;
        /// <summary>
        /// Polls objects with PollingEnabled; its handler rearms it only while at least one
        /// writable subscribed object still has polling on, and TriggerStateCheckUpdate restarts
        /// it.
        /// </summary>
        Timer2 stateChangesCheckTimer;
        /// <summary>
        /// One-shot commit delay started by lock releases that trigger a commit; its handler keeps
        /// committing until a pass finds nothing to send.
        /// </summary>
        Timer2 serverCommitTimer;
        /// <summary>
        /// Set by the polling handler when a polled object has uncommitted changes; while it is
        /// true, every polling pass starts the commit timer.
        /// </summary>
        bool isAnyPolledObjectChanged;
        /// <summary>
        /// True only when built from a WCF reference. Dispose() and UnsubscribeAllSyncObject pass
        /// it on, so only in WCF mode is the master told about unsubscription and the connector
        /// shut down.
        /// </summary>
        private bool _isServerConnected;
        /// <summary>
        /// Decouples HandlePushUpdates, which runs on the callback thread, from applying the
        /// updates: each deserialized batch is queued here and drained by handleUpdateQueue.
        /// </summary>
        private QueueBroadcaster<List<SynchronizationDiffUpdate>> updateQueue;

        /// <summary>
        /// Keyed by sync unique id and read or written under sync. An entry lives from
        /// subscribeObject until unsubscribeObject; controllers index it directly, so their
        /// LatestState, PreviousState and FireSharedObjectChanged throw once their id has been
        /// removed.
        /// </summary>
        private Dictionary<string, SyncObjectDataLocal> subscribedObjects = new Dictionary<string, SyncObjectDataLocal>();

        /// <summary>
        /// The sync unique ids that conflicted with a server update and are refreshed by
        /// <see cref="pushUpdateConflictRefreshTimer"/>.
        /// </summary>
        private Set<string> pendingUpdate = new Set<string>();

        private const int MAX_DIFF_BYTES_COUNT = 1024;
        /// <summary>
        /// Serializes DoCommit with handlePushUpdate, so a pushed diff is never applied to a base
        /// state while a commit built on that base is in flight. Both take commitLock before sync;
        /// code needing both locks must keep that order or risk deadlock.
        /// </summary>
        private object commitLock = new object();

        /// <summary>
        /// Orders pending diffs by a weight that grows with Priority and approximate size and
        /// shrinks with the number of waiting commits; CompareTo puts lower weights first.
        /// </summary>
        class CommitSchedulerObject : IComparable<CommitSchedulerObject>
        {
            public SynchronizationDiffUpdate Diff;
            public int ApproximateSizeCount;
            public int Priority;
            public int PendingCommitCounter;
            public CommitSchedulerObject(SynchronizationDiffUpdate diffUpdate, int approximateSizeCount, int priority, int pendingCommitCounter)
            {
                this.Diff = diffUpdate;
                this.ApproximateSizeCount = approximateSizeCount;
                this.Priority = priority;
                this.PendingCommitCounter = pendingCommitCounter;
            }
            private double weight
            {
                // Float division keeps the size term fractional: Priority 2, ApproximateSizeCount
                // 10000 and PendingCommitCounter 1 give 2 + 2.0 - 1 = 3.0.
                get { return Priority + (ApproximateSizeCount / 5000f) - PendingCommitCounter; }
            }

            /// <summary>
            /// Returns only the sign of the weight difference, since that difference is a double;
            /// equal weights compare as 0.
            /// </summary>
            public int CompareTo(CommitSchedulerObject other)
            {
                var scoreDiff = this.weight - other.weight;
                if (scoreDiff < 0)
                {
                    return -1;
                }
                if (scoreDiff > 0)
                {
                    return 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// Main monitor for subscribedObjects, pendingUpdate and _masterRepository, exposed through
        /// Sync. Monitor locks are reentrant, so buildDiffCommits can lock it again when DoCommit
        /// already holds it.
        /// </summary>
        private object sync = new object();
        /// <summary>
        /// True only while DoCommit runs; its finally block resets it.
        /// </summary>
        private bool isCommitting = false;

        /// <summary>
        /// Both public constructors chain here, so the manager id exists before registration, and
        /// the timers and update queue exist before any callback can arrive.
        /// </summary>
        private SharedObjectLocalRepository() : base()
        {
            managerUniqueId = Guid.NewGuid().ToString();
            init();
        }

        /// <summary>
        /// In-process mode: registers with the master object directly. If registration throws, the
        /// timers and queue are torn down without contacting the master, and the exception is
        /// rethrown.
        /// </summary>
        public SharedObjectLocalRepository(SharedObjectMasterRepository directRepository) : this()
        {
            _isServerConnected = false;
            // contact and register to central manager at server side

            try
            {
				// Passes this instance to the master, which lets it call back with pushed updates;
				// _masterRepository is assigned only after this call succeeds.
				directRepository.RegisterLocalManager(managerUniqueId, this);

				this._masterRepository = directRepository;
			}
            catch (Exception ex)
            {
                this.Dispose(false);
                throw ex;
            }
        }

        /// <summary>
        /// WCF mode: opens a connector with this instance as the callback target, then announces
        /// the manager id through Connect. On any failure, Dispose(false) frees local resources
        /// without touching the master or connector, and the exception is rethrown.
        /// </summary>
        public SharedObjectLocalRepository(WCFServiceReference masterRepositoryReference) : this()
        {
            this._isServerConnected = true;
            try
            {
                _masterRepositoryConnector = new WcfConnector<ISharedObjectMasterRepositoryWCF, ISharedObjectLocalRepositoryWCF>(masterRepositoryReference, this, 0d);
                _masterRepository = _masterRepositoryConnector.Proxy;

                _masterRepository.Connect(managerUniqueId);
            }
            catch (Exception ex)
            {
                this.Dispose(false);
                throw ex;
            }
        }

        /// <summary>
        /// Initialize all timers.
        /// </summary>
        private void init()
        {
            // Batches added by HandlePushUpdates are handed to handleUpdateQueue. Each timer below
            // is one-shot and is left stopped: setting Enabled and then calling Stop keeps it idle
            // until a later Start.
            updateQueue = new QueueBroadcaster<List<SynchronizationDiffUpdate>>(this.handleUpdateQueue, "SharedObjectLocalRepository.updateQueue");
            serverCommitTimer = new Timer2();
            serverCommitTimer.AutoReset = false;
            serverCommitTimer.Interval = COMMIT_WAIT_DELAY_IN_MSEC;
            serverCommitTimer.Enabled = true;
            serverCommitTimer.Stop();
            serverCommitTimer.Elapsed += this.serverCommitTimer_Elapsed;

            stateChangesCheckTimer = new Timer2();
            stateChangesCheckTimer.AutoReset = false;
            stateChangesCheckTimer.Interval = STATE_CHANGES_POLLING_INTERVAL_IN_MSEC;
            stateChangesCheckTimer.Enabled = true;
            stateChangesCheckTimer.Stop();
            stateChangesCheckTimer.Elapsed += this.stateChangesCheckTimer_Elapsed;

            pushUpdateConflictRefreshTimer = new Timer2();
            pushUpdateConflictRefreshTimer.AutoReset = false;
            pushUpdateConflictRefreshTimer.Interval = PUSH_UPDATE_CONFLICT_REFRESH_DELAY_IN_MSEC;
            pushUpdateConflictRefreshTimer.Enabled = true;
            pushUpdateConflictRefreshTimer.Stop();
            pushUpdateConflictRefreshTimer.Elapsed += pushUpdateConflictRefreshTimer_Elapsed;

            // The diff generator group is built on the serializer group, so both convert field
            // values the same way.
            customSerializerGroup = new CustomSerializerGroup();
            diffGeneratorGroup = new DiffGeneratorGroup(customSerializerGroup);
        }

        /// <summary>
        /// Drains every batch currently queued. A failing batch is logged and skipped, so later
        /// batches are still applied.
        /// </summary>
        private void handleUpdateQueue(Queue<List<SynchronizationDiffUpdate>> broadcastqueue)
        {
            while (broadcastqueue.Count > 0)
            {
                var update = broadcastqueue.Dequeue();
                try
                {
                    handlePushUpdate(update);
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }
            }
        }

        /// <summary>
        /// Uses the connection mode chosen by the constructor.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(_isServerConnected);
        }

		/// <param name="isServerConnected">
		/// if centralized manager is located at a local thread, no disposal of proxy is needed
		/// </param>
		public void Dispose(bool isServerConnected)
        {
			// stop and dispose the update queue and the timers
			if (updateQueue != null)
			{
                // The queue goes first so that no further pushed batch is applied;
                // HandlePushUpdates returns early once it is null.
                updateQueue.Dispose();
                updateQueue = null;
			}
            if (serverCommitTimer != null)
            {
                // Each timer is stopped and detached before disposal, and its field is nulled, so
                // TriggerCommitTimer and TriggerStateCheckUpdate do nothing afterwards.
                serverCommitTimer.Stop();
                serverCommitTimer.Elapsed -= this.serverCommitTimer_Elapsed;
                serverCommitTimer.Enabled = false;
                serverCommitTimer.Dispose();
                this.serverCommitTimer = null;
            }

            if (this.stateChangesCheckTimer != null)
            {
                this.stateChangesCheckTimer.Stop();
                this.stateChangesCheckTimer.Elapsed -= this.stateChangesCheckTimer_Elapsed;
                this.stateChangesCheckTimer.Enabled = false;
                this.stateChangesCheckTimer.Dispose();
                this.stateChangesCheckTimer = null;
            }

            if (this.pushUpdateConflictRefreshTimer != null)
            {
                pushUpdateConflictRefreshTimer.Stop();
                pushUpdateConflictRefreshTimer.Elapsed -= pushUpdateConflictRefreshTimer_Elapsed;
                pushUpdateConflictRefreshTimer.Enabled = false;
                pushUpdateConflictRefreshTimer.Dispose();
                pushUpdateConflictRefreshTimer = null;
            }

            try
            {
                // Unsubscription runs after the timers are gone, so no commit or poll fires on
                // objects being removed; a failure is logged and disposal continues.
                this.unsubscribeAllSyncObject(isServerConnected);
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }

            // dispose the central manager connection only if connection to the central manager 
            // is established using WCF
            if (isServerConnected && this._masterRepositoryConnector != null)
            {
                // Shut down last, after the master has had the chance to drop this manager's
                // subscriptions.
                this._masterRepositoryConnector.Shutdown();
                this._masterRepositoryConnector = null;
            }
        }

        /// <summary>
        /// Timer handling for state changes detection.
        /// Iterates through all subscribed objects that are not read only and have polling enabled,
        /// and if any of them has uncommitted state changes, sets <see cref="isAnyPolledObjectChanged"/>
        /// and starts the commit timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stateChangesCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread under sync, so subscribedObjects cannot change while it is
            // walked. Example: A is read only, B has polling off, C polls and has changed. A is
            // skipped, B is locked but ignored, and C sets the flag and ends the loop; the poll
            // timer rearms because C polls, and the commit timer starts.
            lock (sync)
            {
                bool atLeastOnePollEnabled = false;
                foreach (var value in subscribedObjects.Values)
                {
                    if (value.SharedAccessProtection == SharedAccessProtection.ReadOnly)
                    {
                        // this is readonly, do not enable polling changes
                        continue;
                    }
                    var controller = value.controller;
                    // ReadLock takes the controller's exclusive update lock without flagging a
                    // commit, so owners using the controller's locks cannot change the object
                    // while IsStateChanged serializes and compares its fields.
                    using (controller.ReadLock())
                    {
                        if (controller.PollingEnabled)
                        {
                            atLeastOnePollEnabled = true;

                            // Check state here
                            if (this.isAnyPolledObjectChanged || value.IsStateChanged)
                            {
                                // Once the flag is set, the test above is true for the first
                                // polled object of every later pass, so no further objects are
                                // diffed.
                                this.isAnyPolledObjectChanged = true;
                                
                                // At least once is enough to set force server update
                                break;
                            }
                        }
                    }
                }

                // Polling stops by itself when no writable object has polling on; PollingEnabled's
                // setter starts it again.
                if (atLeastOnePollEnabled)
                {
                    // Restart the state change checks
                    this.stateChangesCheckTimer.Start();
                }

                if (this.isAnyPolledObjectChanged)
                {
                    this.serverCommitTimer.Start();
                }
            }
        }
        #region SynchronizationManager interface

        /// <summary>
        /// Read and written under sync so that a replacement is seen by timer and callback threads;
        /// the private methods read the field directly.
        /// </summary>
        public ISharedObjectMasterRepositoryWCF MasterRepository
		{
            get { lock (sync) return this._masterRepository; }
            set { lock (sync) this._masterRepository = value; }
		}

        /// <summary>
        /// Exposes the repository's main lock.
        /// </summary>
        public object Sync
        {
            get { return this.sync; }
        }

        public string ManagerUniqueId
        {
            get { return this.managerUniqueId; }
        }

        /// <summary>
        /// Extracts the object's current state, registers it with the master under desiredSyncId,
        /// and only then adds it locally as read-write with polling off. If the master throws,
        /// nothing is subscribed locally.
        /// </summary>
        public void RegisterSyncObject(string desiredSyncId, ISharedObject syncObject, ISharedObjectConflictResolver conflictResolver)
        {
            InternalSyncObjectUtils.AssertISynchronizedObjectIsValid(syncObject);

            var extractableFieldNames = InternalSyncObjectUtils.GetExtractableFieldNames(syncObject.GetType());
            var internalState = InternalSyncObjectUtils.ExtractState(extractableFieldNames, syncObject, customSerializerGroup);
            // The fresh GUID fills the id slot only until subscribeObject overwrites it with
            // desiredSyncId; the revision starts at 0.
            var internalObject = new InternalSynchronizationObject(Guid.NewGuid().ToString(), syncObject.GetType(), internalState, 0L);

			// Registers to master then add to subscribed set.
			this._masterRepository.RegisterSyncObject(desiredSyncId, this.managerUniqueId, internalObject);

            // Local subscription happens under sync after the master call, which runs without it.
            lock (sync)
                subscribeObject(desiredSyncId, syncObject, conflictResolver, internalObject, false, SharedAccessProtection.ReadWrite);
        }

        /// <summary>
        /// Subscribes several ids in one master call. Ids already subscribed are filtered out
        /// first. Ids for which the master returns null are reported through unexistedSyncId. The
        /// rest are subscribed with their own resolver and access protection, polling off.
        /// </summary>
        public void PreSubscribeToSyncObject(List<SynchronizationPreSubscriptionData> preSubscriptions, out List<string> unexistedSyncId)
        {
            lock (sync)
                this.assertCentralManagerIsNotNull();

            unexistedSyncId = new List<string>();
            Dictionary<string, SynchronizationPreSubscriptionData> notSubscribedSyncIdDataMap;
            // Filtering is done under sync, but the remote call below is made outside it.
            lock (sync)
                notSubscribedSyncIdDataMap = preSubscriptions.Filter(data => !this.subscribedObjects.ContainsKey(data.SyncUniqueId)).ConvertToDictionary(data => data.SyncUniqueId, data => data);
            
            var notSubscribedSyncId = new List<string>(notSubscribedSyncIdDataMap.Keys);
            if (notSubscribedSyncId.Count == 0)
            {
                return;
            }

            // Made without sync so a slow master does not block timers and callbacks. If another
            // thread subscribes one of these ids meanwhile, subscribeObject replaces that entry.
            var latestSyncObjects = _masterRepository.SubscribeToSyncObjects(managerUniqueId, notSubscribedSyncId.ToArray());
            lock (sync)
            {
                foreach (var latestObjectEntry in latestSyncObjects)
                {
                    var syncId = latestObjectEntry.Key;
                    var latestObject = latestObjectEntry.Value;
					// Possibly removed or  timeout removed
                    if (latestObject == null)
                    {
                        unexistedSyncId.Add(syncId);
                        continue;
                    }
                    // Skip if already subscribed
                    if (!notSubscribedSyncIdDataMap.ContainsKey(latestObject.SyncUniqueId))
                    {
                        continue;
                    }
                    SynchronizationPreSubscriptionData subscriptionData = notSubscribedSyncIdDataMap[latestObject.SyncUniqueId];

                    List<string> unused;
                    // The conversion's error list is discarded here.
                    subscribeObject(subscriptionData.SyncUniqueId, latestObject.ToISynchronizedObject(customSerializerGroup, out unused), subscriptionData.ConflictResolver, latestObject, false, subscriptionData.SharedAccessProtection);
                }
            }
        }

        /// <summary>
        /// Returns the existing object, with an empty error list, when the id is already
        /// subscribed. Otherwise it fetches the latest state from the master outside sync, converts
        /// it, and subscribes it. A null from the master yields null and no local entry.
        /// </summary>
        public ISharedObject SubscribeToSyncObject(string syncUniqueId, ISharedObjectConflictResolver conflictResolver, SharedAccessProtection sharedAccessProtection, out List<string> errorMessages)
        {
            lock (sync)
            {
                this.assertCentralManagerIsNotNull();
                // if the object with the same sync id has already been subscribed to by 
                // current local manager, simply return it
                if (this.subscribedObjects.ContainsKey(syncUniqueId))
                {
                    errorMessages = new List<string>();
                    return this.subscribedObjects[syncUniqueId].controller.SharedObject;
                }
            }

            var latestObject = _masterRepository.SubscribeToSyncObject(this.managerUniqueId, syncUniqueId);
            if (latestObject == null)
            {
                errorMessages = new List<string>();
                return null;
            }
            // errorMessages comes from converting the master's state into an object.
            var syncObject = latestObject.ToISynchronizedObject(this.customSerializerGroup, out errorMessages);

            lock (sync)
            {
                // Subscribed with polling off; the owner can turn it on through the controller's
                // PollingEnabled.
                this.subscribeObject(syncUniqueId, syncObject, conflictResolver, latestObject, false, sharedAccessProtection);
                return syncObject;
            }
        }

        /// <summary>
        /// The master is told first, then the local entry is removed; if the master call throws,
        /// the object stays subscribed locally.
        /// </summary>
        public void UnsubscribeToSyncObject(string syncUniqueId)
        {
            lock (sync)
                this.assertCentralManagerIsNotNull();

            this._masterRepository.UnsubscribeToSyncObject(managerUniqueId, syncUniqueId);
            lock (sync)
                this.unsubscribeObject(syncUniqueId);
        }

        public void UnsubscribeAllSyncObject()
        {
            unsubscribeAllSyncObject(_isServerConnected);
        }

        /// <summary>
        /// The master is told only in WCF mode, and a failure there is logged so local
        /// unsubscription still happens. Locally, every entry is removed and its object notified.
        /// </summary>
        private void unsubscribeAllSyncObject(bool isServerConnected)
        {
            if (isServerConnected) // this is existing isolated implementation code depends on it.
            {
                try
                {
                    if (_masterRepository != null)
                    {
                        _masterRepository.UnsubscribeAllSyncObject(managerUniqueId);
                    }
                }
                catch (Exception e)
                {
                    Devel.CriticalWriteException(e);
                }
            }

            lock (sync)
            {
                // Iterates over a copy because unsubscribeObject removes entries from the
                // dictionary.
                foreach (var data in new List<SyncObjectDataLocal>(subscribedObjects.Values))
                {
                    unsubscribeObject(data.controller.SyncUniqueId);
                }
            }
        }
        #endregion
        /// <summary>
        /// Caller must hold sync. Stamps the id onto the internal object, builds the local record
        /// (which attaches a new controller to the object), and stores it, replacing any record
        /// under the same id. The poll timer is started only when polling is requested.
        /// </summary>
        private void subscribeObject(string syncUniqueId, ISharedObject obj, ISharedObjectConflictResolver conflictResolver,
            InternalSynchronizationObject internalObject, bool enablePollingStateChanges, SharedAccessProtection sharedAccessProtection)
        {
            internalObject.SyncUniqueId = syncUniqueId;
            var syncDataLocal = new SyncObjectDataLocal(obj, internalObject, sharedAccessProtection, customSerializerGroup, diffGeneratorGroup, this, enablePollingStateChanges, conflictResolver);

            subscribedObjects[syncUniqueId] = syncDataLocal;

            if (enablePollingStateChanges)
            {
                stateChangesCheckTimer.Start();
            }
        }

        /// <summary>
        /// Caller must hold sync. Removes the record before notifying the object, so the
        /// controller's lookups no longer find it; an unknown id does nothing.
        /// </summary>
        private void unsubscribeObject(string syncUniqueId)
        {
            if (subscribedObjects.ContainsKey(syncUniqueId))
            {
                // Notify to all shared object of exception
                var value = subscribedObjects[syncUniqueId];
                subscribedObjects.Remove(syncUniqueId);

                value.controller.HandleSyncObjectUnsubscribed();
            }
        }

        /// <summary>
        /// Adds the ids to the pending set, then fetches and applies the master state on the
        /// calling thread, together with any ids already pending from push updates.
        /// </summary>
        public void UpdateBlocking(IEnumerable<string> syncUniqueId)
        {
            lock (sync)
                pendingUpdate.Include(syncUniqueId);

            doRefreshPendingUpdate();
        }

        /// <summary>
        /// Builds the diffs of the uncommitted changes of all writable subscribed objects
        /// that are flagged for commit or have polling enabled.
        /// </summary>
        /// <param name="syncIdCommited"></param>
        /// <param name="committedLatestState"></param>
        /// <returns></returns>
        private List<SynchronizationDiffUpdate> buildDiffCommits(out List<string> syncIdCommited, out Dictionary<string, Dictionary<string, byte[]>> committedLatestState)
        {
            // committedLatestState maps each id to the full serialized state captured while its
            // diff was built; DoCommit makes it the new base state when the commit succeeds, so
            // the object is not extracted again.
            committedLatestState = new Dictionary<string, Dictionary<string, byte[]>>();

            lock (sync)
            {
                syncIdCommited = new List<string>();
                // Works on a copy of the subscribed ids.
                var generatedUniqueId = this.generateScheduledUniqueId();

                var localGeneratedDiffs = new List<SynchronizationDiffUpdate>();
                foreach (var syncUniqueId in generatedUniqueId)
                {
                    if (!subscribedObjects.ContainsKey(syncUniqueId))
                    {
                        continue;
                    }
                    var syncDataLocal = subscribedObjects[syncUniqueId];
                    if (syncDataLocal.SharedAccessProtection == SharedAccessProtection.ReadOnly)
                    {
                        continue;
                    }
                    var controller = syncDataLocal.controller;
                    using (controller.ReadLock())
                    {
                        // Objects neither flagged by a lock release nor polled are skipped without
                        // diffing. Example: an object locked and released through Lock() has
                        // CommitFlag true and is diffed, while ReadLock leaves the flag as it was.
                        if (!(controller.CommitFlag || controller.PollingEnabled))
                        {
                            continue;
                        }
                        int sizeCount;
                        Dictionary<string, byte[]> latestState;
                        var uncommitedDiff = syncDataLocal.CreateUncommitedChangesDiff(out sizeCount, out latestState);
                        if (uncommitedDiff != null)
                        {
                            this.assertValidAccessProtection(uncommitedDiff, syncDataLocal.SharedAccessProtection);
                            committedLatestState[syncUniqueId] = latestState;
                            localGeneratedDiffs.Add(uncommitedDiff);
                            syncIdCommited.Add(uncommitedDiff.SyncUniqueId);
                        }
                        // The flag is cleared even when no diff was found, so an unchanged object
                        // is not diffed again until another lock release flags it.
                        controller.CommitFlag = false;
                    }
                }

                return localGeneratedDiffs;
            }
        }

        /// <summary>
        /// Returns every subscribed id in dictionary order; buildDiffCommits diffs them in that
        /// order.
        /// </summary>
        private List<string> generateScheduledUniqueId() 
        {
            return new List<string>(this.subscribedObjects.Keys);
        }

        /// <summary>
        /// For ReadOnly objects, collects the changed field names and calls Devel.DebuggerBreak;
        /// otherwise it does nothing, and it never throws.
        /// </summary>
        private void assertValidAccessProtection(SynchronizationDiffUpdate uncommited, SharedAccessProtection access_protection)
        {
            if (access_protection == SharedAccessProtection.ReadOnly)
            {
                var errorIds = new Set<string>();
                errorIds.Include(uncommited.FullUpdates.Keys);
                errorIds.Include(uncommited.DiffUpdates.Keys);

                // Suppose ExtractableFieldNames are specified correctly
                Devel.DebuggerBreak();
            }
        }

        /// <param name="syncDataLocal"></param>
        /// <param name="latestInternalState"></param>
        /// <param name="latestRevision"></param>
        private void populateSyncDataWithLatestState(SyncObjectDataLocal syncDataLocal, Dictionary<string, byte[]> latestInternalState, ulong latestRevision, bool updateSyncObjectToLatestState)
        {
            // Uses the current base state as the previous state, so PreviousState then reports the
            // state just replaced.
            this.populateSyncDataWithLatestState(syncDataLocal, latestInternalState, syncDataLocal.BaseSyncObjectSnapshot.InternalState, latestRevision, updateSyncObjectToLatestState);
        }

        /// <summary>
        /// The base state must be replaced before RefreshCache, which rebuilds the deserialized
        /// comparison cache from it; otherwise the next diff would compare against stale values.
        /// When asked, it then writes the new state into the shared object and raises the change
        /// event.
        /// </summary>
        private void populateSyncDataWithLatestState(SyncObjectDataLocal syncDataLocal, Dictionary<string, byte[]> latestInternalState, Dictionary<string, byte[]> previousInternalState, ulong latestRevision, bool updateSyncObjectToLatestState)
        {
            syncDataLocal.BaseSyncObjectSnapshot.Revision = latestRevision;
            syncDataLocal.PreviousInternalState = previousInternalState;
            syncDataLocal.BaseSyncObjectSnapshot.InternalState = latestInternalState;
            syncDataLocal.RefreshCache();

            if (updateSyncObjectToLatestState)
            {
                var controller = syncDataLocal.controller;
                try
                {
                    List<string> errors;
                    var newState = InternalSyncObjectUtils.ConvertInternalStateToObjectState(latestInternalState, customSerializerGroup, out errors);
                    // Hands the new field values to the shared object; an exception here is
                    // reported and does not stop the change event below.
                    controller.SharedObject.HandleSyncFieldUpdated(newState);
                }
                catch (Exception e)
                {
                    Devel.DebuggerBreak();
                    handleSyncException(e);
                }

                fireSharedObjectChanged(syncDataLocal);
            }
        }

        #region timer events (commit and revert timer)

        /// <summary>
        /// Fired once <see cref="COMMIT_WAIT_DELAY_IN_MSEC"/> ms have passed since the last commit
        /// request; commits pending changes until there is nothing left to commit.
        /// </summary>
        /// <param name="sender">timer sender</param>
        /// <param name="e">timer event args</param>
        private void serverCommitTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // DoCommit returns true whenever it sent something, so the loop repeats until a pass
            // finds no changes, picking up edits made during the previous round trip.
            Dictionary<string, List<string>> changeDescription;
            do { } while (this.DoCommit(out changeDescription));
        }

        /// <summary>
        /// Synchronously runs the commit timer event to commit all pending changes.
        /// </summary>
        internal bool DoCommit(out Dictionary<string, List<string>> changeDescriptionsPerSyncId)
        {
            // Holds commitLock for the whole round trip, so push updates wait until conflicts and
            // new base states are settled. Returns false when there is no master or nothing to
            // send.
            lock (commitLock)
            {
                try
                {
                    isCommitting = true;
                    changeDescriptionsPerSyncId = new Dictionary<string, List<string>>();

                    // A missing master simply ends the commit.
                    if (_masterRepository == null)
                    {
                        return false;
                    }

                    List<string> syncIdCommited;
                    Dictionary<string, Dictionary<string, byte[]>> committedLatestState;
                    List<SynchronizationDiffUpdate> localUncommitted;
                    lock (sync)
                    {
                        localUncommitted = this.buildDiffCommits(out syncIdCommited, out committedLatestState);
                        // With nothing to send, change descriptions gathered so far are dropped,
                        // so they are not attributed to a later commit.
                        if (localUncommitted.Count == 0)
                        {
                            // clear all uncommitted changes most probably safe
                            foreach (var data in subscribedObjects.Values)
                            {
                                data.controller.changeDescriptions.Clear();
                            }
                            return false;
                        }
                    }
                    // Each SyncUniqueId latest revision that will be used as the
                    //  base revision of update, oddly this territory may have 
                    //  a concurrency problem; but if they are even updated before
                    //  we call the Commit, a conflict will be detected anyway.
                    var baseRevisions = localUncommitted.ConvertToDictionary(update => update.SyncUniqueId, update => update.BaseRevision);
                    // Sent outside sync but inside commitLock, so work that only needs sync keeps
                    // running while the master answers. Each conflict returned is keyed by the
                    // rejected object's id.
                    var commitConflicts = this.commitUpdatesToMaster(localUncommitted);
                    var commitConflictMap = commitConflicts.ConvertToDictionary(conflict => conflict.InternalSyncObject.SyncUniqueId, conflict => conflict);

                    lock (sync)
                    {
                        // Only ids that produced a diff are visited; an id unsubscribed during the
                        // round trip is skipped.
                        foreach (var syncUniqueId in syncIdCommited)
                        {
                            SyncObjectDataLocal syncDataLocal;
                            if (!subscribedObjects.TryGetValue(syncUniqueId, out syncDataLocal))
                            {
                                continue;
                            }
                            bool isCommitted = !commitConflictMap.ContainsKey(syncUniqueId);
                            var controller = syncDataLocal.controller;
                            using (controller.ReadLock())
                            {
                                if (!isCommitted)
                                {
                                    // action on conflict
                                    var commitConflict = commitConflictMap[syncUniqueId];
                                    // The conflict carries the master's current state and
                                    // revision, plus a last committed diff that is passed to the
                                    // resolver as the failed change.
                                    var newCommittedLatestState = commitConflict.InternalSyncObject;
                                    var committedDiff = commitConflict.LastCommit;
                                    bool hasConflicts;
                                    // The local base state is the old side, so local edits made
                                    // since the diff are measured against it before the base is
                                    // overwritten.
                                    handleConflictIfExists(syncDataLocal, syncDataLocal.BaseSyncObjectSnapshot.InternalState, newCommittedLatestState.InternalState, newCommittedLatestState.Revision, committedDiff, out hasConflicts);
                                }
                                else
                                {
                                    // Committed, the committed state becomes the new base state
                                    if (baseRevisions[syncUniqueId] == syncDataLocal.BaseSyncObjectSnapshot.Revision)
                                    {
                                        // The sent state is promoted only if the base revision is
                                        // still the one the diff was built on;
                                        // doRefreshPendingUpdate takes sync but not commitLock, so
                                        // a refresh may have moved it during the round trip.
                                        // Example: diff built on revision 7, still 7 now, so the
                                        // base becomes revision 8 with the sent state.
                                        var diffLatestState = committedLatestState[syncUniqueId];
                                        populateSyncDataWithLatestState(syncDataLocal, diffLatestState, syncDataLocal.BaseSyncObjectSnapshot.Revision + 1, false);
                                    }
                                }
                                // Descriptions are copied before ResetCommitCallbackProperty
                                // clears them, so a blocking commit can report them to its caller.
                                if (isCommitted)
                                {
                                    changeDescriptionsPerSyncId[syncUniqueId] = new List<string>(controller.changeDescriptions);
                                }
                                // Commit all flags according to commit status of its sync id
                                controller.FireCommitCallbacks(isCommitted);
                                
                                // Queued callbacks fire once with this outcome; the reset also
                                // empties the description list.
                                controller.ResetCommitCallbackProperty();
                                if (isCommitted)
                                {
                                    // Conflicted objects were already announced when the master's
                                    // state was applied.
                                    this.fireSharedObjectChanged(syncDataLocal);
                                }
                            }
                        }
                    }
                    // True even if every sent diff conflicted.
                    return true;
                }
                finally
                {
                    isCommitting = false;
                }
            }
        }

        #endregion

        /// <param name="sync_data"></param>
        private void fireSharedObjectChanged(SyncObjectDataLocal sync_data)
        {
            // Raises the controller's event with the previous and current base states converted to
            // values; with no previous state, the old values are an empty dictionary. Conversion
            // errors are ignored.
            var controller = sync_data.controller;
            List<string> errors;
            var oldStates = new Dictionary<string, object>();
            if (sync_data.PreviousInternalState != null)
            {
                oldStates = InternalSyncObjectUtils.ConvertInternalStateToObjectState(sync_data.PreviousInternalState, customSerializerGroup, out errors);
            }
            var newStates = InternalSyncObjectUtils.ConvertInternalStateToObjectState(sync_data.BaseSyncObjectSnapshot.InternalState, customSerializerGroup, out errors);
            controller.FireSharedObjectChanged(oldStates, newStates);
        }

        /// <summary>
        /// Sends all diffs in one master call, tagged with this manager's id.
        /// </summary>
        private List<SynchronizationCommitConflict> commitUpdatesToMaster(List<SynchronizationDiffUpdate> updates)
        {
            return _masterRepository.Commit(managerUniqueId, updates);
        }

        /// <summary>
        /// Applies the new state to the local data and passes uncommitted or failed local
        /// changes to the conflict resolver.
        /// </summary>
        /// <param name="syncDataLocal"></param>
        /// <param name="oldInternalState"></param>
        /// <param name="newInternalState"></param>
        /// <param name="newRevision"></param>
        private void handleConflictIfExists(SyncObjectDataLocal syncDataLocal, Dictionary<string, byte[]> oldInternalState, Dictionary<string, byte[]> newInternalState, ulong newRevision, SynchronizationDiffUpdate failedCommit, out bool conflictOccurred)
        {
            conflictOccurred = false;
            List<string> errors;
            // Captured before the base is replaced: the old state as values, the local uncommitted
            // diff (both relative to the old base), and the change descriptions gathered so far.
            var latestState = InternalSyncObjectUtils.ConvertInternalStateToObjectState(oldInternalState, customSerializerGroup, out errors);
            var diffUpdate = syncDataLocal.CreateUncommitedChangesDiff();
            var changeDescriptions = new List<string>(syncDataLocal.controller.changeDescriptions);

            // Adopts the incoming state as base, keeps the old one as previous, writes the new
            // values into the object and fires the change event; pending commit callbacks then
            // fail and are cleared, since their changes were not accepted.
            populateSyncDataWithLatestState(syncDataLocal, newInternalState, oldInternalState, newRevision, true);
            syncDataLocal.controller.FireCommitCallbacks(false);
            syncDataLocal.controller.ResetCommitCallbackProperty();
            try
            {
                // get failed commit and the target changes made by client's Conflict Handler. It represents the latest state attempted to commit:
                // latest state used is the committed latest state.
                conflictOccurred = diffUpdate != null || failedCommit != null;
                // A conflict is reported when there were unsent local edits or the master rejected
                // a commit; a plain update with neither is applied without calling the resolver.
                if (conflictOccurred)
                {
                    // Both change sets become field values relative to the old state. Local
                    // uncommitted entries then override the rejected commit's entries for the same
                    // field, so the resolver sees the newest attempted value of each field.
                    var failed_commit = failedCommit != null ? failedCommit.CreateStateObjectChanges(diffGeneratorGroup, customSerializerGroup, latestState) : new Dictionary<string, object>();
                    var new_commit = diffUpdate != null ? diffUpdate.CreateStateObjectChanges(diffGeneratorGroup, customSerializerGroup, latestState) : new Dictionary<string, object>();

                    if (syncDataLocal.ConflictResolver != null)
                    {
                        // Override failed commits changes with new commits changes
                        new_commit.Foreach(pair =>
                            {
                                failed_commit[pair.Key] = pair.Value;
                            });
                        // The resolver gets the object (already holding the master's state), the
                        // descriptions, the old state and the merged attempted changes, and may
                        // write changes back into the object.
                        syncDataLocal.ConflictResolver.ResolvesConflict(syncDataLocal.controller.SharedObject, changeDescriptions, latestState, failed_commit);
                        // Taking and releasing Lock() on a pool thread flags a commit and starts
                        // the commit timer, so whatever the resolver wrote gets sent. It cannot
                        // run inline, because the callers hold this controller's update lock,
                        // which does not allow recursion.
                        ThreadPoolInvoker.Queue(() =>
                            {
                                using (syncDataLocal.controller.Lock())
                                {
                                }
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during resolution are only written out; the new state stays applied.
                handleSyncException(ex);
            }
        }

        /// <summary>
        /// Writes only the message to the console.
        /// </summary>
        private void handleSyncException(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        #region one direction messaging to local managers

        /// <summary>
        /// should only be triggered from central manager
        /// </summary>
        public void HandlePushUpdates(byte[] updates)
        {
			// Null after Dispose, so late pushes are dropped.
			if (updateQueue == null)
			{ // already disposed
				return;
			}
            // A null deserialization becomes an empty list, and empty batches are never queued.
            var updateData = updates.FromByteArray<List<SynchronizationDiffUpdate>>() ?? new List<SynchronizationDiffUpdate>();
            if (updateData.Count > 0)
                updateQueue.Add(updateData);
        }

        /// <summary>
        /// Handle push updates.
        /// </summary>
        /// <param name="updates"></param>
        private void handlePushUpdate(List<SynchronizationDiffUpdate> updates)
        {
            // Takes commitLock first and then sync, matching DoCommit, so a push never lands
            // between building a commit and applying its result.
            lock (commitLock)
            {
                if (updates == null || updates.Count == 0)
                {
                    return;
                }
                lock (sync)
                {
                    // Updates for ids not subscribed here are ignored.
                    foreach (var diffUpdate in updates)
                    {
                        if (this.subscribedObjects.ContainsKey(diffUpdate.SyncUniqueId))
                        {
                            var syncDataLocal = this.subscribedObjects[diffUpdate.SyncUniqueId];
                            // The controller's update lock keeps lock-using owners out while the
                            // object's fields are diffed and overwritten.
                            using (syncDataLocal.controller.ReadLock())
                            {
                                this.handlePushUpdate(syncDataLocal, diffUpdate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides by revision. Example with local base revision 5: an update based on 4 is dropped
        /// as stale; one based on 5 with LatestRevision 6 is applied to the base and merged with
        /// local edits; one based on 7 means revisions were missed, so the id is queued for a full
        /// refresh.
        /// </summary>
        private void handlePushUpdate(SyncObjectDataLocal syncDataLocal, SynchronizationDiffUpdate diffUpdate)
        {
            if (diffUpdate.BaseRevision < syncDataLocal.BaseSyncObjectSnapshot.Revision)
            {
                // We save the base revision of every commit made;
                // an update revision smaller than the latest revision
                // means the revision used to generate the member
                // has been reverted and the push update is stale. Refer to the
                // callers.
                return;
            } 
            var localState = syncDataLocal.BaseSyncObjectSnapshot;
            if (localState.Revision == diffUpdate.BaseRevision)
            {
                // Note: this part is identical to commit conflict handling
                // except that, commit conflict comes with the whole state.
                // Variables: oldRevision == BaseRevision

                // Handle commit conflicts.
                var oldInternalState = localState.InternalState;
                // The pushed diff is applied to the local base state, not to the object, so local
                // edits still show up as an uncommitted diff inside handleConflictIfExists.
                var newInternalState = InternalSyncObjectUtils.ApplyStateChangesDiff(customSerializerGroup, diffGeneratorGroup, localState.InternalState, diffUpdate);

                bool conflictOccurred;
                // Always throw changed when conflicted sync data is background mismatch
                this.handleConflictIfExists(syncDataLocal, syncDataLocal.BaseSyncObjectSnapshot.InternalState, newInternalState, diffUpdate.LatestRevision, null, out conflictOccurred);
            }
            else
            {
                // The update is ahead of the local revision, refresh it from the master repository.
                this.pushUpdateConflictRefreshTimer.Stop();
                // Restarting the timer around the insert delays the refresh until pushes pause for
                // the refresh delay, gathering their ids into one request.
                this.pendingUpdate.Include(diffUpdate.SyncUniqueId);
                this.pushUpdateConflictRefreshTimer.Start();
            }
        }

        /// <summary>
        /// Note: base revision is already included, so revert has already been flagged, we just need to
        /// plainly resubscribe.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pushUpdateConflictRefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread.
            doRefreshPendingUpdate();

        }

        /// <summary>
        /// Copies and clears the pending set under sync, asks the master for all of those ids in
        /// one call outside sync, then applies each returned state under sync. An id added during
        /// the call stays in the cleared set for the next refresh.
        /// </summary>
        private void doRefreshPendingUpdate()
        {
            Set<string> pendingsCopy; 
            lock(sync)
            {
                pendingsCopy = new Set<string>(pendingUpdate);
                pendingUpdate.Clear();
            }

            var latestStateOfPendings = _masterRepository.GetLatestState(pendingsCopy);
            lock (sync)
            {
                foreach (var latestState in latestStateOfPendings)
                {
                    this.refreshStateFromCentralManager(latestState);
                }
            }
        }

        /// <summary>
        /// Applies the latest state received from the central manager to a subscribed object.
        /// </summary>
        /// <param name="sync_object"></param>
        private void refreshStateFromCentralManager(InternalSynchronizationObject sync_object)
        {
            // Ignores states for ids unsubscribed in the meantime. Otherwise it adopts the
            // master's state and revision, and local edits go to the resolver as with a pushed
            // update.
            if (this.subscribedObjects.ContainsKey(sync_object.SyncUniqueId))
            {
                var syncDataLocal = this.subscribedObjects[sync_object.SyncUniqueId];
                using (syncDataLocal.controller.ReadLock())
                {
                    bool conflictOccurred;
                    this.handleConflictIfExists(syncDataLocal, syncDataLocal.BaseSyncObjectSnapshot.InternalState, sync_object.InternalState, sync_object.Revision, null, out conflictOccurred);
                }
            }
        }
        #endregion
        /// <summary>
        /// Guards the public subscription calls, which check it under sync.
        /// </summary>
        private void assertCentralManagerIsNotNull()
        {
            if (this._masterRepository == null)
            {
                throw new ArgumentException("Central Manager is null.");
            }
        }

        /// <summary>
        /// The null check makes this a no-op after Dispose.
        /// </summary>
        public void TriggerStateCheckUpdate()
        {
            if (this.stateChangesCheckTimer != null) 
            {
                this.stateChangesCheckTimer.Start();
            }
        }

        /// <summary>
        /// No-op after Dispose; otherwise starts the commit delay.
        /// </summary>
        public void TriggerCommitTimer()
        {
            if (serverCommitTimer != null)
            {
                this.serverCommitTimer.Start();
            }
        }

        /// <summary>
        /// Asks the master directly, without sync or a null check.
        /// </summary>
        public bool HasSyncUniqueId(string syncId)
        {
            return this._masterRepository.HasSyncUniqueId(syncId);
        }

        #region IReconnectibleClient Members

        /// <summary>
        /// Local IOC identity of this instance for referencing.
        /// </summary>
        public string UniqueClientId { get { return managerUniqueId; } }

        /// <summary>
        /// On reconnecting to the service, restarts the state change checks and refreshes
        /// all subscribed objects from the repository.
        /// </summary>
        public void NotifyConnectedToService(Type serviceType)
        {
            // On reconnection, restarts polling and asks each subscribed object to refresh from
            // the master. Each RefreshFromRepository fetches one id synchronously while sync is
            // held, and throws if this thread holds that object's update lock.
            lock (sync)
            {
                TriggerStateCheckUpdate(); // For polling attributes.
                var syncObjects = subscribedObjects.Values.ToList();
                foreach (var syncData in syncObjects)
                {
                    syncData.controller.RefreshFromRepository();
                }
            }
        }
        #endregion

        /// <summary>
        /// Per-object handle given to the shared object. Every lock it hands out takes the same
        /// exclusive update lock; they differ in whether release flags a commit, and whether that
        /// commit runs inline or through the timer. The repository's commit and conflict paths use
        /// up the callbacks and descriptions collected here.
        /// </summary>
        private class LocalSharingController : ISharingController
        {
            public event SharedObjectChangedEventHandler OnSharedObjectChanged;
            /// <summary>
            /// NoRecursion: a thread that already holds the lock and enters again gets an
            /// exception, so assertLockIsNotHeld checks for this before calls that reach DoCommit.
            /// </summary>
            private ReaderWriterLockSlim updateLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

            /// <summary>
            /// Filled by non-blocking releases; fired with the next commit outcome and then
            /// cleared.
            /// </summary>
            private event CommitFinishedCallbackHandler commitCallbacks;
            private string syncUniqueId;
            /// <summary>
            /// Per-object monitor for CommitFlag, changeDescriptions, callbacks and polling state,
            /// separate from the repository's sync.
            /// </summary>
            private object syncLock;
            private ISharedObject sharedObject;
            private SharedObjectLocalRepository localRepository;
            private bool pollingEnabled;
            /// <summary>
            /// Raised by releasing a commit-triggering lock; cleared by buildDiffCommits when the
            /// object is visited.
            /// </summary>
            internal bool CommitFlag;
            /// <summary>
            /// Descriptions passed to Lock; cleared after each commit outcome, or when a commit
            /// pass finds nothing to send.
            /// </summary>
            internal List<string> changeDescriptions = new List<string>();

            public LocalSharingController(string syncUniqueId, object syncLock, ISharedObject sharedObject, SharedObjectLocalRepository localRepository, bool pollingEnabled)
            {
                this.syncUniqueId = syncUniqueId;
                this.syncLock = syncLock;
                this.sharedObject = sharedObject;
                this.localRepository = localRepository;
                this.pollingEnabled = pollingEnabled;
                CommitFlag = false;
            }

            public string SyncUniqueId { get { return syncUniqueId; } }
            public SharedObjectLocalRepository LocalRepository { get { return localRepository; } }
            /// <summary>
            /// Converts the base state to values under the repository's sync; an unsubscribed id
            /// makes the dictionary lookup throw, and a null state yields an empty dictionary.
            /// </summary>
            public Dictionary<string, object> LatestState
            {
                get
                {
                    lock (localRepository.sync)
                    {
                        var internalState = localRepository.subscribedObjects[syncUniqueId].BaseSyncObjectSnapshot.InternalState;
                        if (internalState == null)
                        {
                            return new Dictionary<string, object>();
                        }
                        List<string> errors;
                        return InternalSyncObjectUtils.ConvertInternalStateToObjectState(internalState, localRepository.customSerializerGroup, out errors);
                    }
                }
            }
            /// <summary>
            /// Like LatestState, but for the state that the last applied update replaced.
            /// </summary>
            public Dictionary<string, object> PreviousState
            {
                get
                {
                    lock (localRepository.sync)
                    {
                        var previousState = localRepository.subscribedObjects[syncUniqueId].PreviousInternalState;
                        if (previousState == null)
                        {
                            return new Dictionary<string, object>();
                        }
                        List<string> errors;
                        return InternalSyncObjectUtils.ConvertInternalStateToObjectState(previousState, localRepository.customSerializerGroup, out errors);
                    }
                }
            }

            /// <summary>
            /// Takes the exclusive update lock but never flags a commit; the repository uses it
            /// while inspecting or updating objects.
            /// </summary>
            public ISharingLock ReadLock()
            {
                return createSharingLock(false, null, null, false);
            }

            /// <summary>
            /// Release flags the object, queues any callback and starts the commit timer.
            /// </summary>
            public ISharingLock Lock()
            {
                return createSharingLock(false, null, null, true);
            }

            public ISharingLock Lock(string description)
            {
                return createSharingLock(false, description, null, true);
            }

            public ISharingLock Lock(CommitFinishedCallbackHandler commitFinished)
            {
                return createSharingLock(false, null, commitFinished, true);
            }

            public ISharingLock Lock(string description, CommitFinishedCallbackHandler commitFinished)
            {
                return createSharingLock(false, description, commitFinished, true);
            }

            /// <summary>
            /// Release commits inline on the releasing thread and invokes the callback with that
            /// result.
            /// </summary>
            public ISharingLock LockBlocking()
            {
                return createSharingLock(true, null, null, true);
            }

            public ISharingLock LockBlocking(string description)
            {
                return createSharingLock(true, description, null, true);
            }

            public ISharingLock LockBlocking(CommitFinishedCallbackHandler commitFinished)
            {
                return createSharingLock(true, null, commitFinished, true);
            }

            public ISharingLock LockBlocking(string description, CommitFinishedCallbackHandler commitFinished)
            {
                return createSharingLock(true, description, commitFinished, true);
            }

            /// <summary>
            /// Disposable token: construction enters the update lock and Dispose releases it.
            /// </summary>
            private class SharingLock : ISharingLock, IDisposable
            {
                private bool blocking;
                private LocalSharingController parent;
                private CommitFinishedCallbackHandler commitFinishedCallback;
                private bool triggerCommit;
                public SharingLock(LocalSharingController controller, bool blocking, string description, CommitFinishedCallbackHandler commitFinishedCallback, bool triggerCommit)
                {
                    this.parent = controller;
                    this.blocking = blocking;
                    this.commitFinishedCallback = commitFinishedCallback;
                    // Blocks until the update lock is free.
                    parent.acquireLock(description);
                    this.triggerCommit = triggerCommit;
                }
                /// <summary>
                /// CommitFlag is only raised here, never lowered, so a ReadLock released after a
                /// Lock does not cancel the pending commit.
                /// </summary>
                public void Dispose()
                {
                    lock (parent.syncLock)
                    {
                        if (!parent.CommitFlag)
                        {
                            parent.CommitFlag = triggerCommit;
                        }
                    }
                    
                    if (blocking)
                    {
                        parent.releaseLockBlocking(commitFinishedCallback, triggerCommit);
                    }
                    else
                    {
                        parent.releaseLock(commitFinishedCallback, triggerCommit);
                    }
                }
            }

            private SharingLock createSharingLock(bool blocking, string description, CommitFinishedCallbackHandler commitFinished, bool triggerCommit)
            {
                return new SharingLock(this, blocking, description, commitFinished, triggerCommit);
            }

            /// <summary>
            /// Enters the write lock before recording the description, so only the current lock
            /// holder adds descriptions.
            /// </summary>
            private void acquireLock(string description)
            {
                try
                {
                    updateLock.EnterWriteLock();
                }
                catch (Exception)
                {
                    Devel.DebuggerBreak();
                    throw;
                }
                lock (syncLock)
                {
                    if (!String.IsNullOrEmpty(description))
                    {
                        changeDescriptions.Add(description);
                    }
                }
            }
            /// <summary>
            /// RecursiveWriteCount is above zero only when the current thread holds the write lock;
            /// DoCommit would try to enter it again and, under NoRecursion, fail.
            /// </summary>
            private void assertLockIsNotHeld()
            {
                if (updateLock.RecursiveWriteCount > 0)
                {
                    Devel.DebuggerBreak();
                    throw new ArgumentException("You shouldn't call this methods from ISharingController while holding lock because it'll cause a deadlock.");
                }
            }
            /// <summary>
            /// This client might have received commit messages so it needs synchronization
            /// </summary>
            /// <param name="commitFinishedCallback">Execute only once the lock has been released</param>
            /// <param name="triggerCommit">do not trigger other actions, such as future commits</param>
            private void releaseLock(CommitFinishedCallbackHandler commitFinishedCallback, bool triggerCommit)
            {
                // The callback waits in commitCallbacks for the next commit outcome of this
                // object, which the timer-driven commit produces.
                doReleaseLock(commitFinishedCallback);
                if (triggerCommit)
                {
                    localRepository.TriggerCommitTimer();
                }
            }
            /// <summary>
            /// The callback is registered before the write lock is released, because a commit can
            /// diff this object only after it takes that lock; this way the callback belongs to the
            /// commit that carries these changes.
            /// </summary>
            private void doReleaseLock(CommitFinishedCallbackHandler commitFinishedCallback)
            {
                lock (syncLock)
                {
                    if (commitFinishedCallback != null)
                    {
                        commitCallbacks += commitFinishedCallback;
                    }
                }

                // Releasing an unheld lock would throw, so that case only calls
                // Devel.DebuggerBreak.
                if (updateLock.IsWriteLockHeld)
                {
                    updateLock.ExitWriteLock();
                }
                else
                {
                    Devel.DebuggerBreak();
                }
            }
            public ISharedObject SharedObject { get { return sharedObject; } }

            /// <summary>
            /// A change restarts the poll timer, which stops by itself once no object polls.
            /// </summary>
            public bool PollingEnabled
            {
                get
                {
                    lock (syncLock)
                    {
                        return pollingEnabled;
                    }
                }
                set
                {
                    lock (syncLock)
                    {
                        if (pollingEnabled != value)
                        {
                            pollingEnabled = value;
                            localRepository.TriggerStateCheckUpdate();
                        }
                    }
                }
            }
            
            /// <summary>
            /// One-element id array for UpdateBlocking.
            /// </summary>
            private string[] currentUniqueId
            {
                get { return new string[] { syncUniqueId }; }
            }

            /// <summary>
            /// The write lock is released first because DoCommit takes it again; the callback goes
            /// straight to doCommit instead of being queued.
            /// </summary>
            private void releaseLockBlocking(CommitFinishedCallbackHandler commitFinished, bool triggerCommit)
            {
                doReleaseLock(null);
                if (triggerCommit)
                {
                    doCommit(commitFinished);
                }
            }

            /// <param name="commitFinished"></param>
            /// <exception cref="ArgumentException">Commit + Callback attempted while holding lock.</exception>
            private void doCommit(CommitFinishedCallbackHandler commitFinished)
            {
                // Runs DoCommit on this thread; succeeded is true only if this object's diff was
                // accepted. Example: two objects are sent and this one conflicts, so DoCommit
                // returns true but the id is missing, and the callback gets false and an empty
                // list.
                assertLockIsNotHeld();
                Dictionary<string, List<string>> changeDescriptionsPerSyncId;
                // DoCommit is true when anything was sent, even with conflicts, so succeeded also
                // needs this object's update among the committed ones.
                var succeeded = localRepository.DoCommit(out changeDescriptionsPerSyncId) && changeDescriptionsPerSyncId.ContainsKey(syncUniqueId);
                var description = changeDescriptionsPerSyncId.ContainsKey(syncUniqueId) ? changeDescriptionsPerSyncId[syncUniqueId] : new List<string>();
                if (commitFinished != null)
                {
                    commitFinished(succeeded, description);
                }
            }
            /// <summary>
            /// Refreshes this one object synchronously from the master; throws when called while
            /// holding this object's lock.
            /// </summary>
            public void RefreshFromRepository()
            {
                assertLockIsNotHeld();
                localRepository.UpdateBlocking(currentUniqueId);
            }

            /// <summary>
            /// Commits every pending object, not only this one, and reports this object's outcome.
            /// </summary>
            public void CommitAllChanges(CommitFinishedCallbackHandler commitFinished)
            {
                assertLockIsNotHeld();
                doCommit(commitFinished);
            }

            /// <summary>
            /// Passes a copy of the descriptions, so the reset that follows does not empty the
            /// callback's list.
            /// </summary>
            internal void FireCommitCallbacks(bool isSuccess)
            {
                if (commitCallbacks != null)
                {
                    commitCallbacks(isSuccess, new List<string>(changeDescriptions));
                }
            }

            internal void ResetCommitCallbackProperty()
            {
                commitCallbacks = null;
                changeDescriptions.Clear();
            }

            /// <summary>
            /// Looks up the record under sync and fires outside it; throws if the object is
            /// unsubscribed.
            /// </summary>
            public void FireSharedObjectChanged()
            {
                SyncObjectDataLocal data = null;
                lock (localRepository.sync)
                {
                    data = localRepository.subscribedObjects[this.syncUniqueId];
                }
                localRepository.fireSharedObjectChanged(data);
            }

            /// <summary>
            /// Null states become empty dictionaries, so handlers never receive null.
            /// </summary>
            public void FireSharedObjectChanged(Dictionary<string, object> oldStates, Dictionary<string, object> newStates)
            {
                if (OnSharedObjectChanged != null)
                {
                    OnSharedObjectChanged(oldStates ?? new Dictionary<string, object>(), newStates ?? new Dictionary<string, object>());
                }
            }

            /// <summary>
            /// Notifies the object first, then drops all change handlers, so none fire after
            /// unsubscription.
            /// </summary>
            public void HandleSyncObjectUnsubscribed()
            {
                this.sharedObject.HandleSyncObjectUnsubscribed();
                this.OnSharedObjectChanged = null;
            }
        }

        /// <summary>
        /// Per-subscription record: the last shared state and revision, a deserialized copy of it
        /// for comparisons, the previous state, the controller and the conflict resolver.
        /// </summary>
        private class SyncObjectDataLocal
        {
            /// <summary>
            /// The last state and revision of the object known to be shared with the master repository.
            /// </summary>
            public InternalSynchronizationObject BaseSyncObjectSnapshot;
            /// <summary>
            /// Deserialized values of BaseSyncObjectSnapshot. RefreshCache rebuilds it whenever the
            /// base changes, and it is compared with the live object to find edits.
            /// </summary>
            public Dictionary<string, object> cachedBaseSyncObject;

            internal LocalSharingController controller;
            /// <summary>
            /// Fields compared with SyncEquals rather than with byte or object equality.
            /// </summary>
            private Set<string> cachedSyncValueFields;
            public SharedAccessProtection SharedAccessProtection;

            public SyncObjectDataLocal(ISharedObject syncObject, InternalSynchronizationObject internalObject, SharedAccessProtection sharedAccessProtection, CustomSerializerGroup customSerializerGroup, DiffGeneratorGroup diffGeneratorGroup, SharedObjectLocalRepository localRepository, bool pollingEnabled, ISharedObjectConflictResolver conflictResolver)
            {
                this.diffGeneratorGroup = diffGeneratorGroup;
                this.customSerializerGroup = customSerializerGroup;
                // Each record gets its own syncLock object.
                this.controller = new LocalSharingController(internalObject.SyncUniqueId, new object(), syncObject, localRepository, pollingEnabled);
                // The object learns its controller here, so it can take locks as soon as it is
                // subscribed.
                syncObject.SharingController = controller;
                this.ConflictResolver = conflictResolver;
                BaseSyncObjectSnapshot = internalObject;
                this.cachedSyncValueFields = InternalSyncObjectUtils.GetISynchronizableValueFieldNames(syncObject.GetType());
                this.SharedAccessProtection = sharedAccessProtection;
                this.RefreshCache();
            }

            private CustomSerializerGroup customSerializerGroup;

            private DiffGeneratorGroup diffGeneratorGroup;
            public ISharedObjectConflictResolver ConflictResolver;

            /// <summary>
            /// Field names come from the base snapshot, not from the object's type.
            /// </summary>
            public Set<string> CachedExtractableFieldNames
            {
                get
                {
                    return BaseSyncObjectSnapshot.ExtractableFieldNames;
                }
            }

            /// <summary>
            /// A name missing from the base state is left out of the cache and triggers
            /// Devel.DebuggerBreak; the next diff then sends that field in full.
            /// </summary>
            public void RefreshCache()
            {
                cachedBaseSyncObject = new Dictionary<string, object>();
                foreach (var extractableFieldName in this.CachedExtractableFieldNames)
                {
                    if (BaseSyncObjectSnapshot.InternalState.ContainsKey(extractableFieldName))
                    {
                        var serializedData = BaseSyncObjectSnapshot.InternalState[extractableFieldName];
                        var derializedObject = customSerializerGroup.FromByteArray(serializedData);
                        cachedBaseSyncObject[extractableFieldName] = derializedObject;
                    }
                    else
                    {
                        Devel.DebuggerBreak();
                    }
                }
            }

            /// <summary>
            ///  Client can change SyncObject without having notified to synchronization manager.
            /// </summary>
            public bool IsStateChanged
            {
                // Builds a full diff on each read, serializing every field, so polling cost grows
                // with object size.
                get { return this.CreateUncommitedChangesDiff() != null; }
            }

            public SynchronizationDiffUpdate CreateUncommitedChangesDiff()
            {
                System.Collections.Generic.Dictionary<string, byte[]> notNeeded;
                int notNeededInt;
                return this.CreateUncommitedChangesDiff(out notNeededInt, out notNeeded);
            }

            /// <summary>
            /// Returns null, with committedLatestState set to null, when no field changed;
            /// otherwise returns a diff from the base revision to revision + 1. Example: base
            /// revision 3 gives BaseRevision 3 and LatestRevision 4.
            /// </summary>
            public SynchronizationDiffUpdate CreateUncommitedChangesDiff(out int approximateSizeCount, out Dictionary<string, byte[]> committedLatestState)
            {
                Dictionary<string, byte[]> diffUpdates = new Dictionary<string, byte[]>();
                var latestStateChanges = this.generateLatestStateChangesDiff(out diffUpdates, out approximateSizeCount, out committedLatestState);
                // Latest state updated at this point
                if (latestStateChanges.Count == 0 && diffUpdates.Count == 0)
                {
                    committedLatestState = null;
                    return null;
                }
                else
                {
                    var diffUpdate = new SynchronizationDiffUpdate(this.BaseSyncObjectSnapshot.SyncUniqueId, this.BaseSyncObjectSnapshot.Revision, this.BaseSyncObjectSnapshot.Revision + 1)
                    {
                        FullUpdates = latestStateChanges,
                        DiffUpdates = diffUpdates,
                    };
                    return diffUpdate;
                }
            }

            /// <summary>
            /// Starting value of every size estimate, before any field bytes are added.
            /// </summary>
            private const int HEADER_SIZE_OFFSET_IN_BYTES = 1968;

            /// <summary>
            /// For each extractable field of the live object: serializes it and records it in
            /// committedLatestState. An unchanged cached field is skipped. A changed field goes in
            /// as a diff when a generator accepts the pair, and otherwise as its full bytes, adding
            /// their size. Only full updates add to approximateSizeCount.
            /// </summary>
            private Dictionary<string, byte[]> generateLatestStateChangesDiff(out Dictionary<string, byte[]> diffUpdates, out int approximateSizeCount, out Dictionary<string, byte[]> committedLatestState)
            {
                // Note: Make sure this is extractable field names, i.e. contains only public / internal members.
                
                approximateSizeCount = HEADER_SIZE_OFFSET_IN_BYTES;

                // Properties not on cached dictionary will be treated as newly added.
                var latestStateChanges = new Dictionary<string, byte[]>();
                diffUpdates = new Dictionary<string, byte[]>();
                committedLatestState = new Dictionary<string, byte[]>();

                foreach (var keyValue in InternalSyncObjectUtils.ExtractStateObject(this.CachedExtractableFieldNames, controller.SharedObject))
                {
                    var latestSerializedData = customSerializerGroup.ToByteArray(keyValue.Value);
                    committedLatestState[keyValue.Key] = latestSerializedData;
                    if (cachedBaseSyncObject.ContainsKey(keyValue.Key))
                    {
                        var originalData = cachedBaseSyncObject[keyValue.Key];
                        // For sync-value fields, null on both sides counts as equal and SyncEquals
                        // decides when both are present; a null on one side only counts as a
                        // change.
                        if (this.cachedSyncValueFields.Contains(keyValue.Key))
                        {
                            // SyncValues are compared using .SyncEquals
                            var newSyncValue = keyValue.Value as ISynchronizableValueType;
                            var previousSyncValue = originalData as ISynchronizableValueType;
                            if (newSyncValue == null && previousSyncValue == null)
                            {
                                continue;
                            }
                            if (newSyncValue != null && previousSyncValue != null && newSyncValue.SyncEquals(previousSyncValue))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Byte arrays are compared element by element, since Equals on arrays
                            // compares references; other values use object.Equals, which also
                            // treats two nulls as equal.
                            var newBytes = keyValue.Value as byte[];
                            var originalBytes = originalData as byte[];
                            if ((newBytes != null && originalBytes != null && StructureUtils.IsArrayEquals(newBytes, originalBytes))
                                || object.Equals(keyValue.Value, originalData))
                            {
                                continue;
                            }
                        }

                        byte[] diffBytes;
                        // Sent as a diff when a generator handles the value pair; no size is added
                        // for it.
                        if (this.diffGeneratorGroup.GenerateDiff(originalData, keyValue.Value, out diffBytes))
                        {
                            diffUpdates[keyValue.Key] = diffBytes;
                            continue;
                        }
                    }

                    // Example: field Name (4 characters) serializing to 20 bytes adds 24, taking
                    // the estimate from 1968 to 1992. A null serialization counts as zero bytes.
                    var objectDataSize = latestSerializedData != null ? latestSerializedData.Length : 0;
                    approximateSizeCount += keyValue.Key.Length + objectDataSize;
                    latestStateChanges[keyValue.Key] = latestSerializedData;
                }
                return latestStateChanges;
            }

            /// <summary>
            /// Base state replaced by the most recent update, or the one the caller passed in;
            /// while it is null, change events and PreviousState report empty old values.
            /// </summary>
            public Dictionary<string, byte[]> PreviousInternalState;
        }
    }
}
