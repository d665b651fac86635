/*
 * Records that a participant moved to a new location, keeping only the location name beyond what
 * the base submission holds. The name is set at construction, or read back by the protected
 * deserialization constructor under the key that GetObjectData writes after the base data. The
 * timeline text is built from it: Synopsis leaves out the user, while DetailsText names them.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents a submission from the human participant that moves them to a new location.
    /// Used to visualize movement via the 'move to' button.
    /// </summary>
    [Serializable]
    public class LocationChangeSubmission : UserSubmissionBase, ISerializable
    {
        private string newLocation;

        public LocationChangeSubmission(string username, string newLocation) : base(username)
        {
            this.newLocation = newLocation;
        }

        #region Serialization
        protected LocationChangeSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (LocationChangeSubmission));
            newLocation = info.GetString("LocationChangeSubmission_newLocation");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Base values are written first, which matches the base-first chain of the
            // deserialization constructor.
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (LocationChangeSubmission));
            info.AddValue("LocationChangeSubmission_newLocation", newLocation);
        }
        #endregion

        public string NewLocation
        {
            get { return newLocation; }
        }

        #region implementing TimelineItem
        public override string IconNickname
        {
            get { return TimelineIconIds.UserChangeLocation; }
        }

        public override string Synopsis
        {
            // Example: newLocation "Lab 2" gives "Moved to Lab 2", and DetailsText for user1 gives
            // "user1 moved to Lab 2".
            get { return string.Format("Moved to {0}", newLocation); }
        }

        public override string DetailsText
        {
            get { return string.Format("{0} moved to {1}", username, newLocation); }
        }
        #endregion

    }
}
