/*
 * A condition that wraps an AppCondition and hands its evaluation to the scripting arena;
 * SimConditionBase.IsConditionMet then applies the inherited negation to that result. Its display
 * name and summary both come from the wrapped condition. It round-trips through the versioned
 * serializer by storing the condition under one key after the base class has written its own
 * fields.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class PluginConditionEffect : SimConditionBase, ISimCondition
	{
		private AppCondition condition;

		public PluginConditionEffect(AppCondition condition, bool negated)
		{
			Provider = typeof(PluginConditionEffect).Name;
			this.condition = condition;
			this.negated = negated;
		}

		/// <summary>
		/// The base copy constructor carries over guid, key, provider and negation, and the
		/// condition is copied through its own copy constructor, so a Clone made here does not
		/// share the AppCondition object with its source.
		/// </summary>
		public PluginConditionEffect(PluginConditionEffect other) : base(other)
		{
			Provider = typeof(PluginConditionEffect).Name;
			condition = new AppCondition(other.condition);
		}
		
		public object GetKeyForDisplay()
		{
			return typeof(SimEffectBase);
		}

		protected PluginConditionEffect(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(PluginConditionEffect));
			condition = (AppCondition)info.GetValue("PluginEffectCondition_condition", typeof(AppCondition));
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			ISerializationInfo info = Versioning.GetSerializer(original_info, context,
			                                                    typeof (PluginConditionEffect));
			info.AddValue("PluginEffectCondition_condition", condition);
		}
		
		public override string DisplayName
		{
			get { return condition.ConditionName; }
		}

		public override string SummaryText
		{
			get { return condition.ConditionName; }
		}

		public AppCondition Condition
		{
			get { return condition; }
		}

		protected override bool isConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena)
		{
			return scriptingArena.EvaluatePluginEffectCondition(all_target_users, test_user, this);
		}

		public override ISimCondition Clone()
		{
			return new PluginConditionEffect(this);
		}
	}
}
