/*
 * Gathers condition and effect factories into one registry that sends creation, XML import and
 * export, and editor requests to the factory that registered each name or type. Registering a
 * factory records its entries twice: by provider id and entry name for loading from XML, and by
 * concrete runtime type for creating empty items, exporting and building editors. A runtime type
 * can belong to only one provider, and a colliding registration is undone before it throws. Simple
 * app commands and conditions live in separate name-keyed tables that are filled and cleared apart
 * from the factories.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using R3.Avalanche.Types;

using AppCommandInfo = R3.Avalanche.Plugin.AppCommandInfo;
using AppConditionInfo = R3.Avalanche.Plugin.AppConditionInfo;

namespace R3.Avalanche.Scripting
{
	/// <summary>
	/// The register and unregister methods below update the per-provider and per-type tables
	/// together, so lookups by name and by type see the same set of providers.
	/// </summary>
	public class ScriptingFactory : IScriptingFactory
	{
		/// <summary>
		/// Fixed id of this aggregate itself, reported through ProviderId; it is separate from the
		/// ids of the factories registered into it.
		/// </summary>
		const string providerId = "Master";

		public string ProviderId { get { return providerId; } }

		#region ISimConditionFactory
		/// <summary>
		/// Each read builds a new list from the per-type table, so callers can change the result
		/// without touching the registry; order follows dictionary enumeration and is not sorted.
		/// </summary>
		public List<SimConditionInfo> SupportedConditions { get { return new List<SimConditionInfo>(supportedConditions.Values); } }
		public List<AppConditionInfo> SupportedSimpleConditions { get { return new List<AppConditionInfo>(this.supportedSimpleCondition.Values); } }
		#endregion

		#region ISimEffectFactory
		public List<SimEffectInfo> SupportedEffects { get { return new List<SimEffectInfo>(supportedEffects.Values); } }
		#endregion

		/// <summary>
		/// Stored factory info regarding each call registered factory.
		/// </summary>
		Dictionary<string, Dictionary<string, SimConditionInfo>> conditionProviders;

		/// <summary>
		/// Dictionary of <see cref="SimConditionInfo"/> containing all condition
		/// providers and each of their supported <see cref="Type"/>s, with matching
		/// <see cref="SimConditionInfo"/> providing details on how to create said conditions.
		/// </summary>
		Dictionary<Type, SimConditionInfo> supportedConditions;

		/// <summary>
		/// Stored factory info regarding each call registered factory.
		/// </summary>
		Dictionary<string, Dictionary<string, SimEffectInfo>> effectProviders;

		/// <summary>
		/// Dictionary of <see cref="SimEffectInfo"/> containing all effect providers and
		/// their supported effects, with matching <see cref="SimEffectInfo"/> providing details
		/// on how to create said effects.
		/// </summary>
		Dictionary<Type, SimEffectInfo> supportedEffects;

		/// <summary>
		/// Dictionary of <see cref="AppCommandInfo"/> containing Application Name and
		/// their supported commands, with matching <see cref="AppCommandInfo"/> providing details
		/// on how to create said commands.
		/// </summary>
		Dictionary<string, AppCommandInfo> supportedSimpleCommand;

		/// <summary>
		/// <see cref="Dictionary"/> of <see cref="AppConditionInfo"/> containing Application name and
		/// their supported condition, with matching <see cref="AppConditionInfo"/> providing details
		/// on how to create said commands.
		/// </summary>
		Dictionary<string, AppConditionInfo> supportedSimpleCondition;

		public ScriptingFactory()
		{
			conditionProviders = new Dictionary<string, Dictionary<string, SimConditionInfo>>();
			supportedConditions = new Dictionary<Type, SimConditionInfo>();

			effectProviders = new Dictionary<string, Dictionary<string, SimEffectInfo>>();
			supportedEffects = new Dictionary<Type, SimEffectInfo>();

			supportedSimpleCommand = new Dictionary<string, AppCommandInfo>();
			supportedSimpleCondition = new Dictionary<string, AppConditionInfo>();
		}

		#region IScriptingFactory
		public bool IsConditionFactoryRegistered(string provider)
		{
			return conditionProviders.ContainsKey(provider);
		}

		/// <summary>
		/// Names must be unique across all calls until ClearSimpleCondition; the first duplicate
		/// throws ArgumentException, and entries earlier in the same array stay registered because
		/// nothing is undone.
		/// </summary>
		public void RegisterSimpleCondition(AppConditionInfo[] appConditionInfo, bool throwOnCollision)
		{
			foreach (var simCondition in appConditionInfo)
			{
				if (!supportedSimpleCondition.ContainsKey(simCondition.ConditionName))
				{
					supportedSimpleCondition[simCondition.ConditionName] = simCondition;
				}
				else
				{
					throw new ArgumentException(string.Format("Your simulation condition factory claims to support {0} conditions multiple times. Check its SupportedConditions property to ensure that each condition type is only included once.",
					simCondition.ConditionName));
				}
			}
		}

		/// <summary>
		/// A provider id already present is either rejected or silently ignored depending on the
		/// flag; when ignored, the new factory's conditions are not merged with the existing ones.
		/// </summary>
		public void RegisterFactory(ISimConditionFactory factory, bool throwExceptionsOnCollision)
		{
			var providerId = factory.ProviderId;

			if (conditionProviders.ContainsKey(providerId))
			{
				if (throwExceptionsOnCollision)
				{
					throw new ArgumentException("new condition factory already registered", "factory");
				}
				//Quietly exit
				return;
			}

			//Register conditions factory
			conditionProviders[providerId] = new Dictionary<string, SimConditionInfo>();

			//Register condition info
			foreach (var effectInfo in factory.SupportedConditions)
			{
				// Each condition is recorded by name under this provider so that
				// CreateCondition(provider, name, xml) can find it when loading.
				conditionProviders[providerId].Add(effectInfo.Name, effectInfo);

				// The type table allows one owner per runtime type. Example: provider A holds type
				// T; provider B lists X then T; X is added, T collides, the rollback removes X, B
				// is dropped, and T still maps to A's info.
				if (!supportedConditions.ContainsKey(effectInfo.ConditionType))
				{
					supportedConditions.Add(effectInfo.ConditionType, effectInfo);
				}
				else
				{
					// Undo this factory's registration, leaving the type with the provider that owns it.
					foreach (var added in conditionProviders[providerId].Values)
					{
						// The colliding info is skipped because this factory never added its type,
						// and that entry belongs to the other provider.
						if (added != effectInfo) supportedConditions.Remove(added.ConditionType);
					}
					conditionProviders.Remove(providerId);
					throw new ArgumentException(string.Format("Your simulation condition factory claims to support {0} conditions multiple times. Check its SupportedConditions property to ensure that each condition type is only included once.",
					effectInfo.ConditionType));
				}
			}
		}

		/// <summary>
		/// Removes the provider and each type the factory reports in SupportedConditions at this
		/// moment; an id that was never registered throws instead of being ignored.
		/// </summary>
		public void UnRegisterFactory(ISimConditionFactory factory)
		{
			string providerId = factory.ProviderId;

			if (conditionProviders.ContainsKey(providerId))
			{
				//Unregister conditions factory
				conditionProviders.Remove(providerId);

				//Unregister condition
				foreach (var effectInfo in factory.SupportedConditions)
				{
					supportedConditions.Remove(effectInfo.ConditionType);
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("factory", factory, "factory not registered");
			}
		}

		public bool IsEffectFactoryRegistered(string provider)
		{
			return effectProviders.ContainsKey(provider);
		}

		/// <summary>
		/// Same scheme as the condition overload, except that a factory with null SupportedEffects
		/// is still registered, with an empty name table and no types.
		/// </summary>
		public void RegisterFactory(ISimEffectFactory factory, bool throwExceptionsOnCollision)
		{
			string providerId = factory.ProviderId;

			if (effectProviders.ContainsKey(providerId))
			{
				if (throwExceptionsOnCollision)
				{
					throw new ArgumentException("new effect factory already registered", "factory");
				}
				//Quietly exit
				return;
			}

			//Register effect factory
			effectProviders[providerId] = new Dictionary<string, SimEffectInfo>();

			//Register effects
			if (factory.SupportedEffects != null)
			{
				foreach (var effectInfo in factory.SupportedEffects)
				{
					effectProviders[providerId].Add(effectInfo.Name, effectInfo);

					if (!supportedEffects.ContainsKey(effectInfo.EffectType))
					{
						supportedEffects.Add(effectInfo.EffectType, effectInfo);
					}
					else
					{
						// Undo this factory's registration, leaving the type with the provider that owns it.
						foreach (var added in effectProviders[providerId].Values)
						{
							// As with conditions, the info that collided is left out of the
							// rollback so the earlier owner keeps its type.
							if (added != effectInfo) supportedEffects.Remove(added.EffectType);
						}
						effectProviders.Remove(providerId);
						throw new ArgumentException(string.Format("Your simulation effect factory claims to support {0} effects multiple times. Check its SupportedEffects property to ensure that each effect type is only included once.",
						effectInfo.EffectType));
					}
				}
			}
		}

		/// <summary>
		/// Command names share one table across calls; a repeated name throws ArgumentException
		/// after the array's earlier names are already stored, and ClearSimpleCommand empties the
		/// table.
		/// </summary>
		public void RegisterSimpleCommand(AppCommandInfo[] appCommand, bool throwExceptionsOnCollision)
		{
			foreach (var simEffect in appCommand)
			{
				if (!supportedSimpleCommand.ContainsKey(simEffect.CommandName))
				{
					supportedSimpleCommand[simEffect.CommandName] = simEffect;
				}
				else
				{
					throw new ArgumentException(string.Format("Your application simple command factory claims to support {0} commands multiple times. Check its SupportedAppCommands property to ensure that each effect type is only included once.",
					simEffect.CommandName));
				}
			}
		}

		/// <summary>
		/// Mirrors the condition overload and also accepts null SupportedEffects when
		/// unregistering.
		/// </summary>
		public void UnRegisterFactory(ISimEffectFactory factory)
		{
			string providerId = factory.ProviderId;

			if (effectProviders.ContainsKey(providerId))
			{
				//Unregister effect factory
				effectProviders.Remove(providerId);

				//Unregister effects
				if (factory.SupportedEffects != null)
				{
					foreach (var effectInfo in factory.SupportedEffects)
					{
						supportedEffects.Remove(effectInfo.EffectType);
					}
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("factory", factory, "factory not registered");
			}
		}
		#endregion

		#region ISimConditionFactory
		public bool IsConditionSupported(Type conditionType)
		{
			return supportedConditions.ContainsKey(conditionType);
		}

		public bool IsConditionSupported(ISimCondition condition)
		{
			return supportedConditions.ContainsKey(condition.GetType());
		}

		/// <summary>
		/// Looks up the exact runtime type; a null from CreateEmpty is returned as null, otherwise
		/// the new condition gets the Provider stored on its info.
		/// </summary>
		public ISimCondition CreateCondition(Type conditionType)
		{
			if (supportedConditions.ContainsKey(conditionType))
			{
				ISimCondition simCondition = supportedConditions[conditionType].CreateEmpty();

				if (simCondition != null)
				{
					simCondition.Provider = supportedConditions[conditionType].Provider;
				}
				return simCondition;
			}

			throw new ArgumentOutOfRangeException("conditionType", conditionType, "effect type not currently supported");
		}


		/// <summary>
		/// Resolves by provider id first, then by registered name: an unknown provider gives
		/// UnknownProviderException, and a known provider with an unknown name gives
		/// ArgumentOutOfRangeException.
		/// </summary>
		public ISimCondition CreateCondition(string provider, string conditionName, string xmlParameters)
		{
			if (!conditionProviders.ContainsKey(provider))
			{
				throw new UnknownProviderException(provider, string.Format("creating condition {0}", conditionName));
			}

			var factoryConditionsDict = conditionProviders[provider];

			if (!factoryConditionsDict.ContainsKey(conditionName))
			{
				throw new ArgumentOutOfRangeException("conditionName", conditionName, "Unregistered condition name");
			}

			var conditionInfo = factoryConditionsDict[conditionName];
			ISimCondition condition = conditionInfo.CreateFromXml(conditionInfo.Name, xmlParameters);

			if (condition != null)
			{
				// The provider argument is written onto the condition; after the lookups above it
				// equals the key the info was registered under.
				condition.Provider = provider;
			}

			return condition;
		}

		/// <summary>
		/// Export matches the exact runtime type, so an instance of a subclass of a registered type
		/// is not found and throws.
		/// </summary>
		public string ExportCondition(ISimCondition condition, XmlWriterSettings writerSettings, List<string> filesToExport)
		{
			var t = condition.GetType();
			if (supportedConditions.ContainsKey(t))
			{
				var conditionInfo = supportedConditions[t];
				return conditionInfo.ExportToXml(conditionInfo.Name, condition, writerSettings, filesToExport);
			}

			throw new ArgumentOutOfRangeException("condition", condition, "condition not currently registered");
		}

		/// <summary>
		/// Same exact-type lookup as export; the editor comes from the owning info's CreateEditor.
		/// </summary>
		public ISimConditionEditor CreateConditionEditor(ISimCondition condition)
		{
			var t = condition.GetType();
			if (supportedConditions.ContainsKey(t))
			{
				return supportedConditions[t].CreateEditor();
			}

			throw new ArgumentOutOfRangeException("condition", condition, "condition type not supported");
		}
		#endregion ISimConditionFactory

		#region ISimEffectFactory
		public bool IsEffectSupported(Type effectType)
		{
			return supportedEffects.ContainsKey(effectType);
		}

		public bool IsEffectSupported(ISimEffect effect)
		{
			return supportedEffects.ContainsKey(effect.GetType());
		}

		/// <summary>
		/// Filters a fresh copy of the type table through the shared helper. An interface filter
		/// matches effect types that implement an interface of that name; a class filter matches
		/// strict subclasses only, so filtering by a registered class leaves out that class itself.
		/// </summary>
		public List<SimEffectInfo> GetSupportedEffectsOfType(Type filterType)
		{
			return SimEffectsFactoryBase.GetSupportedEffectsOfType(filterType, SupportedEffects);
		}

		/// <summary>
		/// Returns a snapshot, so later registrations or clears do not change a list already handed
		/// out.
		/// </summary>
		public List<AppCommandInfo> GetSupportedSimpleCommands()
		{
			return new List<AppCommandInfo>(supportedSimpleCommand.Values);
		}

		public List<AppConditionInfo> GetSupportedSimpleCondition()
		{
			return new List<AppConditionInfo>(supportedSimpleCondition.Values);
		}

		/// <summary>
		/// Same pattern as CreateCondition(Type): exact-type lookup, a null result passed through,
		/// and Provider copied from the info.
		/// </summary>
		public ISimEffect CreateEffect(Type effectType)
		{
			if (supportedEffects.ContainsKey(effectType))
			{
				ISimEffect simEffect = supportedEffects[effectType].CreateEmpty();
				if (simEffect != null)
				{
					simEffect.Provider = supportedEffects[effectType].Provider;
				}
				return simEffect;
			}

			throw new ArgumentOutOfRangeException("effectType", effectType, "effect type not currently supported");
		}

		/// <summary>
		/// Same two-step lookup as CreateCondition by name; the scenario features and import file
		/// list are passed unchanged to the info's CreateFromXml.
		/// </summary>
		public ISimEffect CreateEffect(string provider, string effectName, string xmlParameters, ScenarioFeatures scenarioFeatures, List<FileDetailsInfo> filesToImport)
		{
			if (!effectProviders.ContainsKey(provider))
			{
				throw new UnknownProviderException(provider, string.Format("creating effect {0}", effectName));
			}

			var factoryEffectsDict = effectProviders[provider];

			if (!factoryEffectsDict.ContainsKey(effectName))
			{
				throw new ArgumentOutOfRangeException("effectName", effectName, "Unregistered effect name");
			}

			var effectInfo = factoryEffectsDict[effectName];
			ISimEffect effect = effectInfo.CreateFromXml(effectInfo.Name, xmlParameters, scenarioFeatures, filesToImport);

			if (effect != null)
			{
				effect.Provider = provider;
			}

			return effect;
		}

		/// <summary>
		/// The scenario features and export file list go to the owning info's ExportToXml together
		/// with its registered name.
		/// </summary>
		public string ExportEffect(ISimEffect effect, XmlWriterSettings writerSettings, ScenarioFeatures scenarioFeatures, List<string> filesToExport)
		{
			var t = effect.GetType();
			if (supportedEffects.ContainsKey(t))
			{
				var effectInfo = supportedEffects[t];
				return effectInfo.ExportToXml(effectInfo.Name, effect, writerSettings, scenarioFeatures, filesToExport);
			}

			throw new ArgumentOutOfRangeException("effect", effect, "effect not currently registered");
		}

		public ISimEffectEditor CreateEffectEditor(ISimEffect effect)
		{
			var t = effect.GetType();
			if (supportedEffects.ContainsKey(t))
			{
				return supportedEffects[t].CreateEditor();
			}

			throw new ArgumentOutOfRangeException("effect", effect, "effect type not supported");
		}

		/// <summary>
		/// Builds the condition straight from the app condition info without consulting any
		/// registry table, so the info need not have been registered.
		/// </summary>
		public ISimCondition CreateCondition(AppConditionInfo appConditionInfo)
		{
			return new PluginConditionEffect(appConditionInfo.CreateEmptyCondition(), false);
		}
		#endregion ISimEffectFactory

		public void ClearSimpleCommand()
		{
			this.supportedSimpleCommand.Clear();
		}

		public void ClearSimpleCondition()
		{
			this.supportedSimpleCondition.Clear();
		}

	}

	/// <summary>
	/// Thrown by the by-name create methods when no factory is registered under the provider id;
	/// the message names the provider and the attempted action.
	/// </summary>
	public class UnknownProviderException : Exception
	{
		public UnknownProviderException(string provider, string message)
			: base(string.Format("Unknown provider {0} for action \"{1}\"", provider, message))
		{

		}

	}
}
