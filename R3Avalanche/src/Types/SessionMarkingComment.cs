/*
 * Serializable timeline marking that holds a free-text comment and a comment category. The
 * category picks the icon and caption colour, the comment text becomes a long caption of at most
 * 80 characters, and the inherited debrief visibility decides whether icon and caption are crossed
 * out. Setters only raise the inherited change notification when the value actually changes.
 * Custom serialization writes the base data first and then this type's two fields under keys
 * prefixed with the type name.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SessionMarkingComment : SessionMarkingItem, ISerializable
    {
        private CommentType commentType;
        private string comment;

        public SessionMarkingComment() : base()
        {}

        public SessionMarkingComment(CommentType commentType) : this()
        {
            this.commentType = commentType;
        }

        public SessionMarkingComment(string comment) : this()
        {
            this.comment = comment;
        }

        /// <summary>
        /// Reads back the base data first, then the two keys written by GetObjectData; a key
        /// missing from the stream fails here.
        /// </summary>
        protected SessionMarkingComment(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SessionMarkingComment));
            commentType = (CommentType)info.GetValue("SessionMarkingComment_commentType", typeof(CommentType));
            comment = info.GetString("SessionMarkingComment_comment");
        }

        /// <summary>
        /// Must call the base first so the deserializing constructor, which also starts with the
        /// base, finds the same data; the key names here must match those read above.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SessionMarkingComment));
            info.AddValue("SessionMarkingComment_commentType", commentType);
            info.AddValue("SessionMarkingComment_comment", comment);
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    handleItemChanged();
                }
            }
        }

        public CommentType CommentType
        {
            get { return commentType; }
            set
            {
                if (commentType != value)
                {
                    commentType = value;
                    handleItemChanged();
                }
            }
        }

        /// <summary>
        /// Each known category has an icon id; a category value outside the five handled throws
        /// rather than falling back.
        /// </summary>
        public override string IconNickname
        {
            get
            {
                switch (commentType)
                {
                    case CommentType.Correct:
                        return TimelineIconIds.MarkingCorrect;
                    case CommentType.Incorrect:
                        return TimelineIconIds.MarkingIncorrect;
                    case CommentType.Ideas:
                        return TimelineIconIds.MarkingIdeas;
                    case CommentType.Neutral:
                        return TimelineIconIds.MarkingComment;
                    case CommentType.Observation:
                        return TimelineIconIds.MarkingObservation;
                    default:
                        throw new NotImplementedException("Unknown commentType type - can't get icon id");
                }
            }
        }

        public override TrackRowId RowPlacement
        {
            get { return TrackRowId.CommentsRow; }
        }

        /// <summary>
        /// Null means no treatment; an item never shown in debrief gets a single crossed-out
        /// treatment.
        /// </summary>
        public override TimelineIconTreatment[] IconTreatments
        {
            get
            {
                return debriefVisibility == DebriefVisibility.Never ? new []{ TimelineIconTreatment.CrossedOut} : null;
            }
        }

        public override TimelineCaptionTreatment CaptionTreatment
        {
            get
            {
                return debriefVisibility == DebriefVisibility.Never ? TimelineCaptionTreatment.CrossedOut : TimelineCaptionTreatment.Plain;
            }
        }

        public override Color LongCaptionColor
        {
            get
            {
                switch (commentType)
                {
                    case CommentType.Correct:
                        return Color.Green;
                    case CommentType.Incorrect:
                        return Color.Red;
                    case CommentType.Ideas:
                        return Color.Orange;
                    case CommentType.Neutral:
                        return Color.RoyalBlue;
                    case CommentType.Observation:
                        return Color.DeepPink;
                    default:
                        throw new NotImplementedException("Unknown commentType type - can't get long caption color");
                }
            }
        }

        public override string TinyCaption
        {
            get { return null; }
        }

        public override string LongCaption
        {
            // A null comment gives a null caption; otherwise Utilities.GetCappedString limits it
            // to 80 characters.
            get { return comment == null ? null : Utilities.GetCappedString(comment, 80); }
        }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly; the comment string and the enum field are
        /// immutable values, so the copy's own fields change independently.
        /// </summary>
        public override ITimelineItem Clone()
        {
            return MemberwiseClone() as ITimelineItem;
        }

        public SessionMarkingComment CloneSpecific()
        {
            return (SessionMarkingComment) MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", commentType, comment);
        }

        /// <summary>
        /// Same reference is equal at once; otherwise the other object must be this type, pass the
        /// base comparison and have the same category and text.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            var other = obj as SessionMarkingComment;
            if (other == null)
                return false;

            if (!base.Equals(obj))
                return false;

            return Equals(commentType, other.commentType) && Equals(comment, other.comment);
        }

        /// <summary>
        /// Folds the base hash with category and text using multiplier 29, matching the fields
        /// Equals compares; a null comment adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = (29 * hash) + commentType.GetHashCode();
            hash = (29 * hash) + (comment != null ? comment.GetHashCode() : 0);
            return hash;
        }
    }
}
