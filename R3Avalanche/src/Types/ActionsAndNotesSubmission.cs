/*
 * Records a participant's free-text notes as a timeline submission that can be saved and restored
 * through ISerializable and the Versioning helpers. The notes string is set once, either at
 * construction or from serialized data. The same text is returned unchanged as Notes, Synopsis and
 * DetailsText.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A submission from a human participant that includes user actions, as well as notes.
    /// </summary>
    [Serializable]
    public class ActionsAndNotesSubmission : UserSubmissionBase, ISerializable
    {
        
        private string notes;

        public ActionsAndNotesSubmission(string username, string notes)
            : base(username)
        {
            this.notes = notes;
        }

        #region Serialization

        protected ActionsAndNotesSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // The versioned reader is obtained for this exact type, and the key carries the same
            // class-name prefix that GetObjectData writes, so the two must be changed together.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (ActionsAndNotesSubmission));
            notes = info.GetString("ActionsAndNotesSubmission_notes");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            Versioning.GetSerializer(original_info, context, typeof (ActionsAndNotesSubmission)).AddValue("ActionsAndNotesSubmission_notes", notes);
        }

        #endregion

        public string Notes
        {
            get { return notes; }
        }

        public override string IconNickname
        {
            get { return TimelineIconIds.UserNotesSubmission; }
        }

        public override string Synopsis
        {
            get { return notes; }
        }

        public override string DetailsText
        {
            get { return notes; }
        }
    }
}
