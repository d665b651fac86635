namespace R3.Avalanche.Types {
    using System;

    using R3.Avalanche.Types;

    /// <summary>
    /// Record of one robot-to-role contact. Fields are set only in the constructor.
    /// </summary>
    [Serializable]
    public class RobotCommunicationOccurrence {

        /// <summary>
        /// Elapsed time in the session.
        /// </summary>        
        private TimeSpan sessionTime;
        public TimeSpan SessionTime {
            get { return sessionTime; }
        }

        /// <summary>
        /// Id of the robot that requested to be contacted.
        /// </summary>        
        private string robotId;
        public string RobotId {
            get { return robotId; }
        }

        /// <summary>
        /// Id of the person who will be contacted by the robot.
        /// </summary>        
        private string roleTitle;
        public string RoleTitle {
            get { return roleTitle; }
        }

        /// <summary>
        /// Medium through which the contact will occur.
        /// </summary>        
        private CommunicationMedium communicationMedium;
        public CommunicationMedium CommunicationMedium {
            get { return communicationMedium; }
        }

        /// <summary>
        /// Creates a new robot communication with the specified time, robot id, target role id and communication medium.
        /// </summary>        
        public RobotCommunicationOccurrence(TimeSpan sessionTime, string robotId, string roleId, CommunicationMedium communicationMedium) {
            this.sessionTime = sessionTime;
            this.robotId = robotId;
            // The roleId argument is stored as the role title.
            this.roleTitle = roleId;
            this.communicationMedium = communicationMedium;
        }

        /// <summary>
        /// Checks whether this occurrence matches the robot id, target person id and communication mediums specified.
        /// Any one of the parameters can be null.
        /// </summary>        
        public bool Matches(string robot_id, string role_title, CommunicationMedium communication_medium) {
            // Robot id must be equal, so null matches only null. A null or empty role title
            // matches any role, and Any matches any medium. Example: Matches("r1", null, Any) is
            // true for every record of "r1".
            bool match_robot_id = this.RobotId == robot_id;
            bool match_role_id = String.IsNullOrEmpty(role_title) || this.RoleTitle == role_title;
            bool match_communication_medium = communication_medium == CommunicationMedium.Any
                                          || this.CommunicationMedium == communication_medium;

            return match_robot_id && match_role_id && match_communication_medium;
        }
    }
}
