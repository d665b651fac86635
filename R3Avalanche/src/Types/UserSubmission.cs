/*
 * Base types for timed user submissions, which carry an identity, an author, a category, a start
 * time, a duration, a group id and a submission time. Subclasses supply the icon name, synopsis
 * and details text. Serialization writes and reads prefixed keys through the versioning helper,
 * and the attachment subclass adds its content id after the base values. Every convenience
 * constructor goes through the full constructor, which assigns a fresh unique id.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public abstract class UserSubmissionBase : IUserSubmission
    {
        private const string DEFAULT_CATEGORY = "Unknown";
        
        /// <summary>
        /// TimeSpan.MinValue marks the start time as unset, which HasStartTime checks for, and the
        /// duration defaults to zero.
        /// </summary>
        protected UserSubmissionBase(string username) 
            : this(username, DEFAULT_CATEGORY, TimeSpan.MinValue, TimeSpan.Zero) { }

        protected UserSubmissionBase(string username, string category) 
            : this(username, category, TimeSpan.MinValue, TimeSpan.Zero) { }

        protected UserSubmissionBase(string username, TimeSpan startTime) 
            : this(username, DEFAULT_CATEGORY, startTime, TimeSpan.Zero) { }

        protected UserSubmissionBase(string username, string category, TimeSpan startTime) 
            : this(username, category, startTime, TimeSpan.Zero) { }


        /// <summary>
        /// Each new submission gets a new Guid. The group id stays Empty and the submission time
        /// stays the default DateTime until they are set.
        /// </summary>
        protected UserSubmissionBase(string username, string category, TimeSpan startTime, TimeSpan duration) 
        {
            this.uniqueId = Guid.NewGuid();
            this.username = username;
            this.category = category;
            this.startTime = startTime;
            this.duration = duration;
        }


        /// <summary>
        /// Data saved before a field existed still loads: a missing unique id gets a new Guid, a
        /// missing group id gets Empty, and a missing submission time gets the current UTC time,
        /// each passed as the fallback argument.
        /// </summary>
        protected UserSubmissionBase(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserSubmissionBase));
            this.uniqueId = (Guid)info.GetValue("UserSubmissionBase_uniqueId", typeof(Guid), Guid.NewGuid());
            this.username = info.GetString("UserSubmissionBase_username");
            this.category = info.GetString("UserSubmissionBase_category");
            this.startTime = (TimeSpan)info.GetValue("UserSubmissionBase_startTime", typeof(TimeSpan));
            this.duration = (TimeSpan) info.GetValue("UserSubmissionBase_duration", typeof(TimeSpan));
            this.groupGuid = (Guid) info.GetValue("UserSubmissionBase_guid", typeof(Guid), Guid.Empty);
            this.submissionTime = (DateTime)info.GetValue("UserSubmissionBase_submissionTime", typeof(DateTime), DateTime.UtcNow);
        }

        /// <summary>
        /// The group id is stored under the key "UserSubmissionBase_guid", and existing saved data
        /// depends on that key name.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserSubmissionBase));
            info.AddValue("UserSubmissionBase_uniqueId", this.uniqueId);
            info.AddValue("UserSubmissionBase_username", this.username);
            info.AddValue("UserSubmissionBase_category", this.category);
            info.AddValue("UserSubmissionBase_startTime", this.startTime);
            info.AddValue("UserSubmissionBase_duration", this.duration);
            info.AddValue("UserSubmissionBase_guid", this.groupGuid);
            info.AddValue("UserSubmissionBase_submissionTime", this.submissionTime);
        }

        public Guid UniqueId
        {
            get { return this.uniqueId; }
            set { this.uniqueId = value; }
        }

        public string Username
        {
            get { return this.username; }
            set { this.username = value; }
        }

        public string Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        public TimeSpan StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }
        
        /// <summary>
        /// Only the MinValue marker set by the constructors counts as no start time; any other
        /// value, zero included, is a start time.
        /// </summary>
        public bool HasStartTime
        {
            get { return this.startTime != TimeSpan.MinValue; }
        }

        public TimeSpan Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }
        
        public Guid GroupGuid
        {
            get { return groupGuid;}
            set { groupGuid = value; }
        }

        public virtual TrackRowId RowPlacement { get { return TrackRowId.ActionsRow; } }

        /// <summary>
        /// The synopsis is capped at 80 characters by the shared utility.
        /// </summary>
        public virtual string LongCaption
        {
            get { return R3.Avalanche.Utils.Utilities.GetCappedString(Synopsis, 80); }
        }

        public DateTime SubmissionTime
        {
            get { return submissionTime;  }
            set { submissionTime = value; }
        }
        #region Clone method
        /// <summary>
        /// MemberwiseClone is shallow and keeps the same UniqueId, so a clone shares its identity
        /// with the original unless the caller assigns a new one.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #region Abstract methods
        public abstract string IconNickname { get; }
        public abstract string Synopsis { get; }
        public abstract string DetailsText { get; }
        #endregion


        #region Members
        protected Guid uniqueId;
        protected string username;
        protected string category;
        protected TimeSpan startTime;
        protected Guid groupGuid = Guid.Empty;
        protected TimeSpan duration;
        private DateTime submissionTime;
        #endregion
    }

    [Serializable]
    public abstract class UserSubmissionWithAttachmentBase : UserSubmissionBase, IUserSubmissionWithAttachment
    {
        /// <summary>
        /// This overload leaves the duration at zero through the three-argument base constructor.
        /// </summary>
        protected UserSubmissionWithAttachmentBase(string username, string category, TimeSpan startTime, string contentId) : base(username, category, startTime)
        {
            this.contentId = contentId;
        }

        /// <summary>
        /// A null content id means the submission has no stored content, as HasDatabaseContent
        /// reports.
        /// </summary>
        protected UserSubmissionWithAttachmentBase(string username, string category, TimeSpan startTime, TimeSpan duration) : this(username, category, startTime, duration, null) { }

        protected UserSubmissionWithAttachmentBase(string username, string category, TimeSpan startTime, TimeSpan duration, string contentId) : base(username, category, startTime, duration)
        {
            this.contentId = contentId;
        }

        /// <summary>
        /// The base constructor has already read the shared fields; this one reads only the content
        /// id under its own versioned key.
        /// </summary>
        protected UserSubmissionWithAttachmentBase(SerializationInfo original_info, StreamingContext context): base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserSubmissionWithAttachmentBase));
            this.contentId = info.GetString("UserSubmissionWithAttachmentBase_contentId");
        }

        /// <summary>
        /// The base values are written first, and the content id is written under a separate
        /// versioned entry for this type.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserSubmissionWithAttachmentBase));
            info.AddValue("UserSubmissionWithAttachmentBase_contentId", this.contentId);
        }

        public string ContentId
        {
            get{ return this.contentId; }
            set{ this.contentId = value; }
        }

        /// <summary>
        /// Only null counts as no content; an empty string still reports true.
        /// </summary>
        public bool HasDatabaseContent
        {
            get { return contentId != null; }
        }

        #region Members
        protected string contentId;
        #endregion
    }
}
