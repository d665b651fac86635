/*
 * A subsystem that is started and stopped on its own. It is attached to a session with a
 * simulation model, a client system and an upload manager, later detached, and fed session state
 * updates.
 */
namespace R3.Avalanche.Types
{
    public interface IBlueBoxSystem
    {
        IDeferredDataItemSource DeferredDataItemSource { get; }

        void Start();
        void Stop();
        void HandleCurrentSessionStateUpdate(SessionState newState);
        void AttachToSession(IClientSideSimulationModel simulation, R3.Avalanche.Client.IClientSystem clientSystem, IUploadManager deferredSubmissionManager);
        void DetachFromSession();
    }
}
