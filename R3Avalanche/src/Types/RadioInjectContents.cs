/*
 * Contents for a radio broadcast inject, keyed by a channel id. A null or empty id means the
 * listener's current channel. Equality and hashing use the channel id alone, and Clone is a
 * memberwise copy.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RadioInjectContents : IScenarioEventContents, ICloneable
    {
        private string channelId;
        public RadioInjectContents(string channelId)
        {
            this.channelId = channelId;
        }

        public string Synopsis
        {
            get
            {
                // For example, channelId "7" gives "Radio broadcast on channel 7", while null or
                // "" give the current-channel text.
                if (string.IsNullOrEmpty(channelId))
                {
                    return "Radio broadcast on your current channel";
                }
                else
                {
                    return String.Format("Radio broadcast on channel {0}", channelId);
                }
            }
        }

        public string LongSynopsis
        {
            get { return Synopsis; }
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
            
        }

	    public string ChannelId
	    {
	        get { return channelId; }
	    }

	    public object Clone()
		{
			return MemberwiseClone();
		}

	    public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
	    {
	        // Ignores injectType and reports a change as invisible only when obj is a
	        // RadioInjectContents with the same channel id.
	        return Equals(obj);
	    }

	    public bool Equals(RadioInjectContents obj)
	    {
	        if (obj == null)
	        {
	            return false;
	        }
	        if (ReferenceEquals(this, obj))
	        {
	            return true;
	        }
	        // Two null ids are equal, but null and "" are not, even though Synopsis shows the same
	        // text for both.
	        return Equals(obj.channelId, channelId);
	    }

	    public override bool Equals(object obj)
	    {
	        if (ReferenceEquals(null, obj))
	        {
	            return false;
	        }
	        if (ReferenceEquals(this, obj))
	        {
	            return true;
	        }
	        // An exact type test, so instances of derived types are never equal to this one.
	        if (obj.GetType() != typeof (RadioInjectContents))
	        {
	            return false;
	        }
	        return Equals((RadioInjectContents) obj);
	    }

	    public override int GetHashCode()
	    {
	        // A null channel id hashes to 0.
	        return channelId != null ? channelId.GetHashCode() : 0;
	    }
	}
}
