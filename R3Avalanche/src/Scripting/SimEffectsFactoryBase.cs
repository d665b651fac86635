using System;
using System.Collections.Generic;
using System.Xml;
using R3.Avalanche.Types;


namespace R3.Avalanche.Scripting
{
	/// <summary>
	///  Base class implementing common functionality used to assist child 
	///  effect factory creation.
	/// </summary>
	public abstract class SimEffectsFactoryBase : ISimEffectFactory
	{
		#region common xml strings
		public const string EFFECT_XML_NAME = "Effect";
		public const string EFFECT_XML_PROVIDER = "Provider";
		public const string EFFECT_XML_TYPE = "Type";
		#endregion


		/// <summary>
		/// Unique provider id associated with effects created by this factory.
		/// </summary>
		string providerId;

		/// <summary>
		/// <see cref="ISimEffect"/>s supported by this factory.
		/// </summary>
		List<SimEffectInfo> supportedEffects;


		/// <summary>
		/// With this constructor the effect list stays null until addSupportedEffect is first
		/// called, so a subclass using it must register its effects before the factory is queried.
		/// </summary>
		protected SimEffectsFactoryBase(string providerId)
		{
			this.providerId = providerId;
		}

		protected SimEffectsFactoryBase(string providerId,
			List<SimEffectInfo> supportedEffects)
		{
			this.providerId = providerId;
			this.supportedEffects = supportedEffects;
		}

		/// <summary>
		/// Registers one effect under this factory's provider id. Duplicates are not checked here;
		/// the lookups below use the first entry whose type or name matches.
		/// </summary>
		protected void addSupportedEffect(string effectName, string description, Type effectType,
			CreateEmptyEffectDelegate createEmptyMethod, 
			CreateEffectFromXmlDelegate createFromXmlMethod,
			ExportEffectToXmlDelegate exportToXmlMethod,
			CreateEffectEditorDelegate createEditorMethod)
		{
			// Created on first use for factories built with the single-argument constructor.
			if (supportedEffects == null) supportedEffects = new List<SimEffectInfo>();

			supportedEffects.Add(new SimEffectInfo(providerId, effectName, description, effectType,
				createEmptyMethod, createFromXmlMethod, exportToXmlMethod, createEditorMethod));
		}

		#region ISimEffectFactory
		/// <summary>
		/// Unique provider Id associated with effects
		/// created by this factory.
		/// </summary>
		public string ProviderId { get { return providerId; } }

		/// <summary>
		/// <see cref="ISimEffect"/> implementations supported by this factory.
		/// </summary>
		public List<SimEffectInfo> SupportedEffects { get { return supportedEffects; } }

		/// <summary>
		/// Determine whether the provided effectType is supported by this factory.
		/// </summary>
		/// <param name="effectType">Type of effect to test support of.</param>
		/// <returns>True if effect type supported.</returns>
		public virtual bool IsEffectSupported(Type effectType)
		{
			foreach(var supported in SupportedEffects)
			{
				if (supported.EffectType == effectType)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Determine whether the provided effect type is supported by this factory.
		/// </summary>
		/// <param name="simEffect">Effect to test support of.</param>
		/// <returns>True if effect type supported.</returns>
		public virtual bool IsEffectSupported(ISimEffect simEffect)
		{
			foreach (var supported in SupportedEffects)
			{
				if (supported.EffectType == simEffect.GetType())
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets <see cref="ISimEffect"/>s supported by this factory based on the given type filter.
		/// </summary>
		/// <param name="filterType">This can be an interface or concrete type.</param>
		/// <returns>List of types</returns>
		public virtual List<SimEffectInfo> GetSupportedEffectsOfType(Type filterType)
		{
			return GetSupportedEffectsOfType(filterType, SupportedEffects);
		}

		/// <summary>
		/// Shared with ScriptingFactory so both filter the same way. Interfaces are matched by
		/// simple name through GetInterface. Classes must derive from filterType, so an effect
		/// whose type is exactly filterType is left out. A filter that is neither interface nor
		/// class, such as a struct, matches nothing.
		/// </summary>
		internal static List<SimEffectInfo> GetSupportedEffectsOfType(Type filterType, List<SimEffectInfo> supportedEffects)
		{
			// Sized for the case where every effect matches.
			var subTypes = new List<SimEffectInfo>(supportedEffects.Count);
			foreach(var simEffect in supportedEffects)
			{
				//if the type is an interface, check of the types interface names
				//if the type is a class, check if its a sub class
				if (filterType.IsInterface && simEffect.EffectType.GetInterface(filterType.Name) != null
					|| filterType.IsClass && simEffect.EffectType.IsSubclassOf(filterType))
					subTypes.Add(simEffect);
			}

			return subTypes;
		}

		/// <summary>
		/// Instantiate an empty effect of a give type.
		/// </summary>
		/// <param name="effectType">Concrete effect type to instantiate.</param>
		/// <returns>Instantiated effect. Throws an <see cref="ArgumentException"/> if the type is unsupported.</returns>
		public virtual ISimEffect CreateEffect(Type effectType)
		{
			foreach(var effectInfo in SupportedEffects)
			{
				if (effectType == effectInfo.EffectType)
				{
					// The created effect always carries this factory's provider id.
					var effect = effectInfo.CreateEmpty();
					effect.Provider = providerId;
					return effect;
				}
			}
			throw new ArgumentException(string.Format("The {0} effects factory cannot create effects of type \"{1}\"", ProviderId, effectType), "effectType");
		}

		/// <summary>
		/// Instantiate an <see cref="ISimEffect"/> given the specified effect type
		/// and xml parameters.
		/// </summary>
		/// <param name="provider">Effect factory id string.</param>
		/// <param name="effectName">Effect name to instantiate.</param>
		/// <param name="xmlParameters">Xml string representing a specific XmlDocument.</param>
		/// <returns>Instantiated effect. Throws an <see cref="ArgumentOutOfRangeException"/> if the effect is unsupported.</returns>
		public virtual ISimEffect CreateEffect(string provider, string effectName, string xmlParameters, ScenarioFeatures scenarioFeatures, List<FileDetailsInfo> filesToImport)
		{
			// The provider must equal ProviderId exactly; a mismatch throws ArgumentException
			// before any name lookup.
			if (provider != ProviderId)
				throw new ArgumentException(string.Format("The {0} effects factory was invoked with the {1} provider id:", ProviderId, provider), "provider");
			
			foreach(var effectInfo in SupportedEffects)
			{
				if (effectName == effectInfo.Name)
				{
					var effect = effectInfo.CreateFromXml(effectInfo.Name, xmlParameters, scenarioFeatures, filesToImport);
					effect.Provider = providerId;
					return effect;
				}
			}

			// An unknown name throws ArgumentOutOfRangeException here, unlike the
			// ArgumentException of the condition factory, so callers handling both factories must
			// catch both kinds.
			throw new ArgumentOutOfRangeException(
				string.Format("The {0} effects factory cannot create effects called \"{1}\"", ProviderId, effectName), "effectName");
		}

		/// <summary>
		/// Converts the given <see cref="ISimEffect"/> to an <see cref="XmlDocument"/> 
		/// string representation.
		/// </summary>
		/// <param name="writerSettings">Xml Writer settings to be set on document.</param>
		/// <param name="filesToExport">List of filenames associated with this effect.</param>
		/// <returns>Xml string representation. Throws an <see cref="ArgumentException"/> if the given effect is unsupported.</returns>
		public virtual string ExportEffect(ISimEffect effect, XmlWriterSettings writerSettings, ScenarioFeatures scenarioFeatures, List<string> filesToExport)
		{
			// Export is chosen by the effect's runtime type, not by its Provider value.
			foreach (var effectInfo in SupportedEffects)
			{
				if (effect.GetType() == effectInfo.EffectType)
					return effectInfo.ExportToXml(effectInfo.Name, effect, writerSettings, scenarioFeatures, filesToExport);
			}

			throw new ArgumentException(string.Format("The {0} effects factory cannot export effects of type \"{1}\"", ProviderId, effect.GetType().Name), "effect");
		}

		/// <summary>
		/// Create an editor for the <see cref="ISimEffect"/> if it is supported.
		/// </summary>
		/// <param name="effect">Effect to create an editor for.</param>
		/// <returns>Editor. Throws an <see cref="ArgumentException"/> if the effect is unsupported.</returns>
		public virtual ISimEffectEditor CreateEffectEditor(ISimEffect effect)
		{
			foreach (var effectInfo in SupportedEffects)
			{
				if (effect.GetType() == effectInfo.EffectType)
					return effectInfo.CreateEditor();
			}
			throw new ArgumentException(string.Format("The {0} effects factory cannot create an editor for effects of type \"{1}\"", ProviderId, effect.GetType().Name), "effect");
		}

		#endregion ISimEffectFactory
	}
}
