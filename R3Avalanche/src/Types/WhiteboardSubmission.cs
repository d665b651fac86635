/*
 * Records one whiteboard change by a participant: an action (the code handles Show, Hide and
 * Modify), the board's key, an optional state snapshot and optional site logins. Deserialization
 * fills a missing action, key or logins with defaults. OnDeserialization then calls
 * upgradeVersion33To40, which takes a missing key from the state, so the key is only reliable once
 * reading has finished. Synopsis, DetailsText and ToWhiteboardHistoryText render the action and
 * state for display. Equals and GetHashCode work over the four whiteboard fields.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A submission from a human participant that includes whiteboard data.
    /// </summary>
    [Serializable]
    public class WhiteboardSubmission : UserSubmissionBase, ISerializable, IDeserializationCallback
    {

        private WhiteboardAction whiteboardAction;

        private WhiteboardKey whiteboardKey;
        
        private WhiteboardState whiteboardState;

        /// <summary>
        /// Null unless the caller supplies it, because the constructor parameter defaults to null
        /// and deserialization falls back to null when the value is absent.
        /// </summary>
        private string[] siteLogins;

        public WhiteboardSubmission(string username, TimeSpan startTime, WhiteboardAction whiteboardAction, WhiteboardKey whiteboardKey, WhiteboardState whiteboardState, string[] siteLogins = null)
            : base(username, startTime)
        {
            this.whiteboardAction = whiteboardAction;
            this.whiteboardKey = whiteboardKey;
            this.whiteboardState = whiteboardState;
            this.siteLogins = siteLogins;
        }
        #region Serialization
        protected WhiteboardSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardSubmission));
            // The three-argument GetValue calls supply a fallback when a key is absent: Modify for
            // the action, None for the key, and null for the logins. whiteboardState has no
            // fallback.
            whiteboardAction = (WhiteboardAction)info.GetValue("WhiteboardSubmission_whiteboardAction", typeof(WhiteboardAction), WhiteboardAction.Modify);
            whiteboardKey = (WhiteboardKey)info.GetValue("WhiteboardSubmission_whiteboardKey", typeof(WhiteboardKey), WhiteboardKey.None);
            whiteboardState = (WhiteboardState)info.GetValue("WhiteboardSubmission_whiteboardState", typeof(WhiteboardState));
            siteLogins = (string[])info.GetValue("WhiteboardSubmission_siteLogins", typeof(string[]), null);

        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(WhiteboardSubmission));
            info.AddValue("WhiteboardSubmission_whiteboardAction", whiteboardAction);
            info.AddValue("WhiteboardSubmission_whiteboardKey", whiteboardKey);
            info.AddValue("WhiteboardSubmission_whiteboardState", whiteboardState);
            info.AddValue("WhiteboardSubmission_siteLogins", siteLogins);
        }

        /// <summary>
        /// Runs after the whole object graph has been deserialized, so whiteboardState's own fields
        /// are populated by the time the upgrade reads its key.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            upgradeVersion33To40();
        }

        /// <summary>
        /// Fixes whiteboards read in in version 3.3 as their new version 4.0 form.
        /// </summary>
        internal void upgradeVersion33To40()
        {
            // A key equal to None marks data stored without a key, and it is rebuilt from the
            // state. If there is no state to take it from, the read fails with a
            // SerializationException. Any key other than None is kept as read.
            if (Equals(whiteboardKey, WhiteboardKey.None))
            {
                if (whiteboardState != null)
                {
                    whiteboardKey = whiteboardState.WhiteboardKey;
                }
                else
                {
                    throw new SerializationException("There was an error deserializing a version 3.3 whiteboard submission");
                }
            }
        }

        #endregion

        #region Properties

        public WhiteboardKey WhiteboardKey
        {
            get { return whiteboardKey; }
        }

        public WhiteboardState WhiteboardState
        {
            get { return whiteboardState; }
        }

        public WhiteboardAction WhiteboardAction
        {
            get { return whiteboardAction; }
        }

        public string[] SiteLogins
        {
            get { return siteLogins; }
        }

        #endregion



        #region TimelineItem Implementation
        public override string IconNickname
        {
            get { return TimelineIconIds.UserWhiteboardSubmission; }
        }

        public override string Synopsis
        {
            // Enum values format by name. Example: action Show with a null state gives "Show "
            // with a trailing space.
            get { return string.Format("{0} {1}", whiteboardAction, whiteboardState != null ? whiteboardState.Synopsis : ""); }
        }

        public override string DetailsText
        {
            get 
            {
                // First Line:
                string detailsString = whiteboardState != null ? whiteboardState.DetailsText : "No state provided";
                // The two lines are joined with no separator, which is why this one ends in a
                // space. An empty details string gives "with empty content", but a null state
                // gives the literal "No state provided" as the content.
                string firstLine = string.Format("Whiteboard #{0} from '{1}' was {2} ",
                    whiteboardKey.BoardIdShortVersion, whiteboardKey.OwnerLogin, whiteboardAction3rdEnglishForm);
                // Second Line:
                string secondLine;
                if (!string.IsNullOrEmpty(detailsString))
                {
                    secondLine = string.Format("with content:\r\n\r\n{0}", detailsString);
                }
                else
                {
                    secondLine = "with empty content";
                }

                return firstLine + secondLine;
            }
        }


        /// <summary>
        /// Compute the action as a third English form (i.e, shown, modified, hidden, rather than show, modify, hide)
        /// </summary>
        private string whiteboardAction3rdEnglishForm
        {
            get
            {
                // Any action outside these three throws ArgumentOutOfRangeException, which
                // propagates out of DetailsText.
                switch (whiteboardAction)
                {
                    case WhiteboardAction.Show:
                        return "shown";
                    case WhiteboardAction.Hide:
                        return "hidden";
                    case WhiteboardAction.Modify:
                        return "modified";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Text shown when a user chooses to view a whiteboard from the history list.
        /// </summary>
        public string ToWhiteboardHistoryText
        {
            // Unlike Synopsis and DetailsText, this reads whiteboardState.ContentText directly, so
            // it needs a non-null state.
            get { return string.Format("Whiteboard at {0}:\r\n\"{1}\"", startTime, Utilities.RemoveCarriageReturns(whiteboardState.ContentText)); }
        }

        #endregion      

        public override string ToString()
        {
            string text = whiteboardState != null ? whiteboardState.DetailsText : "No state provided";
            return string.Format("Whiteboard Submission: {0} {1}",
                whiteboardAction, text);
        }
        public override TrackRowId RowPlacement
        {
            get
            {
                return TrackRowId.WhiteboardsRow;
            }
        }

        #region Template-Generated
        
        #region IEquals
        protected bool Equals(WhiteboardSubmission other)
        {
            // Only the four whiteboard fields are compared; base-class data such as username and
            // startTime plays no part.
            return whiteboardAction == other.whiteboardAction && whiteboardKey.Equals(other.whiteboardKey) && Equals(whiteboardState, other.whiteboardState) && Equals(siteLogins, other.siteLogins);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The types must match exactly, so an instance of a derived type never equals a
            // WhiteboardSubmission, even with the same field values.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((WhiteboardSubmission) obj);
        } 
        #endregion

        #region IHash
        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field's hash, with a null state
                // or null logins contributing 0; unchecked lets the products wrap on overflow
                // instead of throwing. Example: action value 2 and key hash 5 give 2*397 ^ 5 = 794
                // ^ 5 = 799 before the state is mixed in.
                return (((int) whiteboardAction*397 ^ whiteboardKey.GetHashCode())*397 ^ (whiteboardState != null ? whiteboardState.GetHashCode() : 0))*397 ^ (siteLogins != null ? siteLogins.GetHashCode() : 0);
            }
        } 
        #endregion
        
        #endregion
    }
}
