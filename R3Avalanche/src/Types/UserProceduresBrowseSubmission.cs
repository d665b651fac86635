/*
 * Records that a participant opened a procedures document, storing its name and URL. Both are
 * settable properties, serialized after the base data under keys prefixed with this class name and
 * read back by the protected constructor. Synopsis shows only the name, while DetailsText lists
 * the name and URL under a fixed heading.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A user submission that relates to when a user views L-Gems procedures documents.
    /// </summary>
    [Serializable]
    public class UserProceduresBrowseSubmission : UserSubmissionBase, ISerializable
    {
        private string docName;
        private string docUrl;

        public UserProceduresBrowseSubmission(string username, string docName, string docUrl) : base(username)
        {
            this.docName = docName;
            this.docUrl = docUrl;
        }

        #region Serialization

        protected UserProceduresBrowseSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserTextMessageSentSubmission));
            // The type passed to GetDeserializer here matches the one GetSerializer receives
            // below; both sides must stay in step for stored data to read back.
            docName = info.GetString("UserProceduresBrowseSubmission_docName");
            docUrl = info.GetString("UserProceduresBrowseSubmission_docUrl");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserTextMessageSentSubmission));
            info.AddValue("UserProceduresBrowseSubmission_docName", docName);
            info.AddValue("UserProceduresBrowseSubmission_docUrl", docUrl);
        }
        #endregion

        #region Properties
        public string DocName
        {
            get { return docName; }
            set { docName = value; }
        }

        public string DocUrl
        {
            get { return docUrl; }
            set { docUrl = value; }
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserBrowseProcedures; }
        }

        public override string Synopsis
        {
            get { return string.Format("Viewed procedures: {0}", docName); }
        }

        public override string DetailsText
        {
            // Example: docName "Checklist" and docUrl "docs/checklist" give the heading, a dashed
            // underline, and then one labelled line for each value.
            get { return string.Format("Viewed Document\n---------------\nDocument Name: {0}\nDocument URL: {1}", docName, docUrl); }
        }
    }
}
