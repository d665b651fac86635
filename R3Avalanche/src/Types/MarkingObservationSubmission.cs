/*
 * Carries a participant's observation notes plus an optional replacement text that can be set and
 * cleared during review. The original notes are never changed. SetOverrideNotes and
 * ClearOverrideNotes only switch a flag and the replacement string, and each text property (Notes,
 * Synopsis, DetailsText) reads through internalNotes, which picks the override while the flag is
 * set. All three fields round-trip through versioned serialization, so a saved override is still
 * in place after reload.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A submission from a human participant that contains marking observation data.
    /// </summary>
    [Serializable]
    public class MarkingObservationSubmission : UserSubmissionBase, ISerializable, IEditableTimelineItemDuringReview
    {
        private string notes;
        private bool isOverrideExists;
        private string overrideNotes;

        public MarkingObservationSubmission(string username, string notes) : base(username)
        {
            this.notes = notes;

            isOverrideExists = false;
            overrideNotes = "";
        }
        #region TimelineItemForGui Members Needed For Interface

        public object GetKeyForDisplay()
        {
            // Every instance returns the same value, the type object itself, rather than anything
            // specific to the instance.
            return typeof (MarkingObservationSubmission);
        }


        #endregion

        #region Serialization

        protected MarkingObservationSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (MarkingObservationSubmission));
            notes = info.GetString("MarkingObservationSubmission_notes");

            isOverrideExists = info.GetBoolean("MarkingObservationSubmission_isOverrideExists");
            overrideNotes = info.GetString("MarkingObservationSubmission_overrideNotes");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (MarkingObservationSubmission));
            info.AddValue("MarkingObservationSubmission_notes", notes);

            info.AddValue("MarkingObservationSubmission_isOverrideExists", isOverrideExists);
            info.AddValue("MarkingObservationSubmission_overrideNotes", overrideNotes);
        }

        #endregion
        #region After Action Edit Methods

        public void SetOverrideNotes(string newNote)
        {
            isOverrideExists = true;
            overrideNotes = newNote;
        }

        /// <summary>
        /// Returns the object to its constructor state, so reads fall back to the original notes.
        /// </summary>
        public void ClearOverrideNotes()
        {
            isOverrideExists = false;
            overrideNotes = "";
        }

        #endregion
        public bool IsOverrideExists
        {
            get { return isOverrideExists; }
        }

        public string Notes
        {
            get { return internalNotes; }
        }

        private string internalNotes
        {
            get
            {
                // The flag alone decides which text is used, not whether the override is empty:
                // after SetOverrideNotes("") Notes is empty even though the original notes are
                // intact.
                if (isOverrideExists)
                {
                    return overrideNotes;
                }
                else
                {
                    return notes;
                }
            }
        }

        public override string IconNickname
        {
            get { return TimelineIconIds.MarkingObservation; }
        }

        public override string Synopsis
        {
            // Carriage returns are stripped before capping, and 120 is the limit passed to
            // GetCappedString.
            get { return Utilities.GetCappedString(Utilities.RemoveCarriageReturns(internalNotes), 120); }
        }

        public override string DetailsText
        {
            get { return internalNotes; }
        }

        public override object Clone()
        {
            // MemberwiseClone copies the fields shallowly. The strings are shared references but
            // immutable, so calling SetOverrideNotes on the clone replaces the clone's own field
            // and leaves the source unchanged.
            return this.MemberwiseClone();
        }
    }
}
