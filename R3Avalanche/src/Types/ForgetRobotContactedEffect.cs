using System;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A scenario engine effect for making a robot forget that it was
    /// contacted by a role via a communication medium.
    /// </summary>
    [Serializable]
    [KnownType(typeof(CommunicationMedium))]
    public class ForgetRobotContactedEffect : SimEffectBase, IRobotCommand
    {
        /// <summary>
        /// A null roleTitle is shown as "anybody", and a null robotId makes Execute a no-op.
        /// </summary>
        private string robotId;
        private string roleTitle;
        private CommunicationMedium communicationMedium;

        /// <summary>
        /// Robot and role are compared through ImportExportStringCompare, then the medium, then the
        /// base class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            ForgetRobotContactedEffect forgetRobotContactedEffect = obj as ForgetRobotContactedEffect;
            if (forgetRobotContactedEffect == null) return false;

            if (!Scenario.ImportExportStringCompare(robotId, forgetRobotContactedEffect.robotId)) return false;
            if (!Scenario.ImportExportStringCompare(roleTitle, forgetRobotContactedEffect.roleTitle)) return false;
            if (communicationMedium != forgetRobotContactedEffect.communicationMedium) return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// Make a new default ForgetRobotContactedEffect.
        /// </summary>
        public ForgetRobotContactedEffect()
            : this(null, null, CommunicationMedium.Any)
        {
        }

        /// <summary>
        /// Values are stored as given. Null robot or role and the Any medium are all accepted.
        /// </summary>
        public ForgetRobotContactedEffect(string robotId, string roleTitle, CommunicationMedium communicationMedium)
        {
            this.robotId = robotId;
            this.roleTitle = roleTitle;
            this.communicationMedium = communicationMedium;
        }

        public object GetKeyForDisplay()
        {
            return typeof(ForgetRobotContactedEffect);
        }

        /// <summary>
        /// Construct ForgetRobotContactedEffect in serialization.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        protected ForgetRobotContactedEffect(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // Unlike the greeting effect, all three fields are read without fallback values. The
            // versioning type used here has to match the one in GetObjectData for reads to line up
            // with writes.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ChangeRobotVisibilityEffect));

            this.robotId = info.GetString("ForgetRobotContactedEffect_robotId");
            this.roleTitle = info.GetString("ForgetRobotContactedEffect_roleTitle");
            this.communicationMedium = (CommunicationMedium)info.GetValue("ForgetRobotContactedEffect_communicationMedium", typeof(CommunicationMedium));
        }

        /// <summary>
        /// Serialize a ForgetRobotContactedEffect.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ChangeRobotVisibilityEffect));

            info.AddValue("ForgetRobotContactedEffect_robotId", this.robotId);
            info.AddValue("ForgetRobotContactedEffect_roleTitle", this.roleTitle);
            info.AddValue("ForgetRobotContactedEffect_communicationMedium", this.communicationMedium);
        }

        /// <summary>
        /// The ID of the robot being told how to change.
        /// </summary>
        public string RobotId
        {
            get { return robotId; }
            set { robotId = value; }
        }

        /// <summary>
        /// The title of the role who contacted the robot.
        /// </summary>
        public string RoleTitle
        {
            get { return roleTitle; }
            set { roleTitle = value; }
        }

        /// <summary>
        /// The medium with which the robot was contacted.
        /// </summary>
        public CommunicationMedium CommunicationMedium
        {
            get { return communicationMedium; }
            set { communicationMedium = value; }
        }

        /// <summary>
        /// The required parameters for this effect.
        /// </summary>
        public override string[] RequiredParameters
        {
            get { return new string[1] { typeof(string).Name }; }
        }

        /// <summary>
        /// Execute the effect, making the robot forget that it was contacted.
        /// </summary>
        /// <param name="relatedTrack">Ignored.</param>
        /// <param name="scriptableArena">The arena to execute the change in.</param>
        /// <param name="failureMessage">Ignored.</param>
        public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref string failureMessage)
        {
            // Silent no-op without a robot. failureMessage is never set by this effect.
            if (robotId == null) return;

            // A null roleTitle and the Any medium are passed through unchanged, and their meaning
            // is decided by SimArena.
            scriptableArena.SimArena.ForgetThatRobotHasBeenContacted(robotId, roleTitle, communicationMedium);
        }

        public override string ToStringForDisplay(IScenarioContext scenarioContext)
        {
            string roleDescription = (roleTitle != null) ? (roleTitle) : ("anybody");
            string communicationMediumDescription;
            // Used for display only. A CommunicationMedium value outside these four cases throws,
            // so any new medium needs a case here.
            switch (communicationMedium)
            {
                case CommunicationMedium.Phone:
                    communicationMediumDescription = "phone";
                    break;

                case CommunicationMedium.Email:
                    communicationMediumDescription = "email";
                    break;

                case CommunicationMedium.SMS:
                    communicationMediumDescription = "text message";
                    break;

                case CommunicationMedium.Any:
                    communicationMediumDescription = "any medium";
                    break;

                default:
                    throw new Exception("Unhandled communication medium for forgetting that a robot was contacted");
            }

            // string.Format turns a null robotId into '', and the role falls back to "anybody".
            return string.Format("Forget that robot '{0}' was contacted by {1} via {2}", robotId, roleDescription, communicationMediumDescription);
        }
    }
}
