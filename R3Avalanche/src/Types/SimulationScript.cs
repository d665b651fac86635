/*
 * An ordered list of effects with its own guid, forming a script. It runs the server-side or
 * client-side subset of its effects against an arena, and supports cloning, copying and merging as
 * well as guid, content-id and region-name substitution, which it forwards to each effect. The
 * guid and the list are serialized through the versioned serializer. Equality compares the effects
 * position by position and ignores the guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	[KnownType("GetKnownTypes")]
	public class SimulationScript : ISimulationScript
	{
		/// <summary>
		/// Named in the KnownType attribute so that data-contract serialization can resolve the
		/// listed types inside the effect list.
		/// </summary>
		private static Type[] GetKnownTypes()
		{
			return new Type[]{
				typeof(List<SimEffectBase>),
				typeof(SimVarType)
			};
		}

		#region Fields

		private Guid _guid;
		private IList<ISimEffect> _effects;

		#endregion

		#region Public Constructors

		public SimulationScript()
		{
			_guid = Guid.NewGuid();
			_effects = new List<ISimEffect>();
		}

		public bool HasEffects
		{
			get { return _effects.Count > 0; }
		}

		#endregion

		#region [Un]Serialization Code

		/// <summary>
		/// A missing guid reads as Guid.Empty and is replaced with a fresh one, so a loaded script
		/// always ends up with a non-empty guid.
		/// </summary>
		protected SimulationScript(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ISerializable));
			_guid = (Guid)info.GetValue("SimulationScript_guid", typeof(Guid), Guid.Empty);
			_effects = info.GetValue<List<ISimEffect>>("SimulationScript_effects");
			if (_guid == Guid.Empty)
			{
				_guid = Guid.NewGuid();
			}
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ISerializable));
			info.AddValue("SimulationScript_guid", _guid);
			info.AddValue("SimulationScript_effects", _effects);
		}

		#endregion [Un]Serialization Code

		#region ISimulationScript Interface

		[DataMember]
		public Guid Guid
		{
			get { return _guid; }
		}

		public void AddEffect(ISimEffect effect)
		{
			_effects.Add(effect);
		}

		/// <summary>
		/// Removes only the first effect whose guid matches, then gives every remaining effect a
		/// script key built from NullKey and its own guid; the keys are rewritten even when no
		/// effect matched.
		/// </summary>
		public void RemoveEffect(ISimEffect effect)
		{
			for (int i = 0; i < _effects.Count; ++i)
				if (_effects[i].Guid == effect.Guid)
				{
					_effects.RemoveAt(i);
					break;
				}
			updateScriptEffectIndices();
		}

		private void updateScriptEffectIndices()
		{
			for (int i=0;i<_effects.Count;i++)
			{
				_effects[i].Key = ScenarioElementKey.CreateScriptKey(ScenarioElementKey.NullKey, _effects[i].Guid);
			}
		}

		/// <summary>
		/// Only effects that implement ISimScriptServerEffect run, in list order, each with a fresh
		/// error text, and non-empty texts are collected. Returns null both when no effect reported
		/// an error and when the list is null, so callers must check for null rather than for an
		/// empty list.
		/// </summary>
		public List<string> ExecuteServerSideEffects( TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena)
		{
			if (_effects != null)
			{
				List<string> list = new List<string>();
				foreach ( ISimEffect effect in _effects )
				{
					ISimScriptServerEffect effectServerSide = effect as ISimScriptServerEffect;
					if (effectServerSide != null)
					{
						string errorText = "";
						effectServerSide.Execute( relatedTrack, relatedUsers, scriptableArena, ref errorText );
						if (!string.IsNullOrEmpty(errorText))
						{
							list.Add(errorText);
						}
					}
				}
				return (list.Count>0?list:null);
			}
			return null;
		}
		
		/// <summary>
		/// Only effects that implement ISimScriptClientEffect run, in list order, all passing the
		/// same errorText by reference; the text is not returned to the caller.
		/// </summary>
		public void ExecuteClientSideEffects(ISimScriptableClientArena clientArena)
		{
			if (_effects != null)
			{
				string errorText = "";
				foreach (ISimEffect effect in _effects)
				{
					ISimScriptClientEffect effectClientSide = effect as ISimScriptClientEffect;
					if (effectClientSide != null)
					{
						effectClientSide.Execute(clientArena, ref errorText);
					}
				}
			}
		}

		/// <summary>
		/// The copy gets a new guid from the default constructor plus a Clone of each effect,
		/// whereas CopyDetailsFrom keeps the source's guid.
		/// </summary>
		public ISimulationScript Clone()
		{
			SimulationScript result = new SimulationScript();
			if (_effects != null)
			{
				foreach (ISimEffect effect in _effects)
					result.AddEffect(effect.Clone());
			}
			return result;
		}

		#endregion

		#region IEnumerable<ISimEffect> Interface

		IEnumerator IEnumerable.GetEnumerator() { return _effects.GetEnumerator(); }

		public IEnumerator<ISimEffect> GetEnumerator() { return _effects.GetEnumerator(); }

		#endregion

		/// <summary>
		/// Example: two effects A and B give "Script:\r\n\tA\r\n\tB\r\n".
		/// </summary>
		public override string ToString()
		{
			if (_effects.Count == 0) return "Script is empty.\r\n";
			string result = "Script:\r\n";
			foreach (ISimEffect effect in _effects)
				result += string.Format("\t{0}\r\n", effect.ToString());
			return result;
		}
		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			SimulationScript other = obj as SimulationScript;
			if (other == null) return false;
			if (this._effects.Count != other._effects.Count) return false;
			for (int i = 0; i < this._effects.Count; ++i)
				if (!this._effects[i].Equals(other._effects[i]))
					return false;
			return true;
		}
		
		public string[] GetAllUsedContentIds()
		{
			Set<string> result = new Set<string>();
			foreach (ISimEffect effect in _effects)
				result.Include(effect.GetAllUsedContentIds());
			return result.ToArray();
		}
		
		public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
		{
			_guid = guidSubstitutor.GetSubstitution(_guid);
			foreach (ISimEffect effect in _effects)
				effect.ApplyGuidSubstitution(guidSubstitutor);
		}

		public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
		{
			foreach (ISimEffect effect in _effects)
				effect.ApplyContentIdSubstitution(contentIdSubstitutor);
		}

		public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
		{
			foreach (ISimEffect effect in _effects)
				effect.ApplyRegionNameSubstitution(oldRegionName, newRegionName);
		}
		
		/// <summary>
		/// Throws InvalidCastException unless the argument is a SimulationScript. The list is
		/// replaced with a new one holding clones of the other script's effects, so the two scripts
		/// never share a list.
		/// </summary>
		public void CopyDetailsFrom(ISimulationScript simulationScript)
		{
			SimulationScript other = (SimulationScript) simulationScript;
			_guid = other._guid;
			_effects = new List<ISimEffect>();
			foreach (ISimEffect effect in other._effects)
				_effects.Add(effect.Clone());
		}
		
		public override int GetHashCode()
		{
			return _effects.GetHashCode();
		}
		
		/// <summary>
		/// Replaces the first effect with the same guid and stops there; does nothing when no guid
		/// matches.
		/// </summary>
		public void UpdateEffect(ISimEffect item)
		{
			for (int i = 0; i < _effects.Count; ++i)
				if (_effects[i].Guid == item.Guid)
				{
					_effects[i] = item;
					return;
				}
		}
		
		/// <summary>
		/// Each incoming effect is cloned before its guids are substituted, so the substitution
		/// acts on the copy rather than on the other script's effect object. The copies are added
		/// after this script's own effects.
		/// </summary>
		public void Merge(SimulationScript otherScript, GuidSubstitutor guidSubstitutor)
		{
			foreach (ISimEffect effect in otherScript._effects)
			{
				ISimEffect effect2 = effect.Clone();
				effect2.ApplyGuidSubstitution(guidSubstitutor);
				_effects.Add(effect2);
			}
		}

		public void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle)
		{
		}
	}
}
