/*
 * Base for script effects. It keeps the provider name and guid that identify an effect, serializes
 * them through the versioned serializer, and fills a subclass's private fields from a
 * name-to-value parameter dictionary by reflection. Cloning goes through serialization, so
 * subclasses must round-trip their own fields through the serialization constructor and
 * GetObjectData. Equality and hashing use only the provider and the guid.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	[KnownType(typeof(List<string>))]
	public abstract class SimEffectBase : ISimEffect, IGuiEditableItem
	{
		string provider;
		protected Guid guid;

		private ScenarioElementKey key;

		protected SimEffectBase()
		{
			provider = null;
			guid = Guid.NewGuid();
			key = ScenarioElementKey.CreateScriptKey(guid);
		}

		protected SimEffectBase(SimEffectBase other)
		{
			provider = other.provider;
			guid = other.guid;
			key = other.key != null ? other.key.Clone() : null;
		}

		#region ISimDisplayable Interface

		public virtual object GetKeyForDisplay()
		{
			return typeof(SimEffectBase);
		}

		#endregion ISimDisplayable Interface

		#region ISerializable Interface

		/// <summary>
		/// A missing guid is read as Guid.Empty and is then replaced by a fresh one.
		/// </summary>
		protected SimEffectBase(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimEffectBase));
			provider = info.GetString("SimEffectBase_provider");
			guid = (Guid)info.GetValue("SimEffectBase_guid", typeof(Guid), Guid.Empty);
            key = ScenarioElementKey.CreateScriptKey(guid);
			if (guid == Guid.Empty)
			{
				guid = Guid.NewGuid();
			}
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimEffectBase));
			info.AddValue("SimEffectBase_provider", provider ?? "");
			info.AddValue("SimEffectBase_guid", guid);
		}

		#endregion ISerializable Interface

		#region ISimEffect Interface

		public Guid Guid
		{
			get { return this.guid; }
		}

		/// <summary>
		/// The getter builds a new script key from the current guid on each call rather than
		/// returning the stored field.
		/// </summary>
		public ScenarioElementKey Key
		{
			get { return ScenarioElementKey.CreateScriptKey(guid);  }
			set { if(guid == key.UniqueId)
					key = value; 
				else 
					Utils.Devel.DebuggerBreak(); 
			}
		}

		public string Provider
		{
			get { return provider; }
			set { provider = value; }
		}

		public virtual string[] RequiredParameters
		{
			get
			{
				// Derived classes can override this if they have required parameters
				return new string[0];
			}
		}

		public virtual void SetParameters(Dictionary<String, Object> parameters)
		{
			// The error list made here is discarded, so unknown parameter names are ignored
			// without notice.
			SetParameters(parameters, new List<string>());
		}

		/// <summary>
		/// Every required parameter must be present before any field is set; otherwise
		/// ArgumentException is thrown and the object is left unchanged. Each key is matched to a
		/// non-public instance field declared on the concrete type itself, so fields declared on a
		/// base class are not found, and unmatched keys are added to errors instead of throwing.
		/// FieldInfo.SetValue throws ArgumentException if a value does not fit the field's type.
		/// </summary>
		public virtual void SetParameters(Dictionary<String, Object> parameters, List<string> errors)
		{
			foreach (string param in RequiredParameters)
				if (!parameters.ContainsKey(param))
					throw new ArgumentException(string.Format("parameters doesn't contain \"{0}\"", param), "parameters");
			Type thisType = this.GetType();
			
			foreach( string f in parameters.Keys)
			{
				if(f == null)		continue;
				FieldInfo fieldInfo = thisType.GetField(f,
					BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
				if(fieldInfo != null)
				{
					fieldInfo.SetValue(this, parameters[f]);
				} else {
					errors.Add(string.Format("{0}.SetParameters was passed an unknown parameter \"{1}\"", GetType().Name, f));
				}
			}
		}

		public virtual ISimEffect Clone()
		{
			return SerializeUtils.Clone(this);
		}

		#endregion ISimEffect Interface

		#region Base overrides

		public virtual string ToStringForDisplay(IScenarioContext scenarioContext)
		{
			return ToString();
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			SimEffectBase that = obj as SimEffectBase;
			if (that == null) return false;
			// The concrete type is not compared, so two effects of different classes with the same
			// provider and guid count as equal.
			return Equals(this.provider, that.provider) && Equals(this.guid, that.guid);
		}

		public string[] GetAllUsedContentIds()
		{
			return new string[0];
		}

		public virtual void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
		{
			if (key != null)
			{
				key.ApplyGuidSubstitution(guidSubstitutor);
			}
			guid = guidSubstitutor.GetSubstitution(guid);
		}

		public void ApplyContentIdSubstitution(ContentIdSubstitutor substitutor)
		{
		}

		public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
		{
		}
	    
	    public override int GetHashCode()
		{
			// Example: a null provider and an empty guid hash to 0 + 29 * 0 = 0.
			return ((provider != null? provider.GetHashCode() : 0) + 29 * (guid != Guid.Empty? guid.GetHashCode() : 0));
		}

		#endregion Base overrides
	}
}
