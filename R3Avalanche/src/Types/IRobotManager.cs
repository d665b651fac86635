/*
 * Declares a WCF service contract for the robot list, which users can see which robots, robot
 * greeting settings, and per-role contacted flags, plus a second interface that adds an event.
 * None of the operations sets IsOneWay, so each one is request-reply. IRobotManager carries no
 * ServiceContract attribute of its own.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Manage the robot list and the "who can see what" list.
    /// </summary>
    [ServiceContract]
    public interface IRobotManagement
    {
        [OperationContract]
        bool ContainsRobot(string robotId);

        [OperationContract]
        string[] GetRobotsIdsInvolved();

        [OperationContract]
        RobotSummary GetRobotDetails(string robotId);

        /// <summary>
        /// whoCanSeeIt is a string array supplied with the robot; AddPeopleWhoCanSeeRobot takes
        /// further logins for an existing robot id.
        /// </summary>
        [OperationContract]
        void AddRobot(RobotSummary robot, string[] whoCanSeeIt);

        [OperationContract]
        void RemoveRobot(string robotId);

        [OperationContract]
        void AddPeopleWhoCanSeeRobot(string robotId, string[] loginsToAdd);

        [OperationContract]
        List<string> GetRobotsVisibleToUser(string userLogin);

        [OperationContract]
        RobotSummary[] GetAllRobots();
        
        #region Client robots visibility

        /// <summary>
        /// Takes arrays of robot ids and related users at once, with a single visible flag for the
        /// whole call.
        /// </summary>
        [OperationContract]
        void UpdateRobotVisibility(string[] robotIds, bool visible, string[] relatedUsers);

        /// <summary>
        /// Keyed by robot id and role title, and returns a GetRobotGreetingResponse rather than
        /// plain strings.
        /// </summary>
        [OperationContract]
        GetRobotGreetingResponse GetRobotGreeting(string robotId, string roleTitle);

        /// <summary>
        /// The greeting type and the start and end content ids match the RobotGreetingType,
        /// RobotStartContentId and RobotEndContentId members of IPhoneHandsetPresenter.
        /// </summary>
        [OperationContract]
        void UpdateRobotGreetings(string robotId, ChangeRobotGreetingEffectType greetingType, string startContentId, string endContentId, TrackReference relatedTrack);
        
        #endregion
        
        #region Client robot per role contacted status

        /// <summary>
        /// Contacted state is keyed by robot id, role title and CommunicationMedium; registering
        /// also takes a session time, while checking and forgetting do not.
        /// </summary>
        [OperationContract]
        void RegisterRobotContacted(System.TimeSpan sessionTime, string robotId, string roleTitle, CommunicationMedium communicationMedium);

        [OperationContract]
        bool HasRobotBeenContacted(string robotId, string roleTitle, CommunicationMedium communicationMedium);

        [OperationContract]
        void ForgetThatRobotHasBeenContacted(string robotId, string roleTitle, CommunicationMedium communicationMedium);

        #endregion
    }

    public interface IRobotManager : IRobotManagement
    {
        event RobotManagerEventHandler RobotManagerEvents;
    }
}
