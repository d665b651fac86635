/*
 * Holds the settings of a video inject, which come down to one value: the event type to show after
 * the video, None by default. That value is serialized through a protected constructor and
 * GetObjectData, and equality, hashing and the == and != operators all rest on it.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
    public class VideoInjectContent : IScenarioEventContents
	{
        // After a VIDEO inject has played, we use this property to determine what to play next (VIDEO, TEXT, SCENE, etc.)

        public ScenarioEventType WhatToShowAfterVideo { get; set; }

		public VideoInjectContent()
		{
            WhatToShowAfterVideo = ScenarioEventType.None;
		}		

		public string Synopsis
		{
			get { return "Video Inject Details"; }
		}

		public string LongSynopsis
		{
			get { return Synopsis; }
		}
		
		protected VideoInjectContent(SerializationInfo original_info, StreamingContext context)
		{
            // First retrieve a serialization info object initialized appropriately
            var info = Versioning.GetDeserializer(original_info, context, typeof (VideoInjectContent));

		    // The value comes back as an object and is cast to the enum.
		    WhatToShowAfterVideo = (ScenarioEventType) info.GetValue("VideoInjectContent_WhatToShowAfterVideo", typeof(ScenarioEventType));
		}

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(TimeWarpContent));
            info.AddValue("VideoInjectContent_WhatToShowAfterVideo", WhatToShowAfterVideo);
        }

        public void OnDeserialization(Object sender) { }

		public object Clone()
		{
			return (VideoInjectContent) this.MemberwiseClone();
		}

		public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
		{
			return Equals(obj);
		}


		/// <summary>
		/// Assumes other is non-null; Equals(object) checks that before calling this.
		/// </summary>
		protected bool Equals(VideoInjectContent other)
		{
		    return WhatToShowAfterVideo == other.WhatToShowAfterVideo;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so a subclass instance never equals a base
			// instance.
			if (obj.GetType() != GetType()) return false;
			return Equals((VideoInjectContent) obj);
		}

		public override int GetHashCode()
		{
            // Uses the enum's numeric value, so equal objects always share a hash.
            return (int) WhatToShowAfterVideo;
		}

		public static bool operator ==(VideoInjectContent left, VideoInjectContent right)
		{
			// Resolves to the static object.Equals, which handles nulls (two nulls are equal, one
			// null is not) before calling the override, so this does not call == recursively.
			return Equals(left, right);
		}

		public static bool operator !=(VideoInjectContent left, VideoInjectContent right)
		{
			return !Equals(left, right);
		}

	    public string[] GetAllUsedContentIds()
	    {
	        return new string[0];
	    }

	    public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
	    {

	    }

	    public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
	    {

	    }

	    public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
	    {
	        // No regions on videos. Do nothing.
	    }
	}
}
