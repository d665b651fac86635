/*
 * Holds data a participant collected for a named application; the category, start time and
 * duration live in the attachment-capable base. One constructor leaves data unset and the other
 * stores it directly. Serialization writes the base values first, then the application id and data
 * under class-prefixed keys, and the protected constructor reads them back. Synopsis and
 * DetailsText build display text, and DetailsText replaces the data with a placeholder when the
 * base reports database content.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A user submission that relates to blue box data.
    /// </summary>
    [Serializable]
    public class BlueBoxDataSubmission : UserSubmissionWithAttachmentBase, ISerializable
    {
        private string applicationId; // The name of the Blue Box application that the user collected data for
        private string data; // The actual data collected by the user (delimited by newlines)
        
        /// <summary>
        /// Leaves data null; apart from the second constructor, deserialization is the only path
        /// that fills it, since Data has no setter.
        /// </summary>
        public BlueBoxDataSubmission(string username, string category, TimeSpan startTime, TimeSpan duration, string applicationId) : base(username, category, startTime, duration)
        {
            this.applicationId = applicationId;
        }

        public BlueBoxDataSubmission(string username, string category, TimeSpan startTime, TimeSpan duration, string applicationId, string data) : base(username, category, startTime, duration)
        {
            this.applicationId = applicationId;
            this.data = data;
        }

        #region Serialization
        protected BlueBoxDataSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (BlueBoxDataSubmission));
            applicationId = info.GetString("BlueBoxDataSubmission_applicationId");
            data = info.GetString("BlueBoxDataSubmission_data");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (BlueBoxDataSubmission));
            info.AddValue("BlueBoxDataSubmission_applicationId", applicationId);
            info.AddValue("BlueBoxDataSubmission_data", data);
        }
        #endregion

        #region Properties
        public string ApplicationId
        {
            get { return applicationId; }
        }

        public string Data
        {
            get { return data; }
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserBlueBoxSubmission; }
        }

        public override string Synopsis
        {
            // Example: category "Survey", username "user1" and applicationId "AppA" give "Survey
            // Submission from user1's AppA".
            get { return string.Format("{0} Submission from {1}'s {2}", category, username, applicationId); }
        }

        public override string DetailsText
        {
            // When HasDatabaseContent is true, the fixed message stands in for the raw data.
            // Otherwise the text is the synopsis, a line reading Data:, then the data itself.
            get { return string.Format("{0}\r\nData:\r\n{1}", Synopsis, HasDatabaseContent ? "Data too large to display." : data); }
        }
    }
}
