/*
 * Declares a conferencing manager that is initialised with a group communication manager and an
 * invoker. It joins, leaves or clears conference groups, changes its involvement in a group, and
 * can be paused, resumed, reset and shut down.
 */
namespace R3.Avalanche.Types
{
    public interface IConferencingManager
    {
        void Initialise(IClientGroupCommunicationManager clientGroupCommunicationManager, System.ComponentModel.ISynchronizeInvoke invoker);

        void Shutdown();

        void Pause(PauseMode pauseMode);
        void Unpause(ResumeMode resumeMode);
        void ResetState();

        void JoinConferenceGroup(string groupName);

        void JoinConferenceGroup(string groupName, RoomInvolvement involvement);

        void LeaveConferenceGroup(string groupName);

        void ClearConferenceGroup();

        void UpdateInvolvementInConferenceGroup(string groupName, RoomInvolvement involvement);

        string OwnerLogin { get; }
    }
}
