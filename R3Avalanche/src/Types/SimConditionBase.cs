/*
 * Base for scenario conditions. It owns each condition's guid, element key, provider name and
 * negation flag, and turns a subclass's raw isConditionMet test into the public result by applying
 * negation. It also handles versioned serialization of those shared fields, equality and hashing
 * over them, and guid substitution. Subclasses supply DisplayName, SummaryText and the raw test,
 * and must chain to the base serialization constructor and GetObjectData so that the shared fields
 * round-trip.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public abstract class SimConditionBase : ISimCondition, IGuiEditableItem
	{
		protected Guid guid;
		protected ScenarioElementKey key;
		string provider;
		protected bool negated;

		protected SimConditionBase()
		{
			guid = Guid.NewGuid();
			key = ScenarioElementKey.CreateConditionKey(guid);
			provider = null;
		}

		/// <summary>
		/// The copy keeps the source's guid, so it refers to the same scenario element; the key is
		/// cloned rather than shared.
		/// </summary>
		protected SimConditionBase(SimConditionBase other)
		{
			guid = other.guid;
			key = other.key != null ? other.key.Clone() : null;
			provider = other.provider;
			negated = other.negated;
		}		

		#region ISimDisplayable Interface

		public abstract String DisplayName
		{
			get;
		}

		public object GetKeyForDisplay()
		{
			return typeof(SimConditionBase);
		}

		public abstract String SummaryText
		{
			get;
		}

		#endregion ISimDisplayable Interface

		#region ISerializable Interface

		/// <summary>
		/// The key is not read back, so it stays null until the Key getter rebuilds it from the
		/// guid. A missing guid gets a fresh one, and a missing negation flag reads as false.
		/// </summary>
		protected SimConditionBase(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimConditionBase));
			guid = (Guid)info.GetValue("SimConditionBase_guid", typeof(Guid), Guid.Empty);
			provider = info.GetString("SimConditionBase_provider");
			negated = info.GetBoolean("SimConditionBase_negated", false);
			if (guid == Guid.Empty)
			{
				guid = Guid.NewGuid();
			}
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimConditionBase));
			info.AddValue("SimConditionBase_guid", guid);
			info.AddValue("SimConditionBase_provider", provider ?? "");
			info.AddValue("SimConditionBase_negated", negated);
		}		

		
		#endregion ISerializable Interface

		#region ISimCondition Interface

		public Guid Guid
		{
			get { return this.guid; }
		}

		public string Provider
		{
			get { return provider; }
			set { provider = value; }
		}

		/// <summary>
		/// Rebuilds the key whenever it is null or its UniqueId no longer equals the guid, for
		/// example right after deserialization, so the returned key always carries the current
		/// guid.
		/// </summary>
		public virtual ScenarioElementKey Key
		{
			get
			{
				if(key == null || key.UniqueId != guid)
				{
					key = ScenarioElementKey.CreateConditionKey(guid);
				}
				return key;
			}
			set
			{
				key = value;
			}
		}

		public bool IsNegated
		{
			get { return negated; }
			set { negated = value;  }
		}

		public virtual string SummaryTextWithNegation
		{
			get { return negated ? string.Format("NOT ({0})", SummaryText) : SummaryText; }
		}

		public virtual ISimCondition Clone()
		{
			return SerializeUtils.Clone(this);
		}
		
		/// <summary>
		/// Example: a subclass test that returns true on a negated condition gives true ^ true =
		/// false.
		/// </summary>
		public bool IsConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
		{
			return isConditionMet(all_target_users, test_user, scriptingArena) ^ negated;
		}

		protected abstract bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena);

		#endregion ISimCondition Interface

		#region Base overrides

		public override bool Equals(object obj)
		{
			if (obj == null)									return false;
			if (ReferenceEquals(this, obj))					return true;
			// Objects of different concrete types are never equal here, even when they share a
			// guid.
			if (obj.GetType() != GetType())					return false;
			return Equals((SimConditionBase) obj);
		}
		
		public virtual void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
		{
			guid = guidSubstitutor.GetSubstitution(guid);
			if (key != null)
			{
				key.ApplyGuidSubstitution(guidSubstitutor);
			}
		}
		
		public virtual void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle)
		{
			// Derived classes can implement this if they reference a track
		}

		public bool Equals(SimConditionBase other)
		{
			if (other == null)			return false;
			if (ReferenceEquals(this, other))	return true;
			return other.guid.Equals(guid)
				&& Equals(other.key, key)
				&& Equals(other.provider, provider)
				&& other.negated.Equals(negated);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes the four fields with the multiplier 397 in unchecked arithmetic, so
				// overflow wraps instead of throwing; a null key or provider contributes 0.
				int result = guid.GetHashCode();
				result = (result * 397) ^ (key != null ? key.GetHashCode() : 0);
				result = (result * 397) ^ (provider != null ? provider.GetHashCode() : 0);
				result = (result * 397) ^ negated.GetHashCode();
				return result;
			}
		}

		#endregion Base overrides
	}
}
