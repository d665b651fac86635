/*
 * Event contents made of an image content ID, an optional audio content ID and a display duration
 * in seconds. The three values are serialized under "ImageInjectData_" keys, and equality and
 * hashing use all three. The contents can list their non-empty content IDs and rewrite them
 * through a content-ID substitutor, for callers that collect or remap content. The GUID and
 * region-name substitution methods have empty bodies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
   [Serializable]
	public class ImageInjectData : IScenarioEventContents, ICloneable, ISerializable, IDeserializationCallback
	{
        public const String AUDIO_FIELD_NAME = "AudioField";
        public const String IMAGE_FIELD_NAME = "ImageField";

        /// <summary>
		/// Preset duration in seconds.  This is the duration that has proven to be
		/// the most useful. It is a big number so that the event will stay
		/// visible unless deleted.
		/// </summary>
		public const float DEFAULT_DURATION_IN_SEC = 60 * 60 * 24; //24 hours

      /// <summary>
      /// The duration is in seconds. The parameterless constructor sets it to
      /// DEFAULT_DURATION_IN_SEC, which is 86400.
      /// </summary>
      private float duration;

      private String imageContentID = null;

      private String audioContentID = null;

      public ImageInjectData()
      {
          duration = DEFAULT_DURATION_IN_SEC;
          imageContentID = null;
          audioContentID = null;
      }

      public ImageInjectData(string imageContentID, string audioContentID, float duration)
      {
          this.duration = duration;
          this.imageContentID = imageContentID;
          this.audioContentID = audioContentID;
      }

      /// <summary>
      /// Return a shallow copy of the ImageInjectData contents.
      /// </summary>
      /// <returns> A copy of the ImageInjectData.</returns>
      public Object Clone()
      {
         // The fields are a float and two immutable strings, so a memberwise copy shares no state
         // that can change under the original.
         return MemberwiseClone();
      }

      #region IInjectContents Members

      public float Duration
      {
         get { return duration; }
      }

      public String Synopsis
      {
          get { return string.Format("Image: {0}", imageContentID); }
      }

      public String LongSynopsis
      {
          get { return Synopsis; }
      }

      public String ImageContentID
      {
          get { return imageContentID; }
      }

      public String AudioContentID
      {
          get { return audioContentID; }
      }

      #endregion

      #region ISerializable Members

       /// <summary>
       /// The keys match the ones GetObjectData writes. The duration is read as a double and cast
       /// back to float.
       /// </summary>
       protected ImageInjectData(SerializationInfo original_info, StreamingContext context)
       {
           ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ImageInjectData));

           imageContentID = info.GetString("ImageInjectData_imageContentID", null);
           audioContentID = info.GetString("ImageInjectData_audioContentID", null);
           duration = (float)info.GetDouble("ImageInjectData_duration", 0);
       }

       public void GetObjectData(SerializationInfo original_info, StreamingContext context)
       {
           ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ImageInjectData));

           info.AddValue("ImageInjectData_imageContentID", imageContentID);
           info.AddValue("ImageInjectData_audioContentID", audioContentID);
           info.AddValue("ImageInjectData_duration", duration);
       }

       public void OnDeserialization(Object sender)
       {

       }

       /// <summary>
       /// A change counts as invisible only when the new contents equal these exactly, and
       /// injectType is not consulted. Any difference in the duration or in either ID counts as
       /// visible.
       /// </summary>
       public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
       {
           return Equals((object) obj);
       }

       #endregion

       public bool Equals(ImageInjectData obj)
       {
          if (obj == null) return false;
          if (ReferenceEquals(this, obj)) return true;
          // The duration is compared with ==, and the IDs with the static Equals, so two null IDs
          // match each other.
          return obj.duration == duration && Equals(obj.imageContentID, imageContentID) && Equals(obj.audioContentID, audioContentID);
       }

       public override bool Equals(object obj)
       {
           if (obj == null) return false;
           if (ReferenceEquals(this, obj)) return true;
           // The type check is exact, so an instance of a derived class never equals an
           // ImageInjectData.
           if (obj.GetType() != typeof (ImageInjectData)) return false;
           return Equals((ImageInjectData) obj);
       }

       public override int GetHashCode()
       {
           unchecked
           {
               // Folds the same three fields that Equals compares, multiplying by 397 and XOR-ing
               // in the next hash. A null ID contributes 0.
               int result = duration.GetHashCode();
               result = (result*397) ^ (imageContentID != null ? imageContentID.GetHashCode() : 0);
               result = (result*397) ^ (audioContentID != null ? audioContentID.GetHashCode() : 0);
               return result;
           }
       }


        /// <summary>
        /// A null or empty ID is left out, so contents with neither ID yield an empty array.
        /// </summary>
        public string[] GetAllUsedContentIds()
        {
            Set<string> usedContent = new Set<string>();
            if (!string.IsNullOrEmpty(ImageContentID))
            {
                usedContent.Include(ImageContentID);
            }
            if (!string.IsNullOrEmpty(AudioContentID))
            {
                usedContent.Include(AudioContentID);
            }
            return usedContent.ToArray();
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
        }

        /// <summary>
        /// Each non-empty ID is replaced with the substitutor's new value. The call passes the
        /// owner GUID as a string and the field-name constant, so image and audio IDs are kept
        /// apart. Null or empty IDs stay as they are.
        /// </summary>
        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
        {
            if (!String.IsNullOrEmpty(imageContentID))
            {
                imageContentID = contentIdSubstitutor.GetNewSubstitution(imageContentID, ownerId.ToString(), IMAGE_FIELD_NAME);
            }
            if (!string.IsNullOrEmpty(audioContentID))
            {
                audioContentID = contentIdSubstitutor.GetNewSubstitution(audioContentID, ownerId.ToString(), AUDIO_FIELD_NAME);
            }
        }

        public void ApplyRegionNameSubstitution(String oldRegionName, String newRegionName)
        {
        }
    }
}
