/*
 * Declares the contract for controlling a shared object. Callers take an ISharingLock through
 * ReadLock, Lock or LockBlocking. Each Lock and LockBlocking form optionally takes a description,
 * a CommitFinishedCallbackHandler, or both. The controller also exposes a sync id, a local
 * repository, a change event and two state dictionaries, LatestState and PreviousState.
 */
using System.Collections.Generic;
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    public interface ISharingController
    {
        event SharedObjectChangedEventHandler OnSharedObjectChanged;

        string SyncUniqueId { get; }

        SharedObjectLocalRepository LocalRepository { get; }

        Dictionary<string, object> LatestState { get; }

        Dictionary<string, object> PreviousState { get; }

        ISharingLock ReadLock();

        ISharingLock Lock();
        ISharingLock Lock(string description);
        ISharingLock Lock(CommitFinishedCallbackHandler commitFinished);
        ISharingLock Lock(string description, CommitFinishedCallbackHandler commitFinished);

        ISharingLock LockBlocking();
        ISharingLock LockBlocking(string description);
        ISharingLock LockBlocking(CommitFinishedCallbackHandler commitFinished);
        ISharingLock LockBlocking(string description, CommitFinishedCallbackHandler commitFinished);

        void RefreshFromRepository();

        /// <summary>
        /// Takes the same callback type as the Lock overloads, so a commit's completion is reported
        /// through one handler shape.
        /// </summary>
        void CommitAllChanges(CommitFinishedCallbackHandler commitFinished);

        void FireSharedObjectChanged();
    }
}
