/*
 * Contents for a phone-call inject that carries only a handset type, with a fixed synopsis.
 * Equality and hashing depend on the handset type alone, and Clone is a memberwise copy.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class PhoneInjectContents : IScenarioEventContents, ICloneable
    {
        private PhoneHandsetType _handsetType;

        public PhoneInjectContents(PhoneHandsetType handsetType)
        {
            _handsetType = handsetType;
        }

        public string Synopsis
        {
            get { return "Phone Call"; }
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

	    public PhoneHandsetType HandsetType
	    {
	        get { return _handsetType; }
	    }

		public object Clone()
		{
			return MemberwiseClone();
		}

    	public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
    	{
    	    // Always returns false, so every change, even to equal contents, counts as visible in
    	    // the designer preview.
    	    return false;
    	}

        /// <summary>
        /// Has no null check. It is reached only from Equals(object), after that method has already
        /// rejected null and other types.
        /// </summary>
        protected bool Equals(PhoneInjectContents obj)
        {
            return _handsetType == obj._handsetType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares runtime types, so a derived instance only ever equals another instance of
            // the same derived type.
            if (obj.GetType() != GetType()) return false;
            return Equals((PhoneInjectContents) obj);
        }

        public override int GetHashCode()
        {
            // Uses the enum's underlying integer, so equal handset types hash alike.
            return (int) _handsetType;
        }
    }
}
