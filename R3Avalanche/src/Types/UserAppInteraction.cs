/*
 * Records a participant's interaction with a named application, together with a free-text
 * description. Both values can be changed through properties, and both round-trip through the
 * versioned serializer under class-prefixed keys after the base data. Synopsis joins the name with
 * the description run through GetCappedString at 60, and DetailsText reuses that same string.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UserAppInteraction : UserSubmissionBase, ISerializable
    {
        private string appName;
        private string description;

        public UserAppInteraction(string username, string appName, string description) : base(username)
        {
            this.appName = appName;
            this.description = description;
        }

        #region Serialization
        protected UserAppInteraction(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (UserAppInteraction));
            appName = info.GetString("UserAppInteraction_appName");
            description = info.GetString("UserAppInteraction_description");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (UserAppInteraction));
            info.AddValue("UserAppInteraction_appName", appName);
            info.AddValue("UserAppInteraction_description", description);
        }
        #endregion

        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        #region Implements TimelineItem
        public override string IconNickname
        {
            get { return TimelineIconIds.UserAppInteraction; }
        }
        #endregion


        #region ITimelineItem Properties

        public override string Synopsis
        {
            // Example: appName "Map" with the short description "zoomed in" gives "Map - zoomed
            // in"; longer descriptions pass through GetCappedString with 60 as the limit.
            get { return string.Format("{0} - {1}", appName, Utilities.GetCappedString(description, 60)); }
        }

        public override string DetailsText
        {
            // The details hold nothing beyond the synopsis, so the full description can only be
            // read through Description.
            get { return Synopsis; }
        }
        #endregion
    }
}
