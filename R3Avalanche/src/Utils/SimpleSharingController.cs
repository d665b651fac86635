/*
 * Implements the sharing controller without a repository or state. The state dictionaries are new
 * and empty on every read, while refresh, commit and change notification do nothing. Every Lock,
 * LockBlocking and ReadLock call returns a SimpleSharingLock, which takes the write side of one
 * shared ReaderWriterLockSlim in its constructor and releases it in Dispose. All holders therefore
 * exclude each other, whether blocking was requested or not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObjectSynchronization;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// A data sharing controller which does nothing
    /// </summary>
    public class SimpleSharingController : ISharingController
    {
        public string SyncUniqueId { 
            get { return Guid.Empty.ToString(); }
        }

        public SharedObjectLocalRepository LocalRepository
        { get { return null; } }

        /// <summary>
        /// Each call returns a new dictionary, so anything added to it is lost.
        /// </summary>
        public Dictionary<string, object> LatestState
        { get { return new Dictionary<string,object>(); } }

        public Dictionary<string, object> PreviousState
        { get { return new Dictionary<string,object>(); } }

        /// <summary>
        /// The lock uses the default no-recursion policy, so taking a second lock on a thread that
        /// already holds one throws LockRecursionException.
        /// </summary>
        ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();

        private class SimpleSharingLock : ISharingLock
        {
            bool blocking;
            string description;
            SimpleSharingController controller;
            CommitFinishedCallbackHandler finishedCallbackHandler;

            public SimpleSharingLock(SimpleSharingController controller, bool blocking, string description, CommitFinishedCallbackHandler finishedCallbackHandler)
            {
                this.controller = controller;
                this.blocking = blocking;
                this.description = description;
                this.finishedCallbackHandler = finishedCallbackHandler;
                // This blocks until no other lock is held. The lock must be disposed on the same
                // thread, or ExitWriteLock throws.
                controller.rwl.EnterWriteLock();
            }

            public void Dispose()
            {
                // The lock is released before the callback runs, so the callback can take a new
                // lock. The callback always gets true, with a list holding the description, or an
                // empty list when none was given.
                controller.rwl.ExitWriteLock();
                if (finishedCallbackHandler != null) {
                    List<string> description = new List<string>();
                    if (!string.IsNullOrEmpty(this.description)) {
                        description.Add(this.description);
                    }
                    if (finishedCallbackHandler != null) {
                        finishedCallbackHandler(true,description);
                    }
                }
            }
        }

        /// <summary>
        /// This is also a write lock, so readers exclude each other as well.
        /// </summary>
        public ISharingLock ReadLock()
        { return createLock(false, null, null); }

        public ISharingLock Lock()
        { return createLock(false, null, null); }

        public ISharingLock Lock(string description)
        { return createLock(false, description, null); }

        public ISharingLock Lock(CommitFinishedCallbackHandler commitFinished)
        { return createLock(false, null, commitFinished); }

        public ISharingLock Lock(string description, CommitFinishedCallbackHandler commitFinished)
        { return createLock(false, description, commitFinished); }

        private ISharingLock createLock(bool blocking, string description, CommitFinishedCallbackHandler finishedCallbackHandler)
        {
            return new SimpleSharingLock(this, blocking, description, finishedCallbackHandler);
        }

        public ISharingLock LockBlocking()
        { return createLock(true, null, null); }

        public ISharingLock LockBlocking(string description)
        { return createLock(true, description, null); }

        public ISharingLock LockBlocking(CommitFinishedCallbackHandler commitFinished)
        { return createLock(true, null, commitFinished); }

        public ISharingLock LockBlocking(string description, CommitFinishedCallbackHandler commitFinished)
        { return createLock(true, description, commitFinished); }

        public void RefreshFromRepository()
        {}

        public void CommitAllChanges(CommitFinishedCallbackHandler commitFinished)
        {}

        public event SharedObjectChangedEventHandler OnSharedObjectChanged;
        public void FireSharedObjectChanged()
        {}
    }
}
