using System;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A scenario engine effect for changing what a robot says when it is
    /// greeting the caller.  The new greeting may be empty.
    /// </summary>
    [Serializable]
    [KnownType(typeof(TrackReference))]
    [KnownType(typeof(ChangeRobotGreetingEffectType))]
    public class ChangeRobotGreetingEffect : SimEffectBase, IRobotCommand
    {
        /// <summary>
        /// These names go to the content ID substitutor together with this effect's guid, so each
        /// substituted ID is tied to the slot it came from. Renaming them changes the keys the
        /// substitutor sees.
        /// </summary>
        public static string HELLO_GREETING_FIELD_NAME = "HelloField";
        public static string GOODBYE_GREETING_FIELD_NAME = "GoodByeField";
        public static string RECORDED_FIELD_NAME = "RecordedField";
        public static string CONVERSATION_FIELD_NAME = "ConversationField";

        /// <summary>
        /// A null robot ID makes Execute return without doing anything.
        /// </summary>
        private string robotId;

        private string contentIdForNewHelloGreeting;
        private string contentIdForNewGoodbyeGreeting;

        private string recordedGreetingContentId;
        private string conversationGreetingContentId;

        /// <summary>
        /// Decides which content ID fields are live. Execute, GetAllUsedContentIds and
        /// ApplyContentIdSubstitution only touch the fields for the current type. The setters never
        /// clear the other type's fields, so those can keep old values.
        /// </summary>
        private ChangeRobotGreetingEffectType greetingType;

        private TrackReference trackReference;

        /// <summary>
        /// Every field is compared, including fields the current greeting type does not use.
        /// Strings are compared through Scenario.ImportExportStringCompare, and the base class is
        /// checked last.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ( this == obj ) return true;

            ChangeRobotGreetingEffect robotGreetingEffect = obj as ChangeRobotGreetingEffect;
            if ( robotGreetingEffect == null ) return false;

            if (greetingType != robotGreetingEffect.greetingType) return false;
            if (!Scenario.ImportExportStringCompare(robotId, robotGreetingEffect.robotId)) return false;
            if (!Scenario.ImportExportStringCompare(contentIdForNewHelloGreeting, robotGreetingEffect.contentIdForNewHelloGreeting)) return false;
            if (!Scenario.ImportExportStringCompare(contentIdForNewGoodbyeGreeting, robotGreetingEffect.contentIdForNewGoodbyeGreeting)) return false;
            if (!Scenario.ImportExportStringCompare(recordedGreetingContentId, robotGreetingEffect.recordedGreetingContentId)) return false;
            if (!Scenario.ImportExportStringCompare(conversationGreetingContentId, robotGreetingEffect.conversationGreetingContentId)) return false;
            if (trackReference != robotGreetingEffect.trackReference) return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// Make a new default ChangeRobotGreetingEffect.
        /// </summary>
        public ChangeRobotGreetingEffect()
            : this(null,null,null)
        {
        }

        /// <summary>
        /// Make a new ChangeRobotGreetingEffect with default greetings.
        /// </summary>
        /// <param name="robotId">The ID of the robot to change the greetings on.</param>
        public ChangeRobotGreetingEffect( string robotId )
            :this(robotId,null,null)
        {
        }

        /// <summary>
        /// Make a new ChangeRobotGreetingEffect with given greetings.
        /// </summary>
        /// <param name="robotId">The ID of the robot to change the greetings on.</param>
        /// <param name="contentIdForHelloGreeting">The content ID for the greeting the robot should use.</param>
        /// <param name="contentIdForGoodbyeGreeting">The content ID for the goodbye message the robot should speak.</param>
        public ChangeRobotGreetingEffect( string robotId, string contentIdForHelloGreeting, string contentIdForGoodbyeGreeting )
        {
            // Every constructor ends here, so a new effect always starts as Simple. Null hello and
            // goodbye IDs are shown as the default messages in ToStringForDisplay.
            this.robotId = robotId;
            SetSimpleGreeting(contentIdForHelloGreeting, contentIdForGoodbyeGreeting);
        }

        public object GetKeyForDisplay()
        {
            return typeof(ChangeRobotGreetingEffect);
        }

        /// <summary>
        /// Construct ChangeRobotGreetingEffect in serialization.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        protected ChangeRobotGreetingEffect(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // Keys carry a class-name prefix. Every value except robotId is read with a fallback:
            // Simple for the type, GLOBAL_TRACK for the track and null for the content IDs. This
            // lets stored data written without those keys still load.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ChangeRobotGreetingEffect));

            this.robotId = info.GetString("ChangeRobotGreetingEffect_robotId");
            this.contentIdForNewHelloGreeting = info.GetString("ChangeRobotGreetingEffect_contentIdForNewHelloGreeting", null);
            this.contentIdForNewGoodbyeGreeting = info.GetString("ChangeRobotGreetingEffect_contentIdForNewGoodbyeGreeting", null);
            this.greetingType = (ChangeRobotGreetingEffectType)info.GetValue("ChangeRobotGreetingEffect_greetingType", typeof(ChangeRobotGreetingEffectType), ChangeRobotGreetingEffectType.Simple);
            this.recordedGreetingContentId = info.GetString("ChangeRobotGreetingEffect_recordedGreetingContentId", null);
            this.conversationGreetingContentId = info.GetString("ChangeRobotGreetingEffect_conversationGreetingContentId", null);
            this.trackReference = (TrackReference)info.GetValue("ChangeRobotGreetingEffect_trackReference", typeof(TrackReference), TrackReference.GLOBAL_TRACK);
        }

        /// <summary>
        /// Serialize a ChangeRobotGreetingEffect.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Base data is written first. These key strings must match the deserializing
            // constructor exactly, or the values come back as their fallbacks.
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ChangeRobotGreetingEffect));

            info.AddValue("ChangeRobotGreetingEffect_robotId", this.robotId);
            info.AddValue("ChangeRobotGreetingEffect_contentIdForNewHelloGreeting", this.contentIdForNewHelloGreeting);
            info.AddValue("ChangeRobotGreetingEffect_contentIdForNewGoodbyeGreeting", this.contentIdForNewGoodbyeGreeting);
            info.AddValue("ChangeRobotGreetingEffect_greetingType", this.greetingType);
            info.AddValue("ChangeRobotGreetingEffect_recordedGreetingContentId", this.recordedGreetingContentId);
            info.AddValue("ChangeRobotGreetingEffect_conversationGreetingContentId", this.conversationGreetingContentId);
            info.AddValue("ChangeRobotGreetingEffect_trackReference", this.trackReference);
        }

        /// <summary>
        /// The ID of the robot to change the greetings for.
        /// </summary>
        public string RobotId
        {
            get { return robotId; }
            set { robotId = value; }
        }

        /// <summary>
        /// Track that this robot's greetings should be changed for.
        /// </summary>
        public TrackReference TrackReference
        {
            get { return trackReference; }
            set { trackReference = value; }
        }

        /// <summary>
        /// What kind of greeting to set on this robot.
        /// </summary>
        public ChangeRobotGreetingEffectType GreetingType
        {
            // Read-only. Change it through SetSimpleGreeting, SetRecordedGreeting or
            // SetConversationGreeting, which also set the matching content IDs.
            get { return greetingType; }
        }

        /// <summary>
        /// The content Id for the greeting for this robot to say when answering the phone.
        /// Can return null.
        /// </summary>
        public string ContentIdForNewHelloGreeting
        {
            get { return this.contentIdForNewHelloGreeting; }
        }

        /// <summary>
        /// The content Id for the goodbye message for this robot to say when hanging up the phone.
        /// Can return null.
        /// </summary>
        public string ContentIdForNewGoodbyeGreeting
        {
            get { return this.contentIdForNewGoodbyeGreeting; }
        }

        /// <summary>
        /// Recorded clip to play when calling this robot.
        /// Can return null.
        /// </summary>
        public string RecordedGreetingContentId
        {
            get { return this.recordedGreetingContentId; }
        }

        /// <summary>
        /// IL conversation to greet when calling this robot.
        /// Can return null.
        /// </summary>
        public string ConversationGreetingContentId
        {
            get { return this.conversationGreetingContentId; }
        }

        /// <summary>
        /// The required parameters for this effect.
        /// </summary>
        public override string[] RequiredParameters
        {
            // This is the name of robotId's type ("String"), not the robot ID itself.
            get { return new string[1] { typeof(string).Name }; }
        }

        /// <summary>
        /// Execute the effect, changing the greetings of the robot.
        /// </summary>
        /// <param name="relatedTrack">Ignored.</param>
        /// <param name="scriptableArena">The arena to execute the change in.</param>
        /// <param name="failureMessage">A message describing a failure to change a greeting will be written here if there is one.</param>
        public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref string failureMessage)
        {
            // An effect with no robot is a silent no-op, and failureMessage is left untouched.
            if (robotId == null) return;

            // Simple passes both the hello and goodbye IDs. Recorded and Conversation pass a
            // single content ID with null in the second slot.
            switch( this.greetingType )
            {
                case ChangeRobotGreetingEffectType.Simple:
                    scriptableArena.SimArena.UpdateRobotGreetings( robotId, ChangeRobotGreetingEffectType.Simple, this.contentIdForNewHelloGreeting, this.contentIdForNewGoodbyeGreeting, this.trackReference );
                    break;
                case ChangeRobotGreetingEffectType.Recorded:
                    scriptableArena.SimArena.UpdateRobotGreetings( robotId, ChangeRobotGreetingEffectType.Recorded, this.recordedGreetingContentId, null, this.trackReference );
                    break;
                case ChangeRobotGreetingEffectType.Conversation:
                    scriptableArena.SimArena.UpdateRobotGreetings( robotId, ChangeRobotGreetingEffectType.Conversation, this.conversationGreetingContentId, null, this.trackReference );
                    break;
                default:
                    // Reached only when greetingType holds a value outside the three cases, for
                    // example an integer cast from stored data.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A null or empty robot ID is shown as "Unspecified Robot". The track reads "for all
        /// participants" for GLOBAL_TRACK, "for role &lt;title&gt;" for a role zone, and "for
        /// unknown" otherwise.
        /// </summary>
        public override string ToStringForDisplay(IScenarioContext scenarioContext)
        {
            var robotName = this.robotId;
            if (string.IsNullOrEmpty(robotName))
                robotName = "Unspecified Robot";

            string whoString = "for unknown";
            if( this.trackReference == TrackReference.GLOBAL_TRACK )
            {
                whoString = "for all participants";
            }
            else if ( this.trackReference.ZoneType == ScenarioEventZone.Role )
            {
                whoString = string.Format("for role {0}", this.trackReference.ZoneTitle);
            }

            // The four branches cover every empty/non-empty combination of hello and goodbye, so a
            // Simple effect always returns here. An empty ID means the default message.
            if( this.greetingType == ChangeRobotGreetingEffectType.Simple )
            {
                if (!string.IsNullOrEmpty(this.contentIdForNewHelloGreeting) && !string.IsNullOrEmpty(this.contentIdForNewGoodbyeGreeting))
                    return string.Format("Change robot '{0}' greeting and farewell messages {1}.", robotName, whoString);
                else if (string.IsNullOrEmpty(this.contentIdForNewHelloGreeting) && string.IsNullOrEmpty(this.contentIdForNewGoodbyeGreeting))
                    return string.Format("Change robot '{0}' greeting and farewell messages to the default {1}.", robotName, whoString);
                else if (!string.IsNullOrEmpty(this.contentIdForNewHelloGreeting) && string.IsNullOrEmpty(this.contentIdForNewGoodbyeGreeting))
                    return string.Format("Change robot '{0}' greeting message and use the default farewell message {1}.", robotName, whoString);
                else if (string.IsNullOrEmpty(this.contentIdForNewHelloGreeting) && !string.IsNullOrEmpty(this.contentIdForNewGoodbyeGreeting))
                    return string.Format("Change robot '{0}' farewell message and use the default greeting message {1}.", robotName, whoString);
            }
            else if( this.greetingType == ChangeRobotGreetingEffectType.Recorded )
            {
                // A Recorded or Conversation effect with an empty content ID falls through to the
                // "Do nothing" text.
                if (!string.IsNullOrEmpty(this.recordedGreetingContentId))
                    return string.Format("Change robot '{0}' so that they speak a greeting and then hang up.", robotName, whoString);
            }
            else if( this.greetingType == ChangeRobotGreetingEffectType.Conversation )
            {
                if (!string.IsNullOrEmpty(this.conversationGreetingContentId))
                    return string.Format("Change intelligent conversation for '{0}' {1}.", robotName, whoString);
            }

            return string.Format("Do nothing to phone greetings for {0} {1}.", robotName, whoString);
        }

        /// <summary>
        /// Lists only the IDs of the current greeting type, without null or empty IDs. The set
        /// drops duplicates, so a Simple effect using one ID for both hello and goodbye yields one
        /// entry.
        /// </summary>
        public string[] GetAllUsedContentIds()
        {
            Set<string> usedContentModifiable = new Set<string>();
            switch( this.greetingType )
            {
                case ChangeRobotGreetingEffectType.Simple:
                    if (!string.IsNullOrEmpty(this.contentIdForNewHelloGreeting))
                        usedContentModifiable.Include(this.contentIdForNewHelloGreeting);
                    if (!string.IsNullOrEmpty(this.contentIdForNewGoodbyeGreeting))
                        usedContentModifiable.Include(this.contentIdForNewGoodbyeGreeting);
                    break;
                case ChangeRobotGreetingEffectType.Recorded:
                    if (!string.IsNullOrEmpty(this.recordedGreetingContentId))
                        usedContentModifiable.Include(this.recordedGreetingContentId);
                    break;
                case ChangeRobotGreetingEffectType.Conversation:
                    if (!string.IsNullOrEmpty(this.conversationGreetingContentId))
                        usedContentModifiable.Include(this.conversationGreetingContentId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return usedContentModifiable.ToArray();
        }

        /// <summary>
        /// Only the content IDs of the current type are rewritten. Each is keyed by this effect's
        /// guid plus that field's name constant.
        /// </summary>
        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            string dependeeGuidString = this.guid.ToString();
            switch( this.greetingType )
            {
                case ChangeRobotGreetingEffectType.Simple:
                    this.contentIdForNewHelloGreeting = contentIdSubstitutor.GetNewSubstitution( this.contentIdForNewHelloGreeting, dependeeGuidString, HELLO_GREETING_FIELD_NAME );
                    this.contentIdForNewGoodbyeGreeting = contentIdSubstitutor.GetNewSubstitution( this.contentIdForNewGoodbyeGreeting, dependeeGuidString, GOODBYE_GREETING_FIELD_NAME );
                    break;
                case ChangeRobotGreetingEffectType.Recorded:
                    this.recordedGreetingContentId = contentIdSubstitutor.GetNewSubstitution(this.recordedGreetingContentId, dependeeGuidString, RECORDED_FIELD_NAME);
                    break;
                case ChangeRobotGreetingEffectType.Conversation:
                    this.conversationGreetingContentId = contentIdSubstitutor.GetNewSubstitution( this.conversationGreetingContentId, dependeeGuidString, CONVERSATION_FIELD_NAME );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Set this greeting to use a simple greeting.
        /// </summary>
        /// <param name="newHelloGreeting">The new hello message, or null.</param>
        /// <param name="newGoodbyeGreeting">The new goodbye message, or null.</param>
        public void SetSimpleGreeting(string newHelloGreeting, string newGoodbyeGreeting)
        {
            // The recorded and conversation IDs are kept, not cleared, so switching back to those
            // types restores their old values.
            this.greetingType = ChangeRobotGreetingEffectType.Simple;
            this.contentIdForNewHelloGreeting = newHelloGreeting;
            this.contentIdForNewGoodbyeGreeting = newGoodbyeGreeting;
        }

        /// <summary>
        /// Set this greeting to use a recorded greeting.
        /// </summary>
        /// <param name="recordedGreetingContentId">The new recorded message, or null.</param>
        public void SetRecordedGreeting(string recordedGreetingContentId)
        {
            this.greetingType = ChangeRobotGreetingEffectType.Recorded;
            this.recordedGreetingContentId = recordedGreetingContentId;
        }

        /// <summary>
        /// Set this greeting to use a conversation greeting.
        /// </summary>
        /// <param name="conversationGreetingContentId">The new conversation greeting message, or null.</param>
        public void SetConversationGreeting(string conversationGreetingContentId)
        {
            this.greetingType = ChangeRobotGreetingEffectType.Conversation;
            this.conversationGreetingContentId = conversationGreetingContentId;
        }
    }
}
